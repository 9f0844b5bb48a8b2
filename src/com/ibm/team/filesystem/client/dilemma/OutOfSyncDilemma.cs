/*
 * Holds the out-of-sync instructions sent with an operation and reports out-of-sync shares to the
 * user. A new instance cancels when there are pending changes, loads when there are none, and
 * deletes removed shares. Handle only shows an error dialog naming the affected components and
 * leaves Instruction unchanged, so changing the response means setting Instruction's fields
 * directly.
 */
namespace com.ibm.team.filesystem.client.dilemma {
    using System;
    using System.Collections.Generic;
    using com.ibm.team.filesystem.client.resources;
    using com.ibm.team.filesystem.client.rest.parameters;
	using com.ibm.team.foundation.ui;
    using System.Windows;

    using com.ibm.team.filesystem.rest.client.core;

    public class OutOfSyncDilemma {
        private ParmsOutOfSyncInstructions outOfSyncDH;
        
		public OutOfSyncDilemma ()
		{
			outOfSyncDH = new ParmsOutOfSyncInstructions();
            outOfSyncDH.outOfSyncWithPendingChanges = "cancel";
            outOfSyncDH.outOfSyncNoPendingChanges = "load";
            outOfSyncDH.deleteRemovedShares = true;
        }

		public ParmsOutOfSyncInstructions Instruction {
			get { return outOfSyncDH; }
		}

        /// <summary>
        /// Handle out of sync (both no pending changes and out of sync with pending changes)
        /// </summary>
        /// <param name="parent">root parent element</param>
        /// <param name="title">dialog title</param>
        /// <param name="outOfSyncShares">shares that are out of sync</param>
		public void Handle(DependencyObject parent, String title, ShareDTO[] outOfSyncShares) {
            // A set keeps each component name once, even when several shares belong to it. The
            // order of the names is whatever the set yields.
            HashSet<String> affectedComponents = new HashSet<String>();
            foreach (ShareDTO shareDTO in outOfSyncShares)
            {
                affectedComponents.Add(shareDTO.ComponentName);
            }
            String[] affectedComponentNames = new String[affectedComponents.Count];
            affectedComponents.CopyTo(affectedComponentNames);

            String instruction = FilesystemClientCommonMessages.OUT_OF_SYNC_WORKSPACE_UserAction;
            // The extra navigation hints are appended only when the environment flag asks for
            // them.
            if (FilesystemClientEnvironment.NeedHelpToNavigateToTeamArtifacts) {
                instruction += " " + FilesystemClientCommonMessages.OUT_OF_SYNC_WORKSPACE_UserAction_2 + " " + FilesystemClientCommonMessages.USE_TAN_Instructions;                
            }
            String messageDetail = FilesystemClientCommonMessages.OUT_OF_SYNC_WORKSPACE;
                String componentInstructions;
                // With no shares the list is empty, and the message is the base text with no
                // reload instruction.
                if (affectedComponentNames.Length > 0) {
                    // For components A and B this appends the reload instruction, a blank line,
                    // then "A\nB".
                    componentInstructions = FilesystemClientCommonMessages.OUT_OF_SYNC_WORKSPACE_RELOAD_COMPONENT_INSTRUCTION + "\n\n" + String.Join("\n", affectedComponentNames);
                    messageDetail += " " + componentInstructions;
                }
            
			MessageDetails messageDetails = new MessageDetails(messageDetail, 
                FilesystemClientCommonMessages.OUT_OF_SYNC_WORKSPACE_MessageId, 
                instruction,                 
                FilesystemClientCommonMessages.OUT_OF_SYNC_WORKSPACE_UserExplanation);
			
            // The dialog title comes from the common messages.
            MessageDialog.Error(parent, FilesystemClientCommonMessages.OUT_OF_SYNC_WORKSPACE_Title, messageDetails);
        }
    }
}
