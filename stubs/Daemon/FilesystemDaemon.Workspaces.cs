// The stand-in filesystem daemon: workspace handlers (create, change and delete workspaces and streams, their details, components, flow targets and baselines).
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        /// <summary>Creates a workspace owned by the logged in contributor, or a stream owned by a process area; a seed's components are copied.</summary>
        public WorkspaceDetailsDTO postWorkspace(ParmsPostWorkspace parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            string ownerId = parms.processAreaId;
            string ownerType = parms.processAreaType;
            if (!parms.isStream)
            {
                string userId;
                lock (loggedIn)
                {
                    loggedIn.TryGetValue(parms.repositoryUrl, out userId);
                }
                RepoContributor contributor = userId == null ? null : server.FindContributorByUserId(userId);
                if (contributor == null)
                {
                    throw new TeamRepositoryException(String.Format("No contributor is logged in to {0}.", parms.repositoryUrl));
                }
                ownerId = contributor.ItemId;
                ownerType = RepositoryStandIn.CONTRIBUTOR;
            }
            else
            {
                ownerType = RepositoryWorkspaces.OwnerType(server, ownerId, ownerType);
            }
            lock (server)
            {
                RepoWorkspace workspace = server.CreateWorkspace(parms.name, parms.isStream, ownerId, ownerType);
                workspace.Description = parms.description;
                if (parms.readScope != null && parms.readScope.scope != null)
                {
                    workspace.ReadScope = parms.readScope.scope;
                    workspace.ReadScopeDefersToId = parms.readScope.defer_to;
                }
                if (parms.seed != null)
                {
                    RepoWorkspace seed = Workspace(Server(parms.seed.repositoryUrl), parms.seed.workspaceItemId);
                    foreach (RepoWorkspaceComponent entry in seed.Components)
                    {
                        ParmsComponentSeed componentSeed = new ParmsComponentSeed() {
                            repositoryUrl = parms.seed.repositoryUrl, itemId = seed.ItemId, itemTypeId = RepositoryWorkspaces.WORKSPACE
                        };
                        RepositoryWorkspaces.SetComponent(server, workspace, entry.ComponentId, componentSeed);
                    }
                }
                return RepositoryWorkspaces.Details(server, parms.repositoryUrl, workspace, true);
            }
        }

        /// <summary>Changes a workspace: name, description, owner, visibility, components and flow targets.</summary>
        public PutWorkspaceResultDTO postPutWorkspace(ParmsPutWorkspace parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            List<ComponentDTO> created = new List<ComponentDTO>();
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                if (parms.name != null)
                {
                    workspace.Name = parms.name;
                }
                if (parms.description != null)
                {
                    workspace.Description = parms.description;
                }
                if (parms.newOwnerItemId != null)
                {
                    workspace.OwnerType = RepositoryWorkspaces.OwnerType(server, parms.newOwnerItemId, parms.newOwnerItemType);
                    workspace.OwnerId = parms.newOwnerItemId;
                }
                if (parms.readScope != null && parms.readScope.scope != null)
                {
                    workspace.ReadScope = parms.readScope.scope;
                    workspace.ReadScopeDefersToId = parms.readScope.defer_to;
                }
                else if (parms.readScope != null && parms.readScope.defer_to != null)
                {
                    workspace.ReadScopeDefersToId = parms.readScope.defer_to;
                }
                if (parms.configurationChanges != null && parms.configurationChanges.components != null)
                {
                    foreach (ParmsComponentChange change in parms.configurationChanges.components)
                    {
                        ComponentDTO component = RepositoryWorkspaces.ChangeComponent(server, workspace, change);
                        if (component != null)
                        {
                            created.Add(component);
                        }
                    }
                }
                foreach (ParmsFlowTargetChange change in parms.flowTargets ?? new ParmsFlowTargetChange[0])
                {
                    RepoFlowTarget target = RepositoryWorkspaces.FlowTarget(workspace, change.workspace);
                    target.ScopedComponentItemIds = change.scopedComponentItemIds == null ? new List<string>() : change.scopedComponentItemIds.ToList();
                }
                foreach (ParmsWorkspace removed in parms.flowTargetsToRemove ?? new ParmsWorkspace[0])
                {
                    RepositoryWorkspaces.RemoveFlowTarget(workspace, removed.workspaceItemId);
                }
                if (parms.currentFlowTarget != null)
                {
                    workspace.CurrentFlowTargetId = RepositoryWorkspaces.FlowTarget(workspace, parms.currentFlowTarget).WorkspaceItemId;
                }
                if (parms.defaultFlowTarget != null)
                {
                    workspace.DefaultFlowTargetId = RepositoryWorkspaces.FlowTarget(workspace, parms.defaultFlowTarget).WorkspaceItemId;
                }
                return new PutWorkspaceResultDTO() {
                    Workspace = RepositoryWorkspaces.Details(server, parms.workspace.repositoryUrl, workspace, true),
                    ComponentsCreated = created.ToArray()
                };
            }
        }

        /// <summary>The details of each workspace asked for; a workspace the repository does not hold comes back as an error entry.</summary>
        public GetWorkspaceDetailsResultDTO getWorkspaceDetails(ParmsGetWorkspaceDetails parms, IProgressMonitor monitor)
        {
            List<WorkspaceDetailsDTO> details = new List<WorkspaceDetailsDTO>();
            List<GetWorkspaceDetailsErrorDTO> errors = new List<GetWorkspaceDetailsErrorDTO>();
            foreach (ParmsGetWorkspace get in parms.workspaces)
            {
                RepositoryStandIn server = RepositoryStandIn.Find(get.workspace.repositoryUrl);
                RepoWorkspace workspace = server == null ? null : server.FindWorkspace(get.workspace.workspaceItemId);
                if (workspace == null)
                {
                    errors.Add(new GetWorkspaceDetailsErrorDTO() {
                        RepositoryUrl = get.workspace.repositoryUrl, WorkspaceId = get.workspace.workspaceItemId,
                        Message = server == null ? "No repository is at " + get.workspace.repositoryUrl : "No such workspace or stream"
                    });
                    continue;
                }
                lock (server)
                {
                    details.Add(RepositoryWorkspaces.Details(server, get.workspace.repositoryUrl, workspace, get.includeComponents));
                }
            }
            return new GetWorkspaceDetailsResultDTO() { WorkspaceDetails = details.ToArray(), Errors = errors.ToArray() };
        }

        /// <summary>Changes a component: name, owner, visibility.</summary>
        public void postPutComponent(ParmsPutComponent parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            lock (server)
            {
                RepoComponent component = server.FindComponent(parms.componentItemId);
                if (component == null)
                {
                    throw new TeamRepositoryException(String.Format("The component {0} is not in the repository {1}.", parms.componentItemId, parms.repositoryUrl));
                }
                if (parms.name != null)
                {
                    component.Name = parms.name;
                }
                if (parms.newOwnerItemId != null)
                {
                    component.OwnerType = RepositoryWorkspaces.OwnerType(server, parms.newOwnerItemId, parms.newOwnerItemType);
                    component.OwnerId = parms.newOwnerItemId;
                }
                if (parms.readScope != null && parms.readScope.scope != null)
                {
                    component.ReadScope = parms.readScope.scope;
                    component.ReadScopeDefersToId = parms.readScope.defer_to;
                }
            }
        }

        /// <summary>Makes the target workspace the flow target of the given components of the active workspace.</summary>
        public void postSetComponentTarget(ParmsComponentTarget parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.activeWorkspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.activeWorkspace.workspaceItemId);
                foreach (string componentId in parms.activeComponentItemIds)
                {
                    if (workspace.FindComponent(componentId) == null)
                    {
                        throw new TeamRepositoryException(String.Format("The workspace {0} has no component {1}.", workspace.Name, componentId));
                    }
                }
                bool added = !workspace.FlowTargets.Any(t => t.WorkspaceItemId == parms.targetWorkspace.workspaceItemId);
                RepoFlowTarget target = RepositoryWorkspaces.FlowTarget(workspace, parms.targetWorkspace);
                foreach (RepoFlowTarget other in workspace.FlowTargets.Where(t => t != target))
                {
                    other.ScopedComponentItemIds.RemoveAll(id => parms.activeComponentItemIds.Contains(id));
                }
                if (added || target.ScopedComponentItemIds.Count > 0)
                {
                    target.ScopedComponentItemIds = target.ScopedComponentItemIds.Union(parms.activeComponentItemIds).ToList();
                }
            }
        }

        /// <summary>Deletes a workspace or stream; a peer workspace no longer flows to it.</summary>
        public void postDeleteWorkspace(ParmsDeleteWorkspace parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                server.Workspaces.Remove(workspace);
                if (parms.peerWorkspace != null)
                {
                    RepoWorkspace peer = RepositoryStandIn.Find(parms.peerWorkspace.repositoryUrl)?.FindWorkspace(parms.peerWorkspace.workspaceItemId);
                    if (peer != null)
                    {
                        RepositoryWorkspaces.RemoveFlowTarget(peer, workspace.ItemId);
                    }
                }
            }
        }

        /// <summary>
        /// Baselines: those with the given ids; else the baseline a component of a workspace is at (its history there, none when
        /// the baseline it was set to is no longer in the repository); else the component's baselines in the repository, newest
        /// first (at most max when max is set).
        /// </summary>
        public GetBaselinesDTO getBaselines(ParmsGetBaselines parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            lock (server)
            {
                if (parms.baselineItemIds != null)
                {
                    List<BaselineDTO> found = new List<BaselineDTO>();
                    foreach (string id in parms.baselineItemIds)
                    {
                        RepoBaseline baseline = server.FindBaseline(id);
                        if (baseline == null)
                        {
                            throw new TeamRepositoryException(String.Format("The baseline {0} is not in the repository {1}.", id, parms.repositoryUrl));
                        }
                        found.Add(RepositoryWorkspaces.Baseline(baseline));
                    }
                    return new GetBaselinesDTO() { BaselinesInRepository = found.ToArray() };
                }
                if (parms.workspaceItemId != null)
                {
                    RepoWorkspaceComponent entry = Workspace(server, parms.workspaceItemId).FindComponent(parms.componentItemId);
                    if (entry == null)
                    {
                        throw new TeamRepositoryException(String.Format("The workspace {0} has no component {1}.", parms.workspaceItemId, parms.componentItemId));
                    }
                    if (entry.BaselineId != null && server.FindBaseline(entry.BaselineId) == null)
                    {
                        return new GetBaselinesDTO();
                    }
                    RepoBaseline current = server.CurrentBaseline(entry);
                    return new GetBaselinesDTO() {
                        BaselineHistoryEntriesInWorkspace = new[] {
                            new BaselineHistoryEntryDTO() {
                                Baseline = RepositoryWorkspaces.Baseline(current),
                                DeliveryDate = (long)(current.CreationDate - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds
                            }
                        }
                    };
                }
                server.InitialBaseline(parms.componentItemId);
                IEnumerable<RepoBaseline> baselines = server.Baselines.Where(b => b.ComponentId == parms.componentItemId).OrderByDescending(b => b.Id);
                if (parms.max > 0)
                {
                    baselines = baselines.Take(parms.max);
                }
                return new GetBaselinesDTO() { BaselinesInRepository = baselines.Select(RepositoryWorkspaces.Baseline).ToArray() };
            }
        }
    }

    /// <summary>Reading and changing the workspaces of the repository stand-in for the daemon's workspace handlers (call with the repository locked).</summary>
    internal static class RepositoryWorkspaces
    {
        public const string ADD_COMPONENT = "addComponent";
        public const string REPLACE_COMPONENT = "replaceComponent";
        public const string REMOVE_COMPONENT = "removeComponent";
        public const string WORKSPACE = "workspace";
        public const string BASELINE = "baseline";

        /// <summary>The type of an owner (a contributor, project area or team area) that the repository holds; the type is found when not given.</summary>
        public static string OwnerType(RepositoryStandIn server, string ownerId, string ownerType)
        {
            if ((ownerType == null || ownerType == RepositoryStandIn.CONTRIBUTOR) && server.FindContributor(ownerId) != null)
            {
                return RepositoryStandIn.CONTRIBUTOR;
            }
            if ((ownerType == null || ownerType == RepositoryStandIn.PROJECT_AREA) && server.FindProjectArea(ownerId) != null)
            {
                return RepositoryStandIn.PROJECT_AREA;
            }
            if ((ownerType == null || ownerType == RepositoryStandIn.TEAM_AREA) && server.FindTeamArea(ownerId) != null)
            {
                return RepositoryStandIn.TEAM_AREA;
            }
            throw new TeamRepositoryException(String.Format("The owner {0} ({1}) is not in the repository {2}.", ownerId, ownerType, server.Url));
        }

        /// <summary>Adds, replaces or removes a component; answers the component when a new one was created.</summary>
        public static ComponentDTO ChangeComponent(RepositoryStandIn server, RepoWorkspace workspace, ParmsComponentChange change)
        {
            bool present = change.componentItemId != null && workspace.FindComponent(change.componentItemId) != null;
            switch (change.cmd)
            {
                case ADD_COMPONENT:
                    if (change.componentItemId == null)
                    {
                        RepoComponent component = server.CreateComponent(change.name, workspace.OwnerId, workspace.OwnerType);
                        workspace.AddComponent(component);
                        return new ComponentDTO() { ItemId = component.ItemId };
                    }
                    if (present)
                    {
                        throw new TeamRepositoryException(String.Format("The workspace {0} already has the component {1}.", workspace.Name, change.componentItemId));
                    }
                    SetComponent(server, workspace, change.componentItemId, change.seed);
                    return null;
                case REPLACE_COMPONENT:
                case REMOVE_COMPONENT:
                    if (!present)
                    {
                        throw new TeamRepositoryException(String.Format("The workspace {0} has no component {1}.", workspace.Name, change.componentItemId));
                    }
                    if (change.cmd == REMOVE_COMPONENT)
                    {
                        workspace.Components.RemoveAll(c => c.ComponentId == change.componentItemId);
                        workspace.RemovedComponentIds.Add(change.componentItemId);
                    }
                    else
                    {
                        SetComponent(server, workspace, change.componentItemId, change.seed);
                    }
                    return null;
                default:
                    throw new TeamRepositoryException(String.Format("Unknown component change {0}.", change.cmd));
            }
        }

        /// <summary>Puts a component into the workspace as the seed (a workspace or a baseline) has it, or empty without a seed.</summary>
        public static void SetComponent(RepositoryStandIn server, RepoWorkspace workspace, string componentId, ParmsComponentSeed seed)
        {
            RepositoryStandIn source = seed == null ? server : FilesystemDaemon.Server(seed.repositoryUrl);
            RepoComponent component = source.FindComponent(componentId);
            if (component == null)
            {
                throw new TeamRepositoryException(String.Format("The component {0} is not in the repository {1}.", componentId, source.Url));
            }
            if (server.FindComponent(componentId) == null)
            {
                server.Components.Add(new RepoComponent() {
                    ItemId = component.ItemId, Name = component.Name, OwnerId = component.OwnerId, OwnerType = component.OwnerType,
                    RootFolderId = component.RootFolderId, ReadScope = component.ReadScope, ReadScopeDefersToId = component.ReadScopeDefersToId
                });
            }
            if (seed == null)
            {
                workspace.Components.RemoveAll(c => c.ComponentId == componentId);
                workspace.AddComponent(component);
                return;
            }
            RepoWorkspaceComponent entry = new RepoWorkspaceComponent() { ComponentId = componentId };
            if (seed.itemTypeId == BASELINE)
            {
                RepoBaseline baseline = source.FindBaseline(seed.itemId);
                if (baseline == null || baseline.ComponentId != componentId)
                {
                    throw new TeamRepositoryException(String.Format("The baseline {0} of the component {1} is not in the repository {2}.", seed.itemId, componentId, source.Url));
                }
                entry.BaselineId = baseline.ItemId;
                entry.Versionables = baseline.Versionables.Select(v => v.Copy()).ToList();
            }
            else
            {
                RepoWorkspaceComponent from = FilesystemDaemon.Workspace(source, seed.itemId).FindComponent(componentId);
                if (from == null)
                {
                    throw new TeamRepositoryException(String.Format("The workspace {0} has no component {1}.", seed.itemId, componentId));
                }
                entry.BaselineId = from.BaselineId;
                entry.Versionables = from.Versionables.Select(v => v.Copy()).ToList();
            }
            int index = workspace.Components.FindIndex(c => c.ComponentId == componentId);
            if (index < 0)
            {
                workspace.Components.Add(entry);
            }
            else
            {
                workspace.Components[index] = entry;
            }
        }

        /// <summary>The workspace's flow target to that workspace, added when it has none; the target must exist.</summary>
        public static RepoFlowTarget FlowTarget(RepoWorkspace workspace, ParmsWorkspace target)
        {
            RepoFlowTarget flowTarget = workspace.FlowTargets.FirstOrDefault(t => t.WorkspaceItemId == target.workspaceItemId);
            if (flowTarget == null)
            {
                FilesystemDaemon.Workspace(FilesystemDaemon.Server(target.repositoryUrl), target.workspaceItemId);
                flowTarget = new RepoFlowTarget() { WorkspaceItemId = target.workspaceItemId, RepositoryUrl = target.repositoryUrl };
                workspace.FlowTargets.Add(flowTarget);
            }
            return flowTarget;
        }

        public static void RemoveFlowTarget(RepoWorkspace workspace, string targetItemId)
        {
            workspace.FlowTargets.RemoveAll(t => t.WorkspaceItemId == targetItemId);
            if (workspace.CurrentFlowTargetId == targetItemId)
            {
                workspace.CurrentFlowTargetId = null;
            }
            if (workspace.DefaultFlowTargetId == targetItemId)
            {
                workspace.DefaultFlowTargetId = null;
            }
        }

        public static WorkspaceDetailsDTO Details(RepositoryStandIn server, string repositoryUrl, RepoWorkspace workspace, bool includeComponents)
        {
            return new WorkspaceDetailsDTO() {
                ItemId = workspace.ItemId,
                RepositoryURL = repositoryUrl,
                Name = workspace.Name,
                Stream = workspace.IsStream,
                FlowEntries = workspace.FlowTargets.Select(t => new WorkspaceFlowEntryDTO() {
                    WorkspaceItemId = t.WorkspaceItemId, CurrentFlow = t.WorkspaceItemId == workspace.CurrentFlowTargetId
                }).ToArray(),
                ReadScope = ReadScope(server, workspace.ReadScope, workspace.ReadScopeDefersToId),
                Components = includeComponents ? workspace.Components.Select(c => Component(server, c)).ToArray() : null
            };
        }

        /// <summary>A component of a workspace; no baseline info when the baseline it was set to is no longer in the repository.</summary>
        private static WorkspaceComponentDTO Component(RepositoryStandIn server, RepoWorkspaceComponent entry)
        {
            RepoComponent component = server.FindComponent(entry.ComponentId);
            return new WorkspaceComponentDTO() {
                ItemId = component.ItemId,
                Name = component.Name,
                Owner = new OwnerDTO() { ItemId = component.OwnerId },
                RootFolder = component.RootFolderId,
                Baseline = entry.BaselineId != null && server.FindBaseline(entry.BaselineId) == null ? null : Baseline(server.CurrentBaseline(entry)),
                ReadScope = ReadScope(server, component.ReadScope, component.ReadScopeDefersToId)
            };
        }

        public static BaselineDTO Baseline(RepoBaseline baseline)
        {
            return new BaselineDTO() { ItemId = baseline.ItemId, Id = baseline.Id, Name = baseline.Name, ComponentItemId = baseline.ComponentId };
        }

        private static ReadScopeDTO ReadScope(RepositoryStandIn server, string scope, string defersToId)
        {
            return new ReadScopeDTO() {
                ReadScope = scope,
                DefersTo = defersToId == null ? null : new ProcessAreaDTO() { ItemId = defersToId }
            };
        }
    }
}
