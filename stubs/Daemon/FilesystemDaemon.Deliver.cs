// The stand-in filesystem daemon: deliver and workspace update handlers (deliver, accept change sets and baselines, replace components and workspaces with baselines, snapshots or other workspaces).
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
        /// <summary>Change sets (and a baseline) going from a workspace's component to that component of another workspace.</summary>
        private class Flow
        {
            public RepositoryStandIn Server;
            public RepoWorkspace Target;
            public RepoWorkspaceComponent TargetEntry;
            public List<RepoChangeSet> ChangeSets = new List<RepoChangeSet>();
            public string BaselineId;
        }

        /// <summary>A component of a workspace taking other states: those of a baseline or of another workspace.</summary>
        private class Replacement
        {
            public RepositoryStandIn Server;
            public RepoWorkspace Workspace;
            public string ComponentItemId;
            public List<RepoVersionable> Versionables;
            public List<string> History;
            public string BaselineId;
        }

        /// <summary>
        /// Delivers change sets, baselines, components or whole workspaces to their targets; cancelled when another user holds
        /// locks there on what would change, when components would have to flow and the instruction is not to continue, or
        /// when the pending changes instruction stops it.
        /// </summary>
        public DeliverResultDTO postDeliver(ParmsDeliver parms, IProgressMonitor monitor)
        {
            List<string> componentsToFlow = new List<string>();
            bool addComponents = parms.deliverDilemmaHandler != null && "continue".Equals(parms.deliverDilemmaHandler.flowComponents);
            List<Flow> flows = new List<Flow>();
            foreach (ParmsDeliverWorkspace d in parms.deliverWorkspaces ?? new ParmsDeliverWorkspace[0])
            {
                flows.AddRange(Flows(d.sourceWorkspace, d.targetWorkspace, null, null, null, addComponents, componentsToFlow));
            }
            foreach (ParmsDeliverComponents d in parms.deliverComponents ?? new ParmsDeliverComponents[0])
            {
                flows.AddRange(Flows(d.sourceWorkspace, d.targetWorkspace, d.componentItemIds, null, null, addComponents, componentsToFlow));
            }
            foreach (ParmsDeliverChangeSetsOrBaselines d in parms.deliverChangeSetsOrBaselines ?? new ParmsDeliverChangeSetsOrBaselines[0])
            {
                flows.AddRange(Flows(d.sourceWorkspace, d.targetWorkspace, null, d.changeSetItemIds, d.baselineItemIds, addComponents, componentsToFlow));
            }
            if (componentsToFlow.Count > 0)
            {
                return new DeliverResultDTO() { Cancelled = true, LocksWereHeld = new LockEntryDTO[0] };
            }
            List<LockEntryDTO> held = new List<LockEntryDTO>();
            foreach (Flow flow in flows)
            {
                string me = AuthorId(flow.Server);
                held.AddRange(flow.ChangeSets.SelectMany(c => c.Changes).Select(c => c.VersionableItemId).Distinct()
                    .Where(id => { RepoLock held = flow.Server.FindLock(flow.Target.ItemId, flow.TargetEntry.ComponentId, id); return held != null && held.ContributorId != me; })
                    .Select(id => new LockEntryDTO() { WorkspaceItemId = flow.Target.ItemId, ComponentItemId = flow.TargetEntry.ComponentId, VersionableItemId = id }));
            }
            if (held.Count > 0)
            {
                return new DeliverResultDTO() { Cancelled = true, LocksWereHeld = held.ToArray() };
            }
            List<string> kept = new List<string>();
            if (flows.Any(f => !MayUpdate(f.Server, f.Target, f.ChangeSets.Select(c => new KeyValuePair<RepoWorkspaceComponent, RepoChangeSet>(f.TargetEntry, c)), parms.pendingChangesDilemmaHandler, kept)))
            {
                return new DeliverResultDTO() { Cancelled = true, LocksWereHeld = new LockEntryDTO[0] };
            }
            foreach (Flow flow in flows)
            {
                lock (flow.Server)
                {
                    flow.Server.Deliver(flow.TargetEntry, flow.ChangeSets);
                    flow.TargetEntry.BaselineId = flow.BaselineId ?? flow.TargetEntry.BaselineId;
                    foreach (RepoWorkspaceComponent entry in flow.Server.Workspaces.SelectMany(w => w.Components))
                    {
                        entry.CurrentChangeSetId = flow.ChangeSets.Any(c => c.ItemId == entry.CurrentChangeSetId) ? null : entry.CurrentChangeSetId;
                    }
                    UpdateSandboxes(flow.Server, flow.Target, flow.TargetEntry, flow.ChangeSets.SelectMany(c => c.Changes).Select(c => c.VersionableItemId).Except(kept));
                }
            }
            return new DeliverResultDTO() { LocksWereHeld = new LockEntryDTO[0] };
        }

        /// <summary>
        /// Accepts change sets and baselines into workspaces (incoming changes of versionables changed there leave conflicts) and
        /// replaces components with baselines, snapshots or other workspaces' configurations; the sandboxes follow. Pending
        /// changes in the way are dealt with as the instruction says (FollowPendingChanges).
        /// </summary>
        public WorkspaceUpdateResultDTO postWorkspaceUpdate(ParmsWorkspaceUpdate parms, IProgressMonitor monitor)
        {
            List<string> componentsToFlow = new List<string>();
            bool addComponents = parms.workspaceUpdateDilemmaHandler != null && "continue".Equals(parms.workspaceUpdateDilemmaHandler.componentFlowDirection);
            List<Flow> flows = new List<Flow>();
            foreach (ParmsWorkspaceAcceptDetailed a in parms.workspaceAcceptDetailed ?? new ParmsWorkspaceAcceptDetailed[0])
            {
                flows.AddRange(Flows(a.sourceWorkspace, a.workspace, null, a.changeSetItemIds, a.baselineItemIds, addComponents, componentsToFlow));
            }
            foreach (ParmsAcceptChangeSets a in parms.acceptChangeSets ?? new ParmsAcceptChangeSets[0])
            {
                RepositoryStandIn server = Server(a.workspace.repositoryUrl);
                lock (server)
                {
                    RepoWorkspace workspace = Workspace(server, a.workspace.workspaceItemId);
                    flows.AddRange(a.changeSetItemIds.Select(id => ChangeSetOf(server, id)).Select(c => new Flow() {
                        Server = server, Target = workspace, TargetEntry = Entry(workspace, c.ComponentId), ChangeSets = new List<RepoChangeSet>() { c }
                    }));
                }
            }
            List<Replacement> replacements = Replacements(parms);
            if (componentsToFlow.Count > 0)
            {
                return new WorkspaceUpdateResultDTO() { Cancelled = true };
            }
            var touched = flows.Select(f => new KeyValuePair<Flow, ICollection<string>>(f, f.ChangeSets.SelectMany(c => c.Changes).Select(c => c.VersionableItemId).ToList()))
                .Concat(replacements.Where(r => r.Workspace.FindComponent(r.ComponentItemId) != null).Select(r => new KeyValuePair<Flow, ICollection<string>>(
                    new Flow() { Server = r.Server, Target = r.Workspace, TargetEntry = r.Workspace.FindComponent(r.ComponentItemId) }, null))).ToList();
            if (parms.evaluateRequestOnly == true)
            {
                return new WorkspaceUpdateResultDTO() { Cancelled = (parms.pendingChangesDilemmaHandler == null || "cancel".Equals(parms.pendingChangesDilemmaHandler.pendingChangesInstruction))
                    && touched.Any(t => PendingChanges(t.Key.Target, t.Key.TargetEntry.ComponentId, t.Value).Count > 0) };
            }
            List<string> kept = new List<string>();
            if (touched.GroupBy(t => t.Key.Target).Any(g => !FollowPendingChanges(g.First().Key.Server, g.Key,
                g.Select(t => new KeyValuePair<RepoWorkspaceComponent, ICollection<string>>(t.Key.TargetEntry, t.Value)), parms.pendingChangesDilemmaHandler, kept)))
            {
                return new WorkspaceUpdateResultDTO() { Cancelled = true };
            }
            foreach (Flow flow in flows)
            {
                lock (flow.Server)
                {
                    flow.ChangeSets.ForEach(c => flow.Server.Accept(flow.TargetEntry, c));
                    flow.TargetEntry.BaselineId = flow.BaselineId ?? flow.TargetEntry.BaselineId;
                    UpdateSandboxes(flow.Server, flow.Target, flow.TargetEntry, flow.ChangeSets.SelectMany(c => c.Changes).Select(c => c.VersionableItemId).Except(kept));
                }
            }
            foreach (Replacement r in replacements)
            {
                lock (r.Server)
                {
                    RepoWorkspaceComponent entry = r.Workspace.FindComponent(r.ComponentItemId);
                    if (entry == null)
                    {
                        r.Workspace.Components.Add(entry = new RepoWorkspaceComponent() { ComponentId = r.ComponentItemId });
                    }
                    List<string> before = entry.Versionables.Select(v => v.ItemId).ToList();
                    r.Server.Replace(entry, r.Versionables, r.History ?? entry.History, r.BaselineId);
                    UpdateSandboxes(r.Server, r.Workspace, entry, before.Concat(entry.Versionables.Select(v => v.ItemId)).Except(kept));
                }
            }
            return new WorkspaceUpdateResultDTO();
        }

        /// <summary>
        /// What goes from the source to the target workspace: the change sets named, the baselines named (with the change sets
        /// of their history the target lacks), or else all the change sets the target lacks of the components named (all when
        /// none are) with their newer baselines. Components the target lacks are added to it when asked, else noted as components to flow.
        /// </summary>
        private static List<Flow> Flows(ParmsWorkspace sourceWorkspace, ParmsWorkspace targetWorkspace, string[] componentItemIds, string[] changeSetItemIds, string[] baselineItemIds, bool addComponents, List<string> componentsToFlow)
        {
            RepositoryStandIn server = Server(sourceWorkspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace source = Workspace(server, sourceWorkspace.workspaceItemId);
                RepoWorkspace target = Workspace(server, targetWorkspace.workspaceItemId);
                Dictionary<string, Flow> flows = new Dictionary<string, Flow>();
                Func<RepoWorkspaceComponent, Flow> flowOf = entry => {
                    Flow flow;
                    if (!flows.TryGetValue(entry.ComponentId, out flow))
                    {
                        RepoWorkspaceComponent targetEntry = target.FindComponent(entry.ComponentId);
                        if (targetEntry == null && addComponents)
                        {
                            target.Components.Add(targetEntry = entry.Copy());
                        }
                        else if (targetEntry == null)
                        {
                            componentsToFlow.Add(entry.ComponentId);
                            return new Flow();
                        }
                        flows[entry.ComponentId] = flow = new Flow() { Server = server, Target = target, TargetEntry = targetEntry };
                    }
                    return flow;
                };
                Func<RepoWorkspaceComponent, IEnumerable<string>, Flow> take = (entry, history) => {
                    Flow flow = flowOf(entry);
                    flow.ChangeSets.AddRange(history.Where(id => flow.TargetEntry != null && !flow.TargetEntry.History.Contains(id) && !flow.ChangeSets.Any(c => c.ItemId == id)).Select(server.FindChangeSet));
                    return flow;
                };
                foreach (string id in changeSetItemIds ?? new string[0])
                {
                    RepoWorkspaceComponent entry;
                    RepoChangeSet changeSet = InHistory(server, source, id, false, out entry);
                    flowOf(entry).ChangeSets.Add(changeSet);
                }
                foreach (string id in baselineItemIds ?? new string[0])
                {
                    RepoBaseline baseline = server.FindBaseline(id);
                    if (baseline == null)
                    {
                        throw new TeamRepositoryException(String.Format("The repository has no baseline {0}.", id));
                    }
                    take(Entry(source, baseline.ComponentId), baseline.History).BaselineId = baseline.ItemId;
                }
                if (changeSetItemIds == null && baselineItemIds == null)
                {
                    foreach (RepoWorkspaceComponent entry in source.Components.Where(e => componentItemIds == null || componentItemIds.Contains(e.ComponentId)).ToList())
                    {
                        Flow flow = take(entry, entry.History);
                        if (flow.TargetEntry != null && server.CurrentBaseline(entry).Id > server.CurrentBaseline(flow.TargetEntry).Id)
                        {
                            flow.BaselineId = entry.BaselineId;
                        }
                    }
                }
                return flows.Values.ToList();
            }
        }

        private static List<Replacement> Replacements(ParmsWorkspaceUpdate parms)
        {
            List<Replacement> replacements = new List<Replacement>();
            foreach (ParmsWorkspaceReplaceWithWorkspace r in parms.workspaceReplaceWithWorkspace ?? new ParmsWorkspaceReplaceWithWorkspace[0])
            {
                RepositoryStandIn server = Server(r.workspace.repositoryUrl);
                lock (server)
                {
                    RepoWorkspace workspace = Workspace(server, r.workspace.workspaceItemId);
                    RepoWorkspace source = Workspace(server, r.sourceWorkspace.workspaceItemId);
                    replacements.AddRange((r.componentItemIds ?? source.Components.Select(c => c.ComponentId).ToArray()).Select(id => Entry(source, id)).Select(e => new Replacement() {
                        Server = server, Workspace = workspace, ComponentItemId = e.ComponentId, Versionables = e.Versionables, History = e.History, BaselineId = e.BaselineId
                    }));
                }
            }
            foreach (ParmsWorkspaceComponentReplaceWithBaseline r in parms.workspaceReplaceWithBaseline ?? new ParmsWorkspaceComponentReplaceWithBaseline[0])
            {
                replacements.Add(WithBaseline(r.workspace, r.baselineItemId));
            }
            foreach (ParmsWorkspaceReplaceWithSnapshot r in parms.workspaceReplaceWithSnapshot ?? new ParmsWorkspaceReplaceWithSnapshot[0])
            {
                RepoSnapshot snapshot = Server(r.baselineSet.repositoryUrl).FindSnapshot(r.baselineSet.baselineSetItemId);
                if (snapshot == null)
                {
                    throw new TeamRepositoryException(String.Format("The repository has no snapshot {0}.", r.baselineSet.baselineSetItemId));
                }
                replacements.AddRange(snapshot.BaselineIds.Select(id => WithBaseline(r.workspace, id)));
            }
            return replacements;
        }

        /// <summary>A component of the workspace replaced with a baseline (its history there stays as it is).</summary>
        private static Replacement WithBaseline(ParmsWorkspace parmsWorkspace, string baselineItemId)
        {
            RepositoryStandIn server = Server(parmsWorkspace.repositoryUrl);
            RepoBaseline baseline = server.FindBaseline(baselineItemId);
            if (baseline == null)
            {
                throw new TeamRepositoryException(String.Format("The repository has no baseline {0}.", baselineItemId));
            }
            return new Replacement() {
                Server = server, Workspace = Workspace(server, parmsWorkspace.workspaceItemId), ComponentItemId = baseline.ComponentId,
                Versionables = baseline.Versionables, BaselineId = baseline.ItemId
            };
        }

        /// <summary>The local changes in the sandboxes of the workspace's component (of those versionables only, when named).</summary>
        private static List<KeyValuePair<SandboxState, LocalChange>> PendingChanges(RepoWorkspace workspace, string componentItemId, ICollection<string> itemIds)
        {
            return SandboxesOf(workspace.ItemId).SelectMany(state => state.FindLocalChanges(
                    state.Shares.Where(s => s.Workspace.WorkspaceItemId == workspace.ItemId && s.ComponentItemId == componentItemId).ToList())
                .Where(l => itemIds == null || itemIds.Contains(l.ItemId)).Select(l => new KeyValuePair<SandboxState, LocalChange>(state, l))).ToList();
        }

        /// <summary>
        /// Follows the pending changes instruction for the local changes of the workspace's components (of those versionables, when
        /// named): "continue" checks them in first (into the component's current change set, under the commit instruction sent), "no"
        /// leaves them on disk (their item ids go to <paramref name="kept"/>); false when they stop the work ("cancel", or a check-in the commit instruction cancels).
        /// </summary>
        private bool FollowPendingChanges(RepositoryStandIn server, RepoWorkspace workspace, IEnumerable<KeyValuePair<RepoWorkspaceComponent, ICollection<string>>> touched, ParmsPendingChangesDilemmaHandler handler, ICollection<string> kept)
        {
            lock (server)
            {
                var pending = touched.GroupBy(t => t.Key).SelectMany(g => PendingChanges(workspace, g.Key.ComponentId, g.Any(t => t.Value == null) ? null : g.SelectMany(t => t.Value).ToList())
                    .Select(p => new { Entry = g.Key, State = p.Key, Change = p.Value })).ToList();
                string instruction = handler == null ? "cancel" : handler.pendingChangesInstruction;
                if (pending.Count == 0 || "no".Equals(instruction))
                {
                    pending.ForEach(p => kept.Add(p.Change.ItemId));
                    return true;
                }
                List<CheckInBatch> batches = pending.GroupBy(p => p.State).Select(g => new CheckInBatch() { State = g.Key, Changes = g.Select(p => p.Change).ToList() }).ToList();
                if (!"continue".Equals(instruction) || LineDelimiterFailures(batches, handler.commitDilemmaHandler).Length > 0 || EncodingFailures(batches, handler.commitDilemmaHandler).Length > 0)
                {
                    return false;
                }
                foreach (var g in pending.GroupBy(p => new { p.Entry, p.State }))
                {
                    g.Key.State.CheckIn(server, g.Key.Entry, ChangeSetFor(server, workspace, g.Key.Entry), g.Select(p => p.Change).ToList());
                }
                return true;
            }
        }

        /// <summary>The current change set of the workspace's component when it is active, else a new current one.</summary>
        private RepoChangeSet ChangeSetFor(RepositoryStandIn server, RepoWorkspace workspace, RepoWorkspaceComponent entry)
        {
            RepoChangeSet changeSet = server.FindChangeSet(entry.CurrentChangeSetId);
            return changeSet != null && !changeSet.Complete && entry.History.Contains(changeSet.ItemId) ? changeSet
                : server.CreateChangeSet(workspace, entry.ComponentId, AuthorId(server), null, true);
        }
    }
}
