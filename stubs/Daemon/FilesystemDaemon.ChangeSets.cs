// The stand-in filesystem daemon: change set handlers (create, set current, comment, complete, suspend, resume, discard, remove suspended, reverse as a patch, relocate changes, get change sets).
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        public CreateResultDTO postCreateChangeSet(ParmsCreateChangeSet parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                return new CreateResultDTO() { ChangeSetItemId = server.CreateChangeSet(workspace, parms.componentItemId, AuthorId(server), parms.comment, parms.current).ItemId };
            }
        }

        public void postSetCurrentChangeSet(ParmsSetCurrentChangeSet parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspaceComponent entry;
                RepoChangeSet changeSet = InHistory(server, Workspace(server, parms.workspace.workspaceItemId), parms.changeSetItemId, true, out entry);
                entry.CurrentChangeSetId = changeSet.ItemId;
            }
        }

        public void postSetChangeSetComment(ParmsSetChangeSetComment parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.changeSet.repositoryUrl);
            lock (server)
            {
                RepoChangeSet changeSet = ChangeSetOf(server, parms.changeSet.changeSetItemId);
                changeSet.Comment = parms.comment ?? String.Empty;
            }
        }

        public void postCompleteChangeSets(ParmsCompleteChangeSets parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                foreach (string id in parms.changeSetItemIds)
                {
                    RepoWorkspaceComponent entry;
                    InHistory(server, workspace, id, true, out entry).Complete = true;
                    if (entry.CurrentChangeSetId == id)
                    {
                        entry.CurrentChangeSetId = null;
                    }
                }
            }
        }

        public SuspendResultDTO postSuspendChangeSets(ParmsSuspendChangeSets parms, IProgressMonitor monitor)
        {
            TakeOut(parms.workspace, parms.changeSetItemIds, parms.pendingChangesDilemmaHandler, true);
            return new SuspendResultDTO();
        }

        public DiscardResultDTO postDiscardChangeSets(ParmsDiscardChangeSets parms, IProgressMonitor monitor)
        {
            return new DiscardResultDTO() { Cancelled = !TakeOut(parms.workspace, parms.changeSetItemIds, parms.pendingChangesDilemmaHandler, false) };
        }

        public ResumeResultDTO postResumeChangeSets(ParmsResumeChangeSets parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                var resumed = new List<KeyValuePair<RepoWorkspaceComponent, RepoChangeSet>>();
                foreach (string id in parms.changeSetItemIds)
                {
                    RepoWorkspaceComponent entry = workspace.Components.FirstOrDefault(c => c.Suspended.Contains(id));
                    if (entry == null)
                    {
                        throw new TeamRepositoryException(String.Format("The change set {0} is not suspended in {1}.", id, workspace.Name));
                    }
                    resumed.Add(new KeyValuePair<RepoWorkspaceComponent, RepoChangeSet>(entry, server.FindChangeSet(id)));
                }
                List<string> kept = new List<string>();
                string[] overlapping = resumed.SelectMany(r => server.ActiveChangeSets(r.Key)
                    .Where(active => active.Changes.Any(c => r.Value.FindChange(c.VersionableItemId) != null)).Select(active => active.ItemId)).Distinct().ToArray();
                if ((overlapping.Length > 0 && !"continue".Equals(parms.activeChangeSetsOverlapDirection))
                    || !MayUpdate(server, workspace, resumed, parms.pendingChangesDilemmaHandler, kept))
                {
                    return new ResumeResultDTO() { Cancelled = true, OverlappingChangeSetIds = overlapping };
                }
                foreach (var r in resumed)
                {
                    r.Key.Suspended.Remove(r.Value.ItemId);
                    r.Key.History.Add(r.Value.ItemId);
                    r.Key.Apply(r.Value);
                    UpdateSandboxes(server, workspace, r.Key, r.Value.Changes.Select(c => c.VersionableItemId).Except(kept));
                }
                return new ResumeResultDTO() { OverlappingChangeSetIds = overlapping };
            }
        }

        public void postRemoveSuspendedChangeSets(ParmsRemoveSuspendedChangeSets parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                foreach (string id in parms.changeSetItemIds)
                {
                    if (!workspace.Components.Any(c => c.Suspended.Remove(id)))
                    {
                        throw new TeamRepositoryException(String.Format("The change set {0} is not suspended in {1}.", id, workspace.Name));
                    }
                }
            }
        }

        /// <summary>Makes a patch of each change set (its inverse when reversing) and keeps it as a pending patch of the sandbox.</summary>
        public AcceptAsPatchDTO postAcceptAsPatch(ParmsAcceptAsPatch parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            List<ChangeSetSyncDTO> patches = new List<ChangeSetSyncDTO>();
            lock (server)
            {
                foreach (string id in parms.changeSetItemIds)
                {
                    RepoChangeSet changeSet = ChangeSetOf(server, id);
                    RepoChangeSet patch = new RepoChangeSet() {
                        ItemId = RepositoryStandIn.NewItemId(), ComponentId = changeSet.ComponentId, AuthorId = AuthorId(server), Comment = changeSet.Comment,
                        Changes = changeSet.Changes.Select(c => new RepoChange() {
                            VersionableItemId = c.VersionableItemId, Path = c.Path, Before = parms.reverse ? c.After : c.Before, After = parms.reverse ? c.Before : c.After
                        }).ToList()
                    };
                    State.Patches.Add(patch);
                    patches.Add(ToChangeSetSyncDTO(server, patch, null));
                }
            }
            return new AcceptAsPatchDTO() { Patches = patches.ToArray() };
        }

        /// <summary>Moves changes to another active change set of their component (a new one when none is named).</summary>
        public CheckInResultDTO postRelocateChanges(ParmsRelocateChanges parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                RepoWorkspaceComponent entry;
                RepoChangeSet target = parms.targetChangeSetItemId == null ? null : InHistory(server, workspace, parms.targetChangeSetItemId, true, out entry);
                foreach (ParmsChangesToRelocate relocate in parms.changesToRelocate)
                {
                    RepoChangeSet source = InHistory(server, workspace, relocate.changeSetItemId, true, out entry);
                    RepoChange change = source.FindChange(relocate.versionableItemId);
                    if (change == null)
                    {
                        throw new TeamRepositoryException(String.Format("The change set {0} does not change {1}.", source.ItemId, relocate.versionableItemId));
                    }
                    target = target ?? server.CreateChangeSet(workspace, source.ComponentId, AuthorId(server), null, false);
                    if (target.ComponentId != source.ComponentId || target.FindChange(change.VersionableItemId) != null)
                    {
                        throw new TeamRepositoryException(String.Format("The change of {0} cannot go to the change set {1}.", change.Path, target.ItemId));
                    }
                    source.Changes.Remove(change);
                    target.Changes.Add(change);
                }
                return new CheckInResultDTO() { CommittedChangeSetIds = target == null ? new string[0] : new[] { target.ItemId } };
            }
        }

        public ChangeSetSyncDTO[] getChangeSets(ParmsGetChangeSets parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            lock (server)
            {
                RepoWorkspace context = parms.settings == null || parms.settings.context == null ? null : server.FindWorkspace(parms.settings.context.itemId);
                bool includeChanges = parms.settings == null || parms.settings.includeChanges != false;
                List<ChangeSetSyncDTO> changeSets = new List<ChangeSetSyncDTO>();
                foreach (string id in parms.changeSetItemIds)
                {
                    RepoChangeSet changeSet = ChangeSetOf(server, id);
                    ChangeSetSyncDTO dto = ToChangeSetSyncDTO(server, changeSet, context == null ? null : context.FindComponent(changeSet.ComponentId));
                    dto.Changes = includeChanges ? dto.Changes : null;
                    changeSets.Add(dto);
                }
                return changeSets.ToArray();
            }
        }

        /// <summary>A change set of the workspace's history (an active one when asked), with the component holding it.</summary>
        private static RepoChangeSet InHistory(RepositoryStandIn server, RepoWorkspace workspace, string changeSetItemId, bool active, out RepoWorkspaceComponent entry)
        {
            entry = workspace.Components.FirstOrDefault(c => c.History.Contains(changeSetItemId));
            RepoChangeSet changeSet = server.FindChangeSet(changeSetItemId);
            if (entry == null || changeSet == null || (active && changeSet.Complete))
            {
                throw new TeamRepositoryException(String.Format("The change set {0} is not {1} in {2}.", changeSetItemId, active ? "active" : "accepted", workspace.Name));
            }
            return changeSet;
        }

        /// <summary>Takes change sets out of the workspace (newest first), keeping them as suspended when asked; false when pending changes are in the way.</summary>
        private bool TakeOut(ParmsWorkspace parmsWorkspace, string[] changeSetItemIds, ParmsPendingChangesDilemmaHandler pendingChanges, bool suspend)
        {
            RepositoryStandIn server = Server(parmsWorkspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parmsWorkspace.workspaceItemId);
                var taken = new List<KeyValuePair<RepoWorkspaceComponent, RepoChangeSet>>();
                foreach (string id in changeSetItemIds)
                {
                    RepoWorkspaceComponent entry;
                    RepoChangeSet changeSet = InHistory(server, workspace, id, false, out entry);
                    taken.Add(new KeyValuePair<RepoWorkspaceComponent, RepoChangeSet>(entry, changeSet));
                }
                List<string> kept = new List<string>();
                if (!MayUpdate(server, workspace, taken, pendingChanges, kept))
                {
                    return false;
                }
                foreach (var t in taken.OrderByDescending(t => t.Key.History.IndexOf(t.Value.ItemId)))
                {
                    t.Key.Revert(t.Value);
                    t.Key.History.Remove(t.Value.ItemId);
                    if (suspend)
                    {
                        t.Key.Suspended.Add(t.Value.ItemId);
                    }
                    if (t.Key.CurrentChangeSetId == t.Value.ItemId)
                    {
                        t.Key.CurrentChangeSetId = null;
                    }
                    UpdateSandboxes(server, workspace, t.Key, t.Value.Changes.Select(c => c.VersionableItemId).Except(kept));
                }
                return true;
            }
        }

        /// <summary>Follows the pending changes instruction for the local changes of what the change sets change; false when the update stops.</summary>
        private bool MayUpdate(RepositoryStandIn server, RepoWorkspace workspace, IEnumerable<KeyValuePair<RepoWorkspaceComponent, RepoChangeSet>> changeSets, ParmsPendingChangesDilemmaHandler pendingChanges, ICollection<string> kept)
        {
            return FollowPendingChanges(server, workspace, changeSets.Select(c => new KeyValuePair<RepoWorkspaceComponent, ICollection<string>>(c.Key, c.Value.Changes.Select(x => x.VersionableItemId).ToList())), pendingChanges, kept);
        }

        /// <summary>Brings the sandboxes that have the workspace loaded to the states it now has for those versionables.</summary>
        private static void UpdateSandboxes(RepositoryStandIn server, RepoWorkspace workspace, RepoWorkspaceComponent entry, IEnumerable<string> itemIds)
        {
            List<string> ids = itemIds.ToList();
            foreach (SandboxState state in SandboxesOf(workspace.ItemId))
            {
                state.Update(server, workspace.ItemId, entry, ids);
            }
        }

        private static List<SandboxState> SandboxesOf(string workspaceItemId)
        {
            lock (sandboxStates)
            {
                return sandboxStates.Values.Where(s => s.Workspaces.Any(w => w.WorkspaceItemId == workspaceItemId)).ToList();
            }
        }
    }
}
