// Stand-in for the Jazz SDK's com.ibm.team.filesystem.rest.client.sync (the daemon's answers of the sync view, workspace, change set, baseline, load and sandbox calls).
using System;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.repository.common;

namespace com.ibm.team.filesystem.rest.client.sync
{
    // ---- sync view ----

    /// <summary>The sync view of a sandbox: the workspaces loaded in it.</summary>
    public class SyncViewDTO
    {
        public string Id { get; set; }
        public WorkspaceSyncDTO[] Workspaces { get; set; }
    }

    /// <summary>A workspace of the sync view and its flow target.</summary>
    public class WorkspaceSyncDTO
    {
        public string RepositoryUrl { get; set; }
        public string WorkspaceItemId { get; set; }
        public string WorkspaceName { get; set; }
        public string TargetRepositoryUrl { get; set; }
        public string TargetWorkspaceItemId { get; set; }
        public ComponentSyncDTO[] Components { get; set; }
        public ChangeSetSyncDTO[] SuspendedChangeSets { get; set; }
    }

    /// <summary>A component of a workspace in the sync view with its pending changes.</summary>
    public class ComponentSyncDTO
    {
        public string ComponentItemId { get; set; }
        public string ComponentName { get; set; }
        public bool Loaded { get; set; }
        public bool TargetAddedType { get; set; }
        public bool LocalRemovedType { get; set; }
        public bool LocalAddedType { get; set; }
        public string TargetRepositoryUrl { get; set; }
        public string TargetWorkspaceItemId { get; set; }
        public string TargetWorkspaceName { get; set; }
        public bool TargetRepositoryLoggedIn { get; set; }
        public UnresolvedFolderSyncDTO[] Unresolved { get; set; }
        public ChangeSetSyncDTO[] OutgoingChangeSetsAfterBasis { get; set; }
        public ChangeSetSyncDTO[] IncomingChangeSetsAfterBasis { get; set; }
        public BaselineSyncDTO[] IncomingBaselines { get; set; }
        public BaselineSyncDTO[] OutgoingBaselines { get; set; }
    }

    /// <summary>A folder holding unresolved (not checked-in) changes and conflicts.</summary>
    public class UnresolvedFolderSyncDTO
    {
        public LocalChangeSyncDTO[] LocalChanges { get; set; }
        public ConflictSyncDTO[] Conflicts { get; set; }
    }

    /// <summary>A local (not checked-in) change of a sandbox file or folder.</summary>
    public class LocalChangeSyncDTO
    {
        public string SandboxPath { get; set; }
        /// <summary>Path relative to the sandbox, '/' separated.</summary>
        public string Path { get; set; }
        public string ResultingPath { get; set; }
        public string OriginalPath { get; set; }
        public string TargetVersionableItemId { get; set; }
        public string TargetVersionableStateId { get; set; }
        /// <summary>"file", "folder" or "symbolic_link".</summary>
        public string VersionableItemType { get; set; }
        public bool AdditionType { get; set; }
        public bool DeletionType { get; set; }
    }

    /// <summary>A conflict on a file or folder.</summary>
    public class ConflictSyncDTO
    {
        public string VersionableItemId { get; set; }
        /// <summary>"file", "folder" or "symbolic_link".</summary>
        public string VersionableItemType { get; set; }
        public string PathHint { get; set; }
        public string CommonAncestorVersionableStateId { get; set; }
        public string Id { get; set; }
        /// <summary>"content", "add" or "delete".</summary>
        public string Kind { get; set; }
        /// <summary>"incoming" (from an accept) or "patch".</summary>
        public string ConflictType { get; set; }
    }

    /// <summary>A change set (incoming, outgoing, suspended or a patch).</summary>
    public class ChangeSetSyncDTO
    {
        public string ChangeSetItemId { get; set; }
        public string ChangeSetComment { get; set; }
        public bool IsActive { get; set; }
        public bool IsCurrent { get; set; }
        public string RepositoryUrl { get; set; }
        public ChangeFolderSyncDTO[] Changes { get; set; }
        public WorkItemSyncDTO[] WorkItems { get; set; }
    }

    /// <summary>The changes of a change set under one folder.</summary>
    public class ChangeFolderSyncDTO
    {
        public ChangeSyncDTO[] Changes { get; set; }
    }

    /// <summary>A change of a file or folder in a change set.</summary>
    public class ChangeSyncDTO
    {
        public string VersionableItemId { get; set; }
        public string VersionableName { get; set; }
        /// <summary>"file", "folder" or "symbolic_link".</summary>
        public string VersionableItemType { get; set; }
        public string PathHint { get; set; }
        public string BeforeParentItemId { get; set; }
        public string AfterParentItemId { get; set; }
        public string BeforeStateId { get; set; }
        public string AfterStateId { get; set; }
        public string LastMergeState { get; set; }
        public string NewPathHint { get; set; }
        public bool MoveType { get; set; }
    }

