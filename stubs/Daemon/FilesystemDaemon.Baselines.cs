// The stand-in filesystem daemon: baseline and snapshot handlers (create baselines, create, list and remove snapshots).
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.rest.client.workspace;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        /// <summary>
        /// Makes a baseline of each requested component of its workspace; the component's active change sets are completed.
        /// Pending changes of the components are dealt with as the instruction says (FollowPendingChanges).
        /// </summary>
        public CreateBaselineResultDTO postCreateBaselines(ParmsCreateBaselines parms, IProgressMonitor monitor)
        {
            foreach (ParmsCreateBaselineRequest request in parms.requests)
            {
                Entry(Workspace(Server(request.workspace.repositoryUrl), request.workspace.workspaceItemId), request.componentItemId);
            }
            foreach (ParmsCreateBaselineRequest request in parms.requests)
            {
                RepositoryStandIn server = Server(request.workspace.repositoryUrl);
                RepoWorkspace workspace = Workspace(server, request.workspace.workspaceItemId);
                var touched = new[] { new KeyValuePair<RepoWorkspaceComponent, ICollection<string>>(Entry(workspace, request.componentItemId), null) };
                if (!FollowPendingChanges(server, workspace, touched, parms.pendingChangesDilemmaHandler, new List<string>()))
                {
                    return new CreateBaselineResultDTO() { Cancelled = true };
                }
            }
            foreach (ParmsCreateBaselineRequest request in parms.requests)
            {
                RepositoryStandIn server = Server(request.workspace.repositoryUrl);
                lock (server)
                {
                    NewBaseline(server, Workspace(server, request.workspace.workspaceItemId), request.componentItemId, request.name, request.comment);
                }
            }
            return new CreateBaselineResultDTO();
        }

        /// <summary>
        /// Makes a snapshot of a workspace's components (but the excluded ones): a component changed since its baseline
        /// (or any, when forced) gets a new baseline when new baselines are asked for, the others give their current one.
        /// </summary>
        public CreateBaselineSetResultDTO postCreateBaselineSet(ParmsCreateBaselineSet parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                List<RepoBaseline> baselines = new List<RepoBaseline>();
                foreach (RepoWorkspaceComponent entry in workspace.Components.ToList())
                {
                    if (parms.excludedComponentItemIds != null && parms.excludedComponentItemIds.Contains(entry.ComponentId))
                    {
                        continue;
                    }
                    RepoBaseline current = server.CurrentBaseline(entry);
                    bool changed = !new HashSet<string>(current.Versionables.Select(v => v.StateId)).SetEquals(entry.Versionables.Select(v => v.StateId));
                    baselines.Add(parms.createNewBaselines && (changed || parms.forceBaselineCreation)
                        ? NewBaseline(server, workspace, entry.ComponentId, parms.name, parms.comment) : current);
                }
                RepoSnapshot snapshot = server.CreateSnapshot(parms.name, baselines);
                snapshot.Comment = parms.comment;
                snapshot.OwnerWorkspaceId = workspace.ItemId;
                return new CreateBaselineSetResultDTO() { BaselineSet = Snapshot(parms.workspace.repositoryUrl, snapshot) };
            }
        }

        /// <summary>The snapshots made of a workspace.</summary>
        public GetBaselineSetsDTO getBaselineSets(ParmsWorkspace parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            lock (server)
            {
                Workspace(server, parms.workspaceItemId);
                return new GetBaselineSetsDTO() {
                    BaselineSets = server.Snapshots.Where(s => s.OwnerWorkspaceId == parms.workspaceItemId).Select(s => Snapshot(parms.repositoryUrl, s)).ToArray()
                };
            }
        }

        /// <summary>Deletes a snapshot of the workspace.</summary>
        public void postRemoveBaselineSet(ParmsRemoveBaselineSet parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.baselineSet.repositoryUrl);
            lock (server)
            {
                RepoSnapshot snapshot = server.FindSnapshot(parms.baselineSet.baselineSetItemId);
                if (snapshot == null || (parms.workspace != null && snapshot.OwnerWorkspaceId != parms.workspace.workspaceItemId))
                {
                    throw new TeamRepositoryException(String.Format("The snapshot {0} of the workspace {1} is not in the repository {2}.",
                        parms.baselineSet.baselineSetItemId, parms.workspace == null ? null : parms.workspace.workspaceItemId, server.Url));
                }
                server.Snapshots.Remove(snapshot);
            }
        }

        private static RepoBaseline NewBaseline(RepositoryStandIn server, RepoWorkspace workspace, string componentId, string name, string comment)
        {
            RepoWorkspaceComponent entry = Entry(workspace, componentId);
            foreach (RepoChangeSet changeSet in server.ActiveChangeSets(entry))
            {
                changeSet.Complete = true;
            }
            entry.CurrentChangeSetId = null;
            RepoBaseline baseline = server.CreateBaseline(workspace, componentId, name);
            baseline.Comment = comment;
            return baseline;
        }

        private static BaselineSetDTO Snapshot(string repositoryUrl, RepoSnapshot snapshot)
        {
            return new BaselineSetDTO() {
                ItemId = snapshot.ItemId, Name = snapshot.Name, BaselineItemIds = snapshot.BaselineIds.ToArray(),
                RepositoryURL = repositoryUrl, OwnerWorkspaceItemId = snapshot.OwnerWorkspaceId
            };
        }
    }
}
