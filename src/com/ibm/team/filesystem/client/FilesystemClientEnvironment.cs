/*
 * Holds process-wide static settings: the current SCM preferences and two navigation-help flags,
 * both false by default. OutOfSyncDilemma reads the team-artifacts flag to decide whether to add
 * extra instructions.
 */
using System;
using com.ibm.team.filesystem.rest.client.changeset;

namespace com.ibm.team.filesystem.client
{
    public class FilesystemClientEnvironment
    {
        static private Boolean needHelpToNavigateToPendingChanges = false;
        static private Boolean needHelpToNavigateToTeamArtifacts = false;
        static private IScmPreferences scmpreferences = null;
        
        public static IScmPreferences CurrentScmPreferences
        {
            get
            {
                // Created lazily, so setting null makes the next read create a new
                // DefaultScmPreferences.
                if (scmpreferences == null)
                {
                    scmpreferences = new DefaultScmPreferences();
                }
                return scmpreferences;
            }
            set { FilesystemClientEnvironment.scmpreferences = value; }
        }

        static public Boolean NeedHelpToNavigateToPendingChanges
        {
            get { return needHelpToNavigateToPendingChanges; }
            set { FilesystemClientEnvironment.needHelpToNavigateToPendingChanges = value; }
        }
        static public Boolean NeedHelpToNavigateToTeamArtifacts
        {
            get { return needHelpToNavigateToTeamArtifacts; }
            set { FilesystemClientEnvironment.needHelpToNavigateToTeamArtifacts = value; }
        }
    }
}