    /// <summary>A work item linked to a change set.</summary>
    public class WorkItemSyncDTO
    {
        public string WorkItemItemId { get; set; }
        public string Label { get; set; }
    }

    /// <summary>An incoming baseline.</summary>
    public class BaselineSyncDTO
    {
        public string BaselineItemId { get; set; }
    }

    /// <summary>The description of a sync view.</summary>
    public class DescriptionSyncDTO
    {
        public DescriptionItemSyncDTO[] Items { get; set; }
    }

    /// <summary>One item of a sync view description.</summary>
    public class DescriptionItemSyncDTO
    {
        public string Value { get; set; }
    }

    /// <summary>Counts of the sync view.</summary>
    public class SyncStatusDTO
    {
        public int NCollision { get; set; }
        public int NComponentChanges { get; set; }
        public int NConflict { get; set; }
        public int NIncoming { get; set; }
        public int NIncomingBaselines { get; set; }
        public int NLocal { get; set; }
        public int NOutgoing { get; set; }
        public int NOutgoingBaselines { get; set; }
    }

    /// <summary>The sync view filters.</summary>
    public class SyncViewFiltersDTO
    {
        public bool ShowAllBaselines { get; set; }
        public int MaxNumberChangesShownInChangeSet { get; set; }
        public bool AllFlowTargets { get; set; }
    }

    // ---- repositories, login ----

    /// <summary>The repositories the daemon knows.</summary>
    public class TeamRepositoriesDTO
    {
        public TeamRepositoryDTO[] Repositories { get; set; }
    }

    /// <summary>A repository the daemon knows and whether it is logged in there.</summary>
    public class TeamRepositoryDTO
    {
        public string RepositoryId { get; set; }
        public bool StateLoggedIn { get; set; }
    }

    /// <summary>Arguments of the sandbox logged-in event.</summary>
    public class SandboxLoginEventArgs : EventArgs
    {
        public readonly string sandbox;
        public readonly ITeamRepository repository;

        public SandboxLoginEventArgs(string sandbox, ITeamRepository repository)
        {
            this.sandbox = sandbox;
            this.repository = repository;
        }
    }

    // ---- workspaces, process areas, baselines ----

    /// <summary>Result of saving (creating or changing) a workspace.</summary>
    public class PutWorkspaceResultDTO
    {
        public WorkspaceDetailsDTO Workspace { get; set; }
        public ComponentDTO[] ComponentsCreated { get; set; }
    }

    /// <summary>Result of getting workspace details: the details found and the errors of the others.</summary>
    public class GetWorkspaceDetailsResultDTO
    {
        public WorkspaceDetailsDTO[] WorkspaceDetails { get; set; }
        public GetWorkspaceDetailsErrorDTO[] Errors { get; set; }
    }

    /// <summary>A workspace whose details could not be fetched.</summary>
    public class GetWorkspaceDetailsErrorDTO
    {
        public string RepositoryUrl { get; set; }
        public string WorkspaceId { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return WorkspaceId + " (" + RepositoryUrl + "): " + Message;
        }
    }

    /// <summary>The read scope (visibility) of a workspace or component.</summary>
    public class ReadScopeDTO
    {
        public string ReadScope { get; set; }
        /// <summary>The process area the scope defers to, or null.</summary>
        public ProcessAreaDTO DefersTo { get; set; }
    }

    /// <summary>A process area referenced by a read scope.</summary>
    public class ProcessAreaDTO
    {
        public string ItemId { get; set; }
    }

    /// <summary>A repository item (e.g. the DTO of a project area).</summary>
    public class RepoItemDTO
    {
        public string ItemId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A baseline delivered into a workspace and when.</summary>
    public class BaselineHistoryEntryDTO
    {
        public BaselineDTO Baseline { get; set; }
        public long DeliveryDate { get; set; }
    }

    /// <summary>Baselines of a component: its history in a workspace, or those of the repository.</summary>
    public class GetBaselinesDTO
    {
        public BaselineHistoryEntryDTO[] BaselineHistoryEntriesInWorkspace { get; set; }
        public BaselineDTO[] BaselinesInRepository { get; set; }
    }

    /// <summary>A snapshot (baseline set).</summary>
    public class BaselineSetDTO
    {
        public string ItemId { get; set; }
        public string RepositoryURL { get; set; }
        public string Name { get; set; }
        public string[] BaselineItemIds { get; set; }
        public string OwnerWorkspaceItemId { get; set; }
    }

    /// <summary>Snapshots of a workspace.</summary>
    public class GetBaselineSetsDTO
    {
        public BaselineSetDTO[] BaselineSets { get; set; }
    }

    // ---- sandbox, load, shares ----

    /// <summary>Shareables found for a path.</summary>
    public class FindShareableDTO
    {
        public ShareableDTO[] Shareables { get; set; }
    }

