/*
 * Exposes user-facing strings from FilesystemClientResources as static read-only properties, one
 * property per resource entry. Each getter reads its resource entry on every call and stores
 * nothing in this class. Several property names differ from their resource keys, so a renamed key
 * has to be found through the getter that reads it.
 */
using com.ibm.team.filesystem.client.resources;
namespace com.ibm.team.filesystem.client
{
    /// <summary>
    /// Utility class to return strings from the resource file
    /// </summary>
    public static class FilesystemClientResourceUtil
    {
        public static string AssociateWorkItems_process { get { return FilesystemClientResources.AssociateWorkItems_process; } }
        public static string RemoveWorkItems_process { get { return FilesystemClientResources.RemoveWorkItems_process; } }
        public static string OperationIsInProgress { get { return FilesystemClientResources.OperationIsInProgress; } }
        /// <summary>
        /// Reads the key Creating_Load_Rule_Progress, not a key named like the property.
        /// </summary>
        public static string CreateLoadRuleProgress { get { return FilesystemClientResources.Creating_Load_Rule_Progress; } }

        public static string LoadRuleDialogTitle { get { return FilesystemClientResources.LoadRuleDialogTitle; } }

        /// <summary>
        /// Returns the resource's text unchanged; any formatting of this value with arguments
        /// happens in the caller.
        /// </summary>
        public static string LocateChangesetResultTextFormat { get { return FilesystemClientResources.LocateChangesetResult_TextFormat; } }

        /// <summary>
        /// The editor's source label reads the general Changesets_label key, so editing that text
        /// changes it everywhere the key is used.
        /// </summary>
        public static string LocateChangesetEditorSourceLabel { get { return FilesystemClientResources.Changesets_label; } }
        public static string LocateChangesetEditorSourceMessage { get { return FilesystemClientResources.LCSEditor_sourcelabelmessage; } }
        public static string LocateChangesetEditorTargetLabel { get { return FilesystemClientResources.LCSEditor_targetlabel; } }
        public static string LocateChangesetEditorTargetMessage { get { return FilesystemClientResources.LCSEditor_targetlabelmessage; } }
        public static string LocateChangesetEditorButtonAddStream { get { return FilesystemClientResources.LCSTargetButton_addstream; } }
        public static string LocateChangesetEditorButtonAddWorkspace { get { return FilesystemClientResources.LCSTargetButton_addworkspace; } }
        public static string LocateChangesetEditorTitle { get { return FilesystemClientResources.LocateChangesetEditor_Title; } }
        /// <summary>
        /// Reads the Locate_Changeset_ProjectArea_ButtonLabel key, which does not follow the
        /// LCSTargetButton_ pattern of the other two add buttons.
        /// </summary>
        public static string LocateChangesetEditorButtonAddProjectArea { get { return FilesystemClientResources.Locate_Changeset_ProjectArea_ButtonLabel; } }

        public static string LocateChangesetEditorShowResultView { get { return FilesystemClientResources.LCS_Show_Result_View; } }
        public static string LocateChangesetEditorShowResultError { get { return FilesystemClientResources.LCS_Show_Result_Error;} }
        public static string LocateChangesetEditorDisconnectedRepository {  get { return FilesystemClientResources.LocateChangeset_RepositoryDisconnected;}  }
    }
}
