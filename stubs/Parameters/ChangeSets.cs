// Stand-in for the Jazz SDK's com.ibm.team.filesystem.client.rest.parameters (daemon REST parameters for change sets, check-in, undo and patches).
namespace com.ibm.team.filesystem.client.rest.parameters
{
    public class ParmsChangeSet
    {
        public string repositoryUrl;
        public string changeSetItemId;
    }

    public class ParmsCreateChangeSet
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public bool current;
        public string comment;
    }

    public class ParmsSetChangeSetComment
    {
        public ParmsChangeSet changeSet;
        public string comment;
    }

    public class ParmsSetCurrentChangeSet
    {
        public ParmsWorkspace workspace;
        public string changeSetItemId;
    }

    public class ParmsCompleteChangeSets
    {
        public ParmsWorkspace workspace;
        public string[] changeSetItemIds;
    }

    public class ParmsDiscardChangeSets
    {
        public ParmsWorkspace workspace;
        public string[] changeSetItemIds;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsSuspendChangeSets
    {
        public ParmsWorkspace workspace;
        public string[] changeSetItemIds;
        public ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler;
    }

    public class ParmsResumeChangeSets
    {
        public ParmsWorkspace workspace;
        public string[] changeSetItemIds;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
        public string activeChangeSetsOverlapDirection;
    }

    public class ParmsRemoveSuspendedChangeSets
    {
        public ParmsWorkspace workspace;
        public string[] changeSetItemIds;
    }

    public class ParmsResolveChangeSet
    {
        public ParmsContext context;
        public bool? includeChanges;
    }

    public class ParmsGetChangeSets
    {
        public string repositoryUrl;
        public string[] changeSetItemIds;
        public ParmsResolveChangeSet settings;
    }

    public class ParmsPostAddChangeRequest
    {
        public string workspaceId;
        public string changeSetId;
        public string repositoryUrl;
        public string targetOslcResourceUri;
        public string targetLabel;
        public bool force;
        public string targetRepoId;
        public string targetRepositoryURI;
    }

    public class ParmsPostRemoveChangeRequest
    {
        public string repositoryUrl;
        public string changeSetId;
        public string targetRepositoryUrl;
        public string targetOslcResourceUri;
        public bool? force;
    }

    public class ParmsCheckInOptions
    {
        public bool? allowNonAtomicCommit;
        public int? numberOfUploads;
    }

    public class ParmsPreOperationRefresh
    {
        public string refreshMode;
    }

    public class ParmsCheckInShareablesRequest
    {
        public string sandboxPath;
        public ParmsChangeSet changeSet;
        public string newChangeSetComment;
        public string[] resourcesToCheckIn;
    }

    public class ParmsCheckInVersionablesRequest
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string changeSetItemId;
        public string newChangeSetComment;
        public string[] versionablesToCheckIn;
    }

    public class ParmsCheckInComponentRequest
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string changeSetItemId;
        public string newChangeSetComment;
    }

    public class ParmsCheckInChanges
    {
        public ParmsCheckInShareablesRequest[] paths;
        public ParmsCheckInVersionablesRequest[] versionables;
        public ParmsCheckInComponentRequest[] components;
        public ParmsCheckInOptions checkInOptions;
        public ParmsPreOperationRefresh preoperationRefresh;
        public ParmsCommitDilemmaHandler commitDilemmaHandler;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsUndoLocalChanges
    {
        public string sandboxPath;
        public string[] paths;
    }

    public class ParmsUndoCheckedInChanges
    {
        public ParmsWorkspace workspace;
        public string changeSetItemId;
        public string[] versionableItemIds;
        public ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler;
    }

    public class ParmsAcceptAsPatch
    {
        public string repositoryUrl;
        public string[] changeSetItemIds;
        public bool reverse;
    }

    public class ParmsChangesToRelocate
    {
        public string changeSetItemId;
        public string versionableItemId;
    }

    public class ParmsRelocateChanges
    {
        public ParmsWorkspace workspace;
        public string targetChangeSetItemId;
        public ParmsChangesToRelocate[] changesToRelocate;
    }

    public class ParmsPendingPatches
    {
    }

    public class ParmsMergePatch
    {
        public string[] pendingPatchIds;
    }
}
