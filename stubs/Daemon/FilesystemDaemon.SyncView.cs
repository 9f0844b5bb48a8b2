// The stand-in filesystem daemon: the sync view of its sandbox (workspaces, their components with local changes, conflicts and outgoing and incoming change sets, suspended change sets, the flow target's components they lack).
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        /// <summary>The workspaces activated in the sandbox; a listening daemon finds the local changes first.</summary>
        public SyncViewDTO getSyncView(IProgressMonitor monitor)
        {
            SandboxState state = State;
            if (Listening)
            {
                state.Refresh(null);
            }
            return new SyncViewDTO() { Id = state.Root, Workspaces = state.Workspaces.Select(w => ToWorkspaceSyncDTO(state, w)).ToArray() };
        }

        private WorkspaceSyncDTO ToWorkspaceSyncDTO(SandboxState state, SandboxWorkspace sandboxWorkspace)
        {
            RepositoryStandIn server = Server(sandboxWorkspace.RepositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, sandboxWorkspace.WorkspaceItemId);
                RepoWorkspace target = server.FindWorkspace(workspace.CurrentFlowTargetId ?? workspace.DefaultFlowTargetId);
                List<ComponentSyncDTO> components = new List<ComponentSyncDTO>();
                foreach (RepoWorkspaceComponent entry in workspace.Components)
                {
                    RepoWorkspaceComponent targetEntry = target == null ? null : target.FindComponent(entry.ComponentId);
                    List<string> targetHistory = targetEntry == null ? new List<string>() : targetEntry.History;
                    RepoComponent component = server.FindComponent(entry.ComponentId);
                    RepoBaseline baseline = server.CurrentBaseline(entry);
                    RepoBaseline targetBaseline = targetEntry == null ? null : server.CurrentBaseline(targetEntry);
                    components.Add(new ComponentSyncDTO() {
                        ComponentItemId = entry.ComponentId, ComponentName = component == null ? null : component.Name,
                        LocalAddedType = target != null && targetEntry == null,
                        Loaded = sandboxWorkspace.LoadedComponents.Contains(entry.ComponentId) || state.Shares.Any(s => s.Workspace == sandboxWorkspace && s.ComponentItemId == entry.ComponentId),
                        TargetRepositoryUrl = target == null ? null : server.Url, TargetWorkspaceItemId = target == null ? null : target.ItemId,
                        TargetWorkspaceName = target == null ? null : target.Name, TargetRepositoryLoggedIn = target != null && AuthorId(server) != null,
                        Unresolved = state.LocalChanges.Where(c => c.Share.Workspace == sandboxWorkspace && c.Share.ComponentItemId == entry.ComponentId)
                            .Select(c => new { c.Path, Change = c, Conflict = (RepoConflict)null })
                            .Concat(entry.Conflicts.Select(c => new { Path = SandboxPathOf(state, sandboxWorkspace, entry, c), Change = (LocalChange)null, Conflict = c }))
                            .GroupBy(c => c.Path.Contains("/") ? c.Path.Substring(0, c.Path.LastIndexOf('/')) : String.Empty)
                            .Select(g => new UnresolvedFolderSyncDTO() {
                                LocalChanges = g.Where(c => c.Change != null).Select(c => ToLocalChangeSyncDTO(state, c.Change)).ToArray(),
                                Conflicts = g.Where(c => c.Conflict != null).Select(c => ToConflictSyncDTO(entry, c.Conflict)).ToArray()
                            }).ToArray(),
                        OutgoingChangeSetsAfterBasis = entry.History.Where(id => !targetHistory.Contains(id)).Select(id => ToChangeSetSyncDTO(server, server.FindChangeSet(id), entry)).ToArray(),
                        IncomingChangeSetsAfterBasis = targetHistory.Where(id => !entry.History.Contains(id)).Select(id => ToChangeSetSyncDTO(server, server.FindChangeSet(id), entry)).ToArray(),
                        IncomingBaselines = targetBaseline != null && targetBaseline.Id > baseline.Id
                            ? new[] { new BaselineSyncDTO() { BaselineItemId = targetBaseline.ItemId } } : new BaselineSyncDTO[0],
                        OutgoingBaselines = targetBaseline != null && baseline.Id > targetBaseline.Id
                            ? new[] { new BaselineSyncDTO() { BaselineItemId = baseline.ItemId } } : new BaselineSyncDTO[0]
                    });
                }
                foreach (RepoWorkspaceComponent targetEntry in target == null ? new List<RepoWorkspaceComponent>() : target.Components.Where(e => workspace.FindComponent(e.ComponentId) == null).ToList())
                {
                    RepoComponent component = server.FindComponent(targetEntry.ComponentId);
                    components.Add(new ComponentSyncDTO() {
                        ComponentItemId = targetEntry.ComponentId, ComponentName = component == null ? null : component.Name,
                        LocalRemovedType = workspace.RemovedComponentIds.Contains(targetEntry.ComponentId), TargetAddedType = !workspace.RemovedComponentIds.Contains(targetEntry.ComponentId),
                        TargetRepositoryUrl = server.Url, TargetWorkspaceItemId = target.ItemId, TargetWorkspaceName = target.Name, TargetRepositoryLoggedIn = AuthorId(server) != null,
                        Unresolved = new UnresolvedFolderSyncDTO[0], OutgoingChangeSetsAfterBasis = new ChangeSetSyncDTO[0], IncomingChangeSetsAfterBasis = new ChangeSetSyncDTO[0],
                        IncomingBaselines = new BaselineSyncDTO[0], OutgoingBaselines = new BaselineSyncDTO[0]
                    });
                }
                return new WorkspaceSyncDTO() {
                    RepositoryUrl = server.Url, WorkspaceItemId = workspace.ItemId, WorkspaceName = workspace.Name,
                    TargetRepositoryUrl = target == null ? null : server.Url, TargetWorkspaceItemId = target == null ? null : target.ItemId,
                    Components = components.ToArray(),
                    SuspendedChangeSets = workspace.Components.SelectMany(e => e.Suspended.Select(id => ToChangeSetSyncDTO(server, server.FindChangeSet(id), e))).ToArray()
                };
            }
        }

        /// <summary>The sandbox path of a conflicting versionable where it is loaded, else its component path.</summary>
        private static string SandboxPathOf(SandboxState state, SandboxWorkspace sandboxWorkspace, RepoWorkspaceComponent entry, RepoConflict conflict)
        {
            SandboxItem item = state.Items.Values.FirstOrDefault(i => i.ItemId == conflict.VersionableItemId && i.Share.Workspace == sandboxWorkspace && i.Share.ComponentItemId == entry.ComponentId);
            return item == null ? conflict.Path : item.Path;
        }

        private static LocalChangeSyncDTO ToLocalChangeSyncDTO(SandboxState state, LocalChange change)
        {
            return new LocalChangeSyncDTO() {
                SandboxPath = state.Root.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar,
                Path = change.Path, ResultingPath = change.Path, TargetVersionableItemId = change.ItemId,
                TargetVersionableStateId = change.Item == null ? null : change.Item.StateId, VersionableItemType = change.IsFolder ? "folder" : "file",
                AdditionType = change.Kind == LocalChangeKind.Add, DeletionType = change.Kind == LocalChangeKind.Delete
            };
        }

        /// <summary>A change set with its changes grouped by folder; current when it is the current one of <paramref name="entry"/>.</summary>
        internal static ChangeSetSyncDTO ToChangeSetSyncDTO(RepositoryStandIn server, RepoChangeSet changeSet, RepoWorkspaceComponent entry)
        {
            return new ChangeSetSyncDTO() {
                ChangeSetItemId = changeSet.ItemId, ChangeSetComment = changeSet.Comment, IsActive = !changeSet.Complete,
                IsCurrent = entry != null && entry.CurrentChangeSetId == changeSet.ItemId, RepositoryUrl = server.Url,
                Changes = changeSet.Changes.GroupBy(c => c.Path.Contains("/") ? c.Path.Substring(0, c.Path.LastIndexOf('/')) : String.Empty)
                    .Select(g => new ChangeFolderSyncDTO() { Changes = g.Select(ToChangeSyncDTO).ToArray() }).ToArray(),
                WorkItems = server.WorkItems.Where(w => w.ChangeSetIds.Contains(changeSet.ItemId))
                    .Select(w => new WorkItemSyncDTO() { WorkItemItemId = w.ItemId, Label = w.Id + ": " + w.Summary }).ToArray()
            };
        }

        private static ChangeSyncDTO ToChangeSyncDTO(RepoChange change)
        {
            RepoVersionable state = change.After ?? change.Before;
            return new ChangeSyncDTO() {
                VersionableItemId = change.VersionableItemId, VersionableName = state.Name, VersionableItemType = state.IsFolder ? "folder" : "file",
                PathHint = change.Path, BeforeParentItemId = change.Before == null ? null : change.Before.ParentId,
                AfterParentItemId = change.After == null ? null : change.After.ParentId, BeforeStateId = change.BeforeStateId, AfterStateId = change.AfterStateId,
                MoveType = change.Kind == RepoChangeKind.Move
            };
        }
    }
}
