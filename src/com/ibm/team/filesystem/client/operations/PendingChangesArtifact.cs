/*
 * Defines the node types of a pending changes tree, each holding the DTO it stands for plus a
 * reference to its parent node. Nodes below a workspace link upward through ComponentArtifact or
 * ChangeSetArtifact to a WorkspaceArtifact, whose contextWorkspace supplies the repository URL and
 * workspace id that the operations put into requests. Apart from the roots that take the cfa as a
 * string, each constructor reads it from the parent it is given, so that parent must be non-null.
 * Every field is readonly, so a node's references cannot be reassigned after construction.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;

namespace com.ibm.team.filesystem.client.operations
{
    // ancestor of all pending changes tree node artifacts
    // flows from ancestor to descendant - each node reports its CFA
    public class PendingChangesArtifact
    {
        /// <summary>
        /// Only this class's constructor can assign it; subclasses set it by passing a value to
        /// base.
        /// </summary>
        public readonly String cfa;

        public PendingChangesArtifact(String cfa)
        {
            this.cfa = cfa;
        }
    }

    // project/folder (user-selected)
    // incoming/outgoing/conflict pending patches
    public class PendingPatchesArtifact : PendingChangesArtifact
    {
        public readonly List<ChangeSetSyncDTO> pendingPatches;

        public PendingPatchesArtifact(String cfa, List<ChangeSetSyncDTO> pendingPatches)
            : base(cfa)
        {
            this.pendingPatches = pendingPatches;
        }
    }

    // project 
    // remote change set/snapshot (1-click: populate or replace)
    public class PatchArtifact : PendingChangesArtifact
    {
        public readonly ChangeSetSyncDTO patch;

        public PatchArtifact(String cfa, ChangeSetSyncDTO patch)
            : base(cfa)
        {
            this.patch = patch;
        }
    }

    // project
    // folder containing remote changes
    public class PatchFolderArtifact : PendingChangesArtifact
    {
        public readonly PatchArtifact patchArtifact;
        public readonly List<ChangeSyncDTO> changes;

        /// <summary>
        /// The cfa comes from patchArtifact, which must be non-null, so the folder shares its
        /// patch's cfa.
        /// </summary>
        public PatchFolderArtifact(PatchArtifact patchArtifact, List<ChangeSyncDTO> changes)
            : base(patchArtifact.cfa)
        {
            this.patchArtifact = patchArtifact;
            this.changes = changes;
        }
    }

    // project
    // a remote change (non-actionable node)
    public class PatchChangeArtifact : PendingChangesArtifact
    {
        /// <summary>
        /// Links back to the patch this change belongs to; the constructor reads its cfa, so it
        /// must not be null.
        /// </summary>
        public readonly PatchArtifact patchArtifact;
        public readonly ChangeSyncDTO change;

        public PatchChangeArtifact(PatchArtifact patchArtifact, ChangeSyncDTO change)
            : base(patchArtifact.cfa)
        {
            this.patchArtifact = patchArtifact;
            this.change = change;
        }
    }

    // project that is shared
    // workspace (connection)
    public class WorkspaceArtifact : PendingChangesArtifact
    {
        /// <summary>
        /// Source of the RepositoryUrl, WorkspaceItemId and Components that the operations read
        /// when they build requests.
        /// </summary>
        public readonly WorkspaceSyncDTO contextWorkspace;

        public WorkspaceArtifact(String cfa, WorkspaceSyncDTO contextWorkspace)
            : base(cfa)
        {
            this.contextWorkspace = contextWorkspace;
        }
    }

    // workspace (connection)
    // replacement baselineset (remote check-in node to which to 1-click replace)
    public class WorkpaceToReplaceArtifact : WorkspaceArtifact
    {
        public readonly BaselineSetDTO baselineSetDTO;
        public readonly bool latestFromFlowTarget;

        /// <summary>
        /// Copies the cfa and contextWorkspace of the given workspace artifact into the new node
        /// instead of keeping a reference to it, so this node can stand wherever a
        /// WorkspaceArtifact is expected.
        /// </summary>
        public WorkpaceToReplaceArtifact(WorkspaceArtifact workspaceArtifact, BaselineSetDTO baselineSetDTO, bool latestFromFlowTarget)
            : base(workspaceArtifact.cfa, workspaceArtifact.contextWorkspace)
        {
            this.baselineSetDTO = baselineSetDTO;
            this.latestFromFlowTarget = latestFromFlowTarget;
        }
    }

    // workspace (connection)
    // component
    public class ComponentArtifact : PendingChangesArtifact
    {
        /// <summary>
        /// Parent link the operations follow to reach the workspace, as in
        /// componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl.
        /// </summary>
        public readonly WorkspaceArtifact workspaceArtifact;
        public readonly ComponentSyncDTO component;

        /// <summary>
        /// CheckInOperation builds one of these for each component of a workspace, and its cfa
        /// always equals that workspace's cfa.
        /// </summary>
        public ComponentArtifact(WorkspaceArtifact workspaceArtifact, ComponentSyncDTO component)
            : base(workspaceArtifact.cfa)
        {
            this.workspaceArtifact = workspaceArtifact;
            this.component = component;
        }
    }

    // workspace (connection)
    // component
    // replacement baseline (remote check-in node to which to 1-click replace)
    public class ComponentToReplaceArtifact : ComponentArtifact
    {
        public readonly BaselineDTO baselineDTO;
        public readonly com.ibm.team.scm.Workspace workspace;
        public readonly bool latestFromFlowTarget;

        /// <summary>
        /// Rebuilds the base from the given artifact's workspaceArtifact and component, so the new
        /// node is a ComponentArtifact in its own right rather than a wrapper around the old one.
        /// </summary>
        public ComponentToReplaceArtifact(ComponentArtifact componentArtifact, BaselineDTO baselineDTO, com.ibm.team.scm.Workspace workspace, bool latestFromFlowTarget)
            : base(componentArtifact.workspaceArtifact, componentArtifact.component)
        {
            this.baselineDTO = baselineDTO;
            this.workspace = workspace;
            this.latestFromFlowTarget = latestFromFlowTarget;
        }
    }

    // workspace
    // component
    // baseline
    public class BaselineArtifact : PendingChangesArtifact
    {
        public readonly ComponentArtifact componentArtifact;
        public readonly BaselineSyncDTO baseline;
        public readonly ArtifactStatus artifactStatus;

        /// <summary>
        /// Reads the cfa through componentArtifact.workspaceArtifact; componentArtifact.cfa holds
        /// the same value, because ComponentArtifact also takes it from its workspace.
        /// </summary>
        public BaselineArtifact(ComponentArtifact componentArtifact, BaselineSyncDTO baseline, ArtifactStatus artifactStatus)
            : base(componentArtifact.workspaceArtifact.cfa)
        {
            this.componentArtifact = componentArtifact;
            this.baseline = baseline;
            this.artifactStatus = artifactStatus;
        }
    }

    // workspace
    // component
    // (incoming or outgoing) change set
    public class ChangeSetArtifact : PendingChangesArtifact
    {
        public readonly ComponentArtifact componentArtifact;
        /// <summary>
        /// CompleteOperation sends this DTO's ChangeSetItemId.
        /// </summary>
        public readonly ChangeSetSyncDTO changeSet;
        public readonly ArtifactStatus artifactStatus;

        public ChangeSetArtifact(ComponentArtifact componentArtifact, ChangeSetSyncDTO changeSet, ArtifactStatus artifactStatus)
            : base(componentArtifact.workspaceArtifact.cfa)
        {
            this.componentArtifact = componentArtifact;
            this.changeSet = changeSet;
            this.artifactStatus = artifactStatus;
        }
    }

    // workspace
    // component
    // set of checked out local change(s) - from single file to entire component
    public class CheckInArtifact : PendingChangesArtifact
    {
        public readonly ComponentArtifact componentArtifact;
        public readonly ChangeSetSyncDTO changeSet;
        /// <summary>
        /// Null when the node is built with the checkInAll constructor; CheckInOperation reads it
        /// only when checkInAll is false.
        /// </summary>
        public readonly List<LocalChangeSyncDTO> localChanges;
        /// <summary>
        /// When true, CheckInOperation creates a new change set and does not use changeSet.
        /// </summary>
        public readonly Boolean newChangeSet;
        public readonly Boolean checkInAll;

        /// <summary>
        /// Selects specific local changes; checkInAll is always false for nodes built this way.
        /// </summary>
        public CheckInArtifact(ComponentArtifact componentArtifact, List<LocalChangeSyncDTO> localChanges, ChangeSetSyncDTO changeSet, Boolean newChangeSet)
            : base(componentArtifact.workspaceArtifact.cfa)
        {
            this.componentArtifact = componentArtifact;
            this.localChanges = localChanges;
            this.changeSet = changeSet;
            this.newChangeSet = newChangeSet;
            this.checkInAll = false;
        }

        /// <summary>
        /// Builds a node with no local change list. Its parameters put changeSet second and
        /// checkInAll third, while the other constructor takes localChanges second.
        /// </summary>
        public CheckInArtifact(ComponentArtifact componentArtifact, ChangeSetSyncDTO changeSet, Boolean checkInAll, Boolean newChangeSet)
            : base(componentArtifact.workspaceArtifact.cfa)
        {
            this.componentArtifact = componentArtifact;
            this.changeSet = changeSet;
            this.checkInAll = checkInAll;
            this.newChangeSet = newChangeSet;
            this.localChanges = null;
        }
    }

    // workspace
    // component
    // folderish unresolved conflict
    public class UnresolvedFolderArtifact : PendingChangesArtifact
    {
        public readonly ComponentArtifact componentArtifact;
        public readonly List<LocalChangeSyncDTO> localChanges;
        public readonly List<ConflictSyncDTO> conflicts;

        /// <summary>
        /// The cfa comes from componentArtifact's workspace; the local change and conflict lists
        /// are stored as given.
        /// </summary>
        public UnresolvedFolderArtifact(ComponentArtifact componentArtifact, List<LocalChangeSyncDTO> localChanges, List<ConflictSyncDTO> conflicts)
            : base(componentArtifact.workspaceArtifact.cfa)
        {
            this.componentArtifact = componentArtifact;
            this.localChanges = localChanges;
            this.conflicts = conflicts;
        }
    }

    // workspace
    // component
    // (incoming or outgoing) change set
    // folder containing remote changes
    public class ChangeFolderArtifact : PendingChangesArtifact
    {
        public readonly ChangeSetArtifact changeSetArtifact;
        public readonly List<ChangeSyncDTO> changes;

        /// <summary>
        /// Reaches the cfa three links up, through the change set's component to its workspace.
        /// </summary>
        public ChangeFolderArtifact(ChangeSetArtifact changeSetArtifact, List<ChangeSyncDTO> changes)
            : base(changeSetArtifact.componentArtifact.workspaceArtifact.cfa)
        {
            this.changeSetArtifact = changeSetArtifact;
            this.changes = changes;
        }
    }

    // workspace
    // component
    // (file system)
    public class LocalChangeArtifact : PendingChangesArtifact
    {
        public readonly ComponentArtifact componentArtifact;
        public readonly LocalChangeSyncDTO localChange;

        /// <summary>
        /// The parameter named localChanges holds a single change, which is stored in localChange.
        /// </summary>
        public LocalChangeArtifact(ComponentArtifact componentArtifact, LocalChangeSyncDTO localChanges)
            : base(componentArtifact.workspaceArtifact.cfa)
        {
            this.componentArtifact = componentArtifact;
            this.localChange = localChanges;
        }
    }

    // workspace
    // component
    // unresolved conflict
    public class ConflictArtifact : PendingChangesArtifact
    {
        public readonly ComponentArtifact componentArtifact;
        /// <summary>
        /// AutoResolveOperation and EvaluateResolveWithProposedOperation copy its
        /// VersionableItemId, Kind and ConflictType into each request entry.
        /// </summary>
        public readonly ConflictSyncDTO conflict;

        public ConflictArtifact(ComponentArtifact componentArtifact, ConflictSyncDTO conflict)
            : base(componentArtifact.workspaceArtifact.cfa)
        {
            this.componentArtifact = componentArtifact;
            this.conflict = conflict;
        }
    }

    // workspace
    // component
    // (incoming or outgoing) change set
    // (incoming or outgoing) change
    public class ChangeArtifact : PendingChangesArtifact
    {
        public readonly ChangeSetArtifact changeSetArtifact;
        public readonly ChangeSyncDTO change;

        public ChangeArtifact(ChangeSetArtifact changeSetArtifact, ChangeSyncDTO change)
            : base(changeSetArtifact.componentArtifact.workspaceArtifact.cfa)
        {
            this.changeSetArtifact = changeSetArtifact;
            this.change = change;
        }
    }

    // workspace
    // component
    // (incoming or outgoing) change set
    // (incoming or outgoing) change
    // work item
    public class WorkItemArtifact : PendingChangesArtifact
    {
        public readonly ChangeSetArtifact changeSetArtifact;
        public readonly WorkItemSyncDTO workItem;

        /// <summary>
        /// As with ChangeArtifact and ChangeFolderArtifact, the cfa comes through
        /// changeSetArtifact.componentArtifact.workspaceArtifact, so all three links must be
        /// non-null.
        /// </summary>
        public WorkItemArtifact(ChangeSetArtifact changeSetArtifact, WorkItemSyncDTO workItem)
            : base(changeSetArtifact.componentArtifact.workspaceArtifact.cfa)
        {
            this.changeSetArtifact = changeSetArtifact;
            this.workItem = workItem;
        }
    }
}