    /// <summary>Results of finding shareables, one per path asked.</summary>
    public class FindShareablesDTO
    {
        public FindShareableDTO[] Results { get; set; }
    }

    /// <summary>The ignored files and folders of a sandbox.</summary>
    public class IgnoredResourcesDTO
    {
        public PathDTO[] IgnoredFiles { get; set; }
        public PathDTO[] IgnoredFolders { get; set; }
    }

    /// <summary>An ignore rule.</summary>
    public class IgnoreRuleDTO
    {
        public string SandboxPath { get; set; }
        /// <summary>The folder whose ignore file holds the rule.</summary>
        public PathDTO Path { get; set; }
        public string Pattern { get; set; }
        public bool Recursive { get; set; }
    }

    /// <summary>Ignore rules.</summary>
    public class IgnoreRulesDTO
    {
        public IgnoreRuleDTO[] Rules { get; set; }
    }

    /// <summary>Evaluation of a load: the shares it would make and the sandbox paths already taken on disk.</summary>
    public class LoadEvaluationDTO
    {
        public ShareDTO[] SharesToLoad { get; set; }
    }

    /// <summary>Result of a load: the shares loaded.</summary>
    public class LoadResultDTO
    {
    }

    /// <summary>Result of an unload.</summary>
    public class UnLoadResultDTO
    {
    }

    /// <summary>Result of loading files.</summary>
    public class LoadFileOperationResultDTO
    {
        public LoadFileResultDTO[] FileResults { get; set; }
    }

    /// <summary>Result of loading one file.</summary>
    public class LoadFileResultDTO
    {
        public StatusDTO FailureStatus { get; set; }
    }

    /// <summary>Result of creating a load rule for a sandbox: one load rule per workspace loaded.</summary>
    public class SandboxLoadRulesResultDTO
    {
        public SandboxLoadRuleDTO[] LoadRules { get; set; }
    }

    /// <summary>The load rule (its file contents) of a workspace loaded in a sandbox.</summary>
    public class SandboxLoadRuleDTO
    {
        public string LoadRule { get; set; }
    }

    /// <summary>Result of rebuilding (repairing) a sandbox.</summary>
    public class RebuildCopyFileAreaDTO
    {
        public bool IgnoredErrors { get; set; }
    }

    /// <summary>Result of verifying that a sandbox is in sync with its workspace.</summary>
    public class VerifyInSyncResultDTO
    {
        public ShareDTO[] OutOfSyncShares { get; set; }
    }

    /// <summary>The content transfer settings.</summary>
    public class ContentTransferDTO
    {
        public int MaxThreads { get; set; }
    }

    /// <summary>The check-in policy settings.</summary>
    public class CheckinPolicyDTO
    {
        public bool AutoCheckin { get; set; }
    }

    // ---- locks ----

    /// <summary>A lock entry.</summary>
    public class LockEntryDTO
    {
        public string WorkspaceItemId { get; set; }
        public string ComponentItemId { get; set; }
        public string VersionableItemId { get; set; }
    }

    /// <summary>Result of unlocking resources.</summary>
    public class UnlockResourcesResultDTO
    {
        public bool Cancelled { get; set; }
        /// <summary>Locks that could not be released because another user owns them.</summary>
        public LockEntryDTO[] CurrentUserDoesntOwnLocks { get; set; }
    }

    // ---- results of the operations ----

    /// <summary>Result of suspending change sets: cancelled when pending changes were in the way.</summary>
    public class SuspendResultDTO
    {
    }

    /// <summary>Result of accepting change sets as a patch (or reversing them): the patches made.</summary>
    public class AcceptAsPatchDTO
    {
        public ChangeSetSyncDTO[] Patches { get; set; }
    }

    /// <summary>The pending patches.</summary>
    public class PendingPatchesDTO
    {
        public ChangeSetSyncDTO[] Patches { get; set; }
    }

    /// <summary>Result of merging patches: the patches still pending (those that did not merge cleanly).</summary>
    public class MergePatchDTO
    {
        public string[] PendingPatchIds { get; set; }
    }

    /// <summary>Result of moving folders in a workspace: cancelled when pending changes stopped it.</summary>
    public class MoveFoldersInWorkspaceResultDTO
    {
        public bool Cancelled { get; set; }
    }

    /// <summary>Result of removing a change request link.</summary>
    public class RemoveChangeRequestDTO
    {
    }

    /// <summary>Result of linking a change set to a change request: whether the daemon added the back link itself.</summary>
    public class AddChangeRequestDTO
    {
        public bool BackLinkAdded { get; set; }
    }

    /// <summary>Result of undoing local changes.</summary>
    public class UndoLocalChangesResultDTO
    {
    }

    /// <summary>Result of undoing checked-in changes: cancelled when pending changes were in the way.</summary>
    public class UndoCheckedInChangesResultDTO
    {
    }
}
