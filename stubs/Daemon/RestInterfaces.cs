// Stand-in for the Jazz SDK's com.ibm.team.filesystem.service.rest: the filesystem daemon's REST service interfaces (the members the library calls).
using System;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.filesystem.rest.client.conflict;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.lifecycle.core;
using com.ibm.team.filesystem.rest.client.locks;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client.share;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.client.workitems.rest.parameters;
using com.ibm.team.filesystem.workitems.hierarchy;
using com.ibm.team.filesystem.workitems.rest;
using com.ibm.team.filesystem.rest.client.workspace;

namespace com.ibm.team.filesystem.service.rest
{
    public interface IFilesystemRestClient
    {
        GetBaselineSetsDTO getBaselineSets(ParmsWorkspace parms, IProgressMonitor monitor);
        GetBaselinesDTO getBaselines(ParmsGetBaselines parms, IProgressMonitor monitor);
        ChangeSetSyncDTO[] getChangeSets(ParmsGetChangeSets parms, IProgressMonitor monitor);
        CheckinPolicyDTO getCheckinPolicy(IProgressMonitor monitor);
        ContentTransferDTO getContentTransfer(IProgressMonitor monitor);
        FindShareablesDTO getFindShareables(ParmsFindShareablesList parms, IProgressMonitor monitor);
        IgnoreRulesDTO getIgnorePatterns(ParmsIgnoreLocationList parms, IProgressMonitor monitor);
        IgnoredResourcesDTO getIgnoredResources(ParmsGetIgnoredResourcesPaths parms, IProgressMonitor monitor);
        SyncViewDTO getJoinSyncView(IProgressMonitor monitor);
        LoadEvaluationDTO getLoadCFA(ParmsLoad parms, IProgressMonitor monitor);
        LockedResourcesDTO getLockedResources(IProgressMonitor monitor);
        PendingPatchesDTO getPendingPatches(ParmsPendingPatches parms, IProgressMonitor monitor);
        void getRecomputeLocalChanges(ParmsRecomputeLocalChanges parms, IProgressMonitor monitor);
        SyncViewDTO getRefreshSyncView(IProgressMonitor monitor);
        ResolveWithProposedEvaluationDTO getResolveWithProposed(ParmsResolveWithProposed parms, IProgressMonitor monitor);
        ResourcesDTO getResourceProperties(ParmsResourceProperties parms, IProgressMonitor monitor);
        SandboxLoadRulesResultDTO getSandboxLoadRules(ParmsSandboxLoadRules parms, IProgressMonitor monitor);
        SandboxPathsResultDTO getSandboxPaths(ParmsSandboxPaths parms, IProgressMonitor monitor);
        ShareDTO[] getShares(ParmsGetShares parms, IProgressMonitor monitor);
        DescriptionSyncDTO getSyncDescription(ParmsSyncDescription parms, IProgressMonitor monitor);
        SyncStatusDTO getSyncStatus(IProgressMonitor monitor);
        SyncViewDTO getSyncView(IProgressMonitor monitor);
        SyncViewFiltersDTO getSyncViewFilters(IProgressMonitor monitor);
        TeamRepositoriesDTO getTeamRepositories(IProgressMonitor monitor);
        VerifyInSyncResultDTO getVerifyInSync(ParmsVerifyInSync parms, IProgressMonitor monitor);
        GetWorkspaceDetailsResultDTO getWorkspaceDetails(ParmsGetWorkspaceDetails parms, IProgressMonitor monitor);
        AcceptAsPatchDTO postAcceptAsPatch(ParmsAcceptAsPatch parms, IProgressMonitor monitor);
        void postActivate(ParmsActivate parms, IProgressMonitor monitor);
        AddChangeRequestDTO postAddChangeRequest(ParmsPostAddChangeRequest parms, IProgressMonitor monitor);
        void postAddIgnorePatterns(ParmsIgnoreRuleList parms, IProgressMonitor monitor);
        ResolveAutoMergeResultDTO postAutoResolve(ParmsAutoMerge parms, IProgressMonitor monitor);
        CheckInResultDTO postCheckInChanges(ParmsCheckInChanges parms, IProgressMonitor monitor);
        void postCheckinPolicy(ParmsCheckinPolicy parms, IProgressMonitor monitor);
        void postCombineDeleteAdd(ParmsCombineDeleteAdd parms, IProgressMonitor monitor);
        void postCompleteChangeSets(ParmsCompleteChangeSets parms, IProgressMonitor monitor);
        void postContentTransfer(ParmsContentTransfer parms, IProgressMonitor monitor);
        void postCorruptionListener(ParmsCorruptionListener parms, IProgressMonitor monitor);
        CreateBaselineSetResultDTO postCreateBaselineSet(ParmsCreateBaselineSet parms, IProgressMonitor monitor);
        CreateBaselineResultDTO postCreateBaselines(ParmsCreateBaselines parms, IProgressMonitor monitor);
        CreateResultDTO postCreateChangeSet(ParmsCreateChangeSet parms, IProgressMonitor monitor);
        void postDeactivate(ParmsDeactivate parms, IProgressMonitor monitor);
        void postDeleteFoldersInWorkspace(ParmsDeleteFoldersInWorkspace parms, IProgressMonitor monitor);
        void postDeleteWorkspace(ParmsDeleteWorkspace parms, IProgressMonitor monitor);
        DeliverResultDTO postDeliver(ParmsDeliver parms, IProgressMonitor monitor);
        void postDeregisterSandbox(ParmsSandboxes parms, IProgressMonitor monitor);
        DiscardResultDTO postDiscardChangeSets(ParmsDiscardChangeSets parms, IProgressMonitor monitor);
        LoadResultDTO postLoadCFA(ParmsLoad parms, IProgressMonitor monitor);
        LoadFileOperationResultDTO postLoadFiles(ParmsLoadFiles parms, IProgressMonitor monitor);
        void postLockResources(ParmsLockResources parms, IProgressMonitor monitor);
        void postLogin(ParmsLogin parms, IProgressMonitor monitor);
        void postLogout(ParmsLogout parms, IProgressMonitor monitor);
        MergePatchDTO postMergePatch(ParmsMergePatch parms, IProgressMonitor monitor);
        MoveFoldersInWorkspaceResultDTO postMoveFoldersInWorkspace(ParmsMoveFoldersInWorkspace parms, IProgressMonitor monitor);
        void postMoveResources(ParmsMoveResources parms, IProgressMonitor monitor);
        void postPutComponent(ParmsPutComponent parms, IProgressMonitor monitor);
        CheckInResultDTO postRelocateChanges(ParmsRelocateChanges parms, IProgressMonitor monitor);
        PutWorkspaceResultDTO postPutWorkspace(ParmsPutWorkspace parms, IProgressMonitor monitor);
        RebuildCopyFileAreaDTO postRebuildCopyFileArea(ParmsRebuildSandbox parms, IProgressMonitor monitor);
        void postRemoveBaselineSet(ParmsRemoveBaselineSet parms, IProgressMonitor monitor);
        RemoveChangeRequestDTO postRemoveChangeRequest(ParmsPostRemoveChangeRequest parms, IProgressMonitor monitor);
        void postRemoveIgnorePatterns(ParmsIgnoreRuleList parms, IProgressMonitor monitor);
        void postRemoveSuspendedChangeSets(ParmsRemoveSuspendedChangeSets parms, IProgressMonitor monitor);
        ResolveAsMergedResultDTO postResolveAsMerged(ParmsResolveAsMerged parms, IProgressMonitor monitor);
        ResolveWithProposedResultDTO postResolveWithProposed(ParmsResolveWithProposed parms, IProgressMonitor monitor);
        ResourcePropertyChangeResultDTO postResourceProperties(ParmsResourcePropertyUpdates parms, IProgressMonitor monitor);
        ResumeResultDTO postResumeChangeSets(ParmsResumeChangeSets parms, IProgressMonitor monitor);
        void postSandboxListeningEnablement(ParmsSandboxListening parms, IProgressMonitor monitor);
        void postSetChangeSetComment(ParmsSetChangeSetComment parms, IProgressMonitor monitor);
        void postSetComponentTarget(ParmsComponentTarget parms, IProgressMonitor monitor);
        void postSetCurrentChangeSet(ParmsSetCurrentChangeSet parms, IProgressMonitor monitor);
        void postSetVersionablePermissions(ParmsSetVersionablePermissionsRequest parms, IProgressMonitor monitor);
        ShareResultDTO postShare(ParmsShare parms, IProgressMonitor monitor);
        SuspendResultDTO postSuspendChangeSets(ParmsSuspendChangeSets parms, IProgressMonitor monitor);
        void postSyncViewFilters(ParmsSyncViewFilters parms, IProgressMonitor monitor);
        UndoCheckedInChangesResultDTO postUndoCheckedInChanges(ParmsUndoCheckedInChanges parms, IProgressMonitor monitor);
        UndoLocalChangesResultDTO postUndoLocalChanges(ParmsUndoLocalChanges parms, IProgressMonitor monitor);
        UnLoadResultDTO postUnloadCFA(ParmsUnload parms, IProgressMonitor monitor);
        UnlockResourcesResultDTO postUnlockResources(ParmsUnlockResources parms, IProgressMonitor monitor);
        WorkspaceDetailsDTO postWorkspace(ParmsPostWorkspace parms, IProgressMonitor monitor);
        WorkspaceUpdateResultDTO postWorkspaceUpdate(ParmsWorkspaceUpdate parms, IProgressMonitor monitor);
    }

