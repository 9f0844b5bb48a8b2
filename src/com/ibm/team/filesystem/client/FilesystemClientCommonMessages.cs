/*
 * Exposes filesystem client resource strings under the names used by the dilemma code, mainly the
 * out-of-sync and conflict messages. The fields are static and not readonly. Each value is copied
 * once, when this class is first initialized. Later changes in the resource class are not picked
 * up, and assigning a field changes what every later reader sees.
 */
using System;
using com.ibm.team.filesystem.client.resources;

namespace com.ibm.team.filesystem.client
{
    public class FilesystemClientCommonMessages
    {

        public static String OUT_OF_SYNC_WORKSPACE_MessageId = FilesystemClientResources.OUT_OF_SYNC_WORKSPACE_MessageId;
        public static String OUT_OF_SYNC_WORKSPACE = FilesystemClientResources.OUT_OF_SYNC_WORKSPACE;
        public static String OUT_OF_SYNC_WORKSPACE_RELOAD_COMPONENT_INSTRUCTION = FilesystemClientResources.OUT_OF_SYNC_WORKSPACE_RELOAD_COMPONENT_INSTRUCTION;
        public static String OUT_OF_SYNC_WORKSPACE_UserAction = FilesystemClientResources.OUT_OF_SYNC_WORKSPACE_UserAction;
        public static String OUT_OF_SYNC_WORKSPACE_UserExplanation = FilesystemClientResources.OUT_OF_SYNC_WORKSPACE_UserExplanation;
        public static String OUT_OF_SYNC_WORKSPACE_Title = FilesystemClientResources.OUT_OF_SYNC_WORKSPACE_TITLE;
        public static String OUT_OF_SYNC_WORKSPACE_UserAction_2 = FilesystemClientResources.OUT_OF_SYNC_WORKSPACE_UserAction_2;
        /// <summary>
        /// OutOfSyncDilemma appends this text, after UserAction_2, only when
        /// FilesystemClientEnvironment.NeedHelpToNavigateToTeamArtifacts is true.
        /// </summary>
        public static String USE_TAN_Instructions = FilesystemClientResources.USE_TAN_Instructions;        

        public static String CONFLICT_STATE_USE_PC_VIEW_MessageId = FilesystemClientResources.CONFLICT_STATE_USE_PC_VIEW_MessageId;
        public static String CONFLICT_STATE_USE_PC_VIEW = FilesystemClientResources.CONFLICT_STATE_USE_PC_VIEW;
        public static String CONFLICT_STATE_USE_PC_VIEW_UserAction = FilesystemClientResources.CONFLICT_STATE_USE_PC_VIEW_UserAction;
        public static String CONFLICT_STATE_USE_PC_VIEW_UserExplanation = FilesystemClientResources.CONFLICT_STATE_USE_PC_VIEW_UserExplanation;
        /// <summary>
        /// The field name differs from the resource it copies, USE_PC_VIEW_INSTRUCTIONS.
        /// </summary>
        public static String NAVIGATE_PC_VIEW_INSTRUCTION = FilesystemClientResources.USE_PC_VIEW_INSTRUCTIONS;
        /// <summary>
        /// The title comes from the ACCEPT_WARNING_CONFLICT resource, not from a CONFLICT_STATE
        /// key.
        /// </summary>
        public static String CONFLICT_STATE_USE_PC_VIEW_Title = FilesystemClientResources.ACCEPT_WARNING_CONFLICT;
    }
}
