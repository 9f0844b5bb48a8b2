// Stand-in for the Jazz SDK's com.ibm.team.filesystem.client.rest.parameters (daemon REST parameters for sandboxes: load, unload, share, moves, resource properties, ignores).
namespace com.ibm.team.filesystem.client.rest.parameters
{
    public class ParmsSandboxes
    {
        public string[] sandboxPaths;
    }

    public class ParmsSandboxPaths
    {
        public string[] pathsToResolve;
        public bool includeNonRegisteredSandboxes;
    }

    public class ParmsSandboxListening
    {
        public bool enable;
    }

    public class ParmsRebuildSandbox
    {
        public string sandboxPath;
    }

    public class ParmsRecomputeLocalChanges
    {
        public string sandboxPath;
        public string[] paths;
    }

    public class ParmsGetShares
    {
        public string sandboxPath;
    }

    public class ParmsPath
    {
        public string sandboxPath;
        public string relativePath;
    }

    public class ParmsLoadRule
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string sandboxPath;
        public string loadRuleFile;
        public string loadRuleFileContents;
        public string loadRuleFileItemId;
    }

    public class ParmsLoadComponentVersionables
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string sandboxPath;
        public string[] folderItemIds;
    }

    public class ParmsLoadVersionable
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string sandboxPath;
        public string versionableItemId;
        public string versionableItemType;
        public string relativeLoadPath;
        public string alternativeName;
    }

    public class ParmsLoad
    {
        public ParmsLoadRule loadRule;
        public ParmsWorkspaceComponent[] componentsToLoad;
        public ParmsLoadComponentVersionables[] componentVersionablesToLoad;
        public ParmsLoadVersionable[] versionablesToLoad;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsLoadFileRequest
    {
        public string componentItemId;
        public string versionableItemId;
        public string versionableItemStateId;
        public string versionableItemType;
    }

    public class ParmsLoadFiles
    {
        public string repositoryUrl;
        public ParmsLoadFileRequest[] toLoad;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsSandboxLoadRules
    {
        public ParmsWorkspace workspace;
        public string sandboxPath;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsUnload
    {
        public ParmsWorkspaceComponent[] unloadRequests;
        public ParmsPath[] fullSharePaths;
        public bool deleteContent;
    }

    public class ParmsVerifyInSync
    {
        public ParmsWorkspace workspace;
        public string[] componentItemIds;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsJazzIgnoreRule
    {
        public string sandboxPath;
        /// <summary>The folder whose ignore file holds the rule (sandbox relative, or a full path).</summary>
        public string path;
        public string pattern;
        /// <summary>Whether the rule holds in the subfolders too.</summary>
        public bool recursive;
    }

    public class ParmsShareRequest
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string componentName;
        public string parentFolderItemId;
        public string sandboxPath;
        public string[] itemsToShare;
        public ParmsJazzIgnoreRule[] ignoreRules;
    }

    public class ParmsShare
    {
        public ParmsShareRequest[] shareRequests;
        public bool checkInNewShareChildren;
        public string multipleSandboxInstruction;
        public ParmsCommitDilemmaHandler commitDilemmaHandler;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsFindShareablesList
    {
        public class ParmsFindShareable
        {
            public ParmsWorkspace workspace;
            public string componentItemId;
            public string versionableItemId;
            public string versionableItemType;
        }

        public ParmsFindShareable[] entries;
    }

    public class ParmsResourceProperties
    {
        public string[] fullResourcePaths;
        public bool computeFully;
    }

    public class ParmsResourcePropertyChange
    {
        public string sandboxPath;
        public string filePath;
        public string mimeType;
        public string lineDelimiter;
    }

    public class ParmsResourcePropertyUpdates
    {
        public ParmsResourcePropertyChange[] resourcePropertyChanges;
        public ParmsInvalidMimeTypeDilemmaHandler invalidMimeTypeDilemmaHandler;
    }

    public class ParmsMoveResource
    {
        public string sandboxPath;
        public string source;
        public string dest;
    }

    public class ParmsMoveResources
    {
        public ParmsMoveResource[] moves;
    }

    public class ParmsCombineDeleteAdd
    {
        public string sandboxPath;
        public string deletion;
        public string addition;
    }

    public class ParmsMoveWithinComponentRequest
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string[] toMoveFolderItemIds;
        public string[] parentFolderItemIds;
        public string changeSetComment;
    }

    public class ParmsMoveAcrossComponentRequest
    {
        public ParmsWorkspace workspace;
        public string sourceComponentItemId;
        public string targetComponentItemId;
        public string[] toMoveFolderItemIds;
        public string[] parentFolderItemIds;
        public string sourceChangeSetComment;
        public string targetChangeSetComment;
    }

    public class ParmsRenameFolderRequest
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string[] renameFolderItemIds;
        public string[] newNames;
        public string changeSetComment;
    }

    public class ParmsMoveFoldersInWorkspace
    {
        public ParmsMoveWithinComponentRequest[] moveWithinComponentRequests;
        public ParmsMoveAcrossComponentRequest[] moveAcrossComponentRequests;
        public ParmsRenameFolderRequest[] renameFolderRequests;
        public ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsDeleteFoldersInWorkspace
    {
        public string sandboxPath;
        public string[] projectsToDelete;
        public bool deleteContent;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsIgnoreRuleList
    {
        public ParmsWorkspace workspace;
        public ParmsJazzIgnoreRule[] rules;
    }

    public class ParmsIgnoreLocationList
    {
        public string sandboxRoot;
        public string[] paths;
        public bool recurseIntoSubdirectories;
    }

    public class ParmsGetIgnoredResourcesPaths
    {
        public string sandboxRoot;
        public string[] roots;
        public int depth;
    }
}