    public interface ILifecycleRestClient
    {
        CompatabilityDTO getVerifyVersions(ExpectedVersionParam parms, IProgressMonitor monitor);
        void postShutdown(IProgressMonitor monitor);
    }

    public interface IDebugRestClient
    {
        void postInstall(IProgressMonitor monitor);
        DebugInformationDTO getDebugInformation(IProgressMonitor monitor);
    }

    public interface IFileSystemWorkItemRestClient
    {
        void postAddWorkItem(ParmsPostChangeSetWorkItem parms, IProgressMonitor monitor);
        void postRemoveWorkItem(ParmsPostChangeSetWorkItem parms, IProgressMonitor monitor);
        WorkItemHierarchyRootDTO getWorkItemHierarchy(ParmsWorkItemHierarchy parms, IProgressMonitor monitor);
        SubmitForReviewResultDTO postSubmitForReview(ParmsPostSubmitForReview parms, IProgressMonitor monitor);
        DeliverAndResolveResultDTO postDeliverAndResolve(ParmsPostDeliverAndResolve parms, IProgressMonitor monitor);
    }

    /// <summary>The daemon's compare service: shows states of a file with the external compare tool given.</summary>
    public interface ICompareRestClient
    {
        string postShowFileItemCompare(ParmsShowItemCompare parms, IProgressMonitor monitor);
        string postShowLocalFileChangeCompare(ParmsShowLocalChangeCompare parms, IProgressMonitor monitor);
        void postShowConflictCompare(ParmsSyncDescription parms, IProgressMonitor monitor);
    }

    public class DebugInformationDTO
    {
        public string UserConfigurationPath { get; set; }
    }

    public static class IFilesystemRestClientConsts
    {
        public const string NewChangeSetInSyncViewState_RUNNING = "RUNNING";
    }

    public class NewChangeSetInSyncViewEvent
    {
        public string state;
        public string changeSetId;
        public string componentId;
        public string workspaceId;
    }

    public class RestCorruptCopyFileAreaEvent
    {
        public string sandboxPath;
        public bool needsMigration;
        public bool isCorrupt;
    }
}
