/*
 * Reads, creates, removes and edits the components of a repository workspace, and lists its
 * snapshots, all through the filesystem REST client from
 * FSServiceInterfaceManager.DefaultInstance. Most public methods follow the same pattern. Each
 * opens a progress monitor with a fixed work total, hands slices of it to sub-monitors for the
 * client lookup and the REST call, and builds Parms objects describing the request. It then turns
 * the returned DTOs into working copies and closes the monitor in a finally block. Component
 * changes travel as ParmsComponentChange commands inside a single postPutWorkspace request, and
 * the workspace details that come back are turned into working copies by
 * CreateComponentWorkingCopyList. SaveChangesToWorkspace may first create the workspace, and makes
 * rename and owner calls before its own put.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using com.ibm.team.repository.common;
using com.ibm.team.filesystem.rest.client.workspace;
using com.ibm.team.scm;
using com.ibm.team.scm.common;
using com.ibm.team.process.common;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.RTC.NET.diagnostic;
using com.ibm.team.filesystem.rest.client.core;


namespace com.ibm.team.filesystem.client
{
    public partial class FilesystemClient
    {
        /// <summary>
        /// Looks up one component of a workspace by fetching the full workspace details and
        /// scanning its component list for an entry whose ItemId equals componentID. It returns
        /// null when the details or the component list are missing, when no entry matches, or when
        /// the matching entry has no baseline. The working copy is built the same way
        /// CreateComponentWorkingCopyList builds each of its entries.
        /// </summary>
        public ComponentWorkingCopy GetComponentForWorkspace(
            ITeamRepository repository,
            Workspace workspace,
            string componentID,
            bool refresh,
            IProgressMonitor monitor)
        {
            // BeginWork hands back the monitor used from here on. Its total of 12 units is shared
            // by the Worked calls and the sub-monitors below.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_components, 12);

            try
            {
                monitor.Worked(1);

                WorkspaceDetailsDTO workspaceDTO =
                    GetWorkspaceDetails(
                        repository,
                        workspace.ItemId,
                        true,
                        false,
                        new SubProgressMonitor(monitor, 8)
                    );

                if (workspaceDTO != null)
                {
                    WorkspaceComponentDTO[] componentDTOs = workspaceDTO.Components;
                    if (componentDTOs != null
                        && componentDTOs.Length != 0)
                    {
                        foreach (var wscDTO in componentDTOs)
                        {
                            // An entry that matches the id but has no baseline is passed over, so
                            // the loop keeps going and the method ends with null for that
                            // component.
                            if (wscDTO.ItemId.Equals(componentID) && wscDTO.Baseline != null)
                            {
                                // ReadScope is dereferenced without a check. When it defers to
                                // nothing, the visibility gets a null project area id; otherwise
                                // it gets the id of the item it defers to.
                                var visibilityDTO =
                                    new SourceArtifactVisibility(wscDTO.ReadScope.ReadScope,
                                                                 wscDTO.ReadScope.DefersTo == null ? null : wscDTO.ReadScope.DefersTo.ItemId);
                                BaselineDTO baselineDTO = wscDTO.Baseline;
                                return new ComponentWorkingCopy(
                                        wscDTO.ItemId,
                                        wscDTO.Name,
                                        workspace,
                                        repository,
                                        wscDTO.Owner.ItemId,
                                        baselineDTO.Id,
                                        baselineDTO.Name,
                                        visibilityDTO);
                            }
                        }
                    }
                }

                return null;
            }
            finally
            {
                // Runs after either return and also when GetWorkspaceDetails throws, so the
                // monitor is always finished.
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Overload that passes a null scope, so no access change is made after creation. The
        /// created component DTO from the core method is discarded.
        /// </summary>
        public List<ComponentWorkingCopy> CreateNewComponentForWorkspace(
            ITeamRepository repository,
            Workspace workspace,
            string componentName,
            IProgressMonitor monitor)
        {
            ComponentDTO componentCreated;
            return CreateNewComponentForWorkspace(repository, workspace, componentName, null, out componentCreated, monitor);
        }

        /// <summary>
        /// Same as above, but a non-null componentScope is applied to every component the server
        /// reports as created.
        /// </summary>
        public List<ComponentWorkingCopy> CreateNewComponentForWorkspace(
            ITeamRepository repository,
            Workspace workspace,
            string componentName,
            SourceArtifactVisibility componentScope,
            IProgressMonitor monitor)
        {
            ComponentDTO componentCreated;
            return CreateNewComponentForWorkspace(repository, workspace, componentName, componentScope, out componentCreated, monitor);
        }

        /// <summary>
        /// Core of the create overloads. It sends one ADD_COMPONENT change carrying only a name
        /// through postPutWorkspace, and applies componentScope to each created component with a
        /// separate ChangeComponentAccess call. It reports the first created component through the
        /// out parameter. The returned list holds working copies of every component in the
        /// workspace after the change, not just the new one.
        /// </summary>
        private List<ComponentWorkingCopy> CreateNewComponentForWorkspace(
            ITeamRepository repository,
            Workspace workspace,
            string componentName,
            SourceArtifactVisibility componentScope,
            out ComponentDTO componentCreated,
            IProgressMonitor monitor)
        {
            // The out parameter must be set on every path. It stays null unless the response lists
            // at least one created component.
            componentCreated = null;

            // Units: 1 here, 2 for the client, 6 for the put, 2 for access changes when a scope is
            // given, and 1 in finally, which adds up to 12.
            monitor = ProgressMonitorUtil.BeginWork(monitor, String.Format(FilesystemClientResources.FilesystemClient_operation_create_new_component, componentName), 12);

            try
            {
                monitor.Worked(1);

                var client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                                          new SubProgressMonitor(monitor, 2));

                ParmsPutWorkspace parms = new ParmsPutWorkspace();

                ParmsWorkspace parmsWorkspace = new ParmsWorkspace();
                parms.workspace = parmsWorkspace;
                parmsWorkspace.workspaceItemId = workspace.ItemId;
                parmsWorkspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;

                var configChanges = new ParmsConfigurationChanges();
                parms.configurationChanges = configChanges;

                ParmsComponentChange parmsComponentChange = new ParmsComponentChange();
                configChanges.components = new ParmsComponentChange[] { parmsComponentChange };

                // No componentItemId or seed is set, only the name. The result is found by reading
                // ComponentsCreated from the response.
                parmsComponentChange.cmd = ADD_COMPONENT;
                parmsComponentChange.name = componentName;

                PutWorkspaceResultDTO ret = client.postPutWorkspace(
                    parms,
                    new SubProgressMonitor(monitor, 6));
                ComponentDTO[] cdtos = ret.ComponentsCreated;
                if (componentScope != null
                    && cdtos != null && cdtos.Length > 0)
                {
                    // The 2 units are split across the created components. For example, with two
                    // components created, each access call gets one of the two ticks of
                    // changeMonitor.
                    var changeMonitor = new SubProgressMonitor(monitor, 2);
                    changeMonitor.BeginWork(FilesystemClientResources.FilesystemClient_operation_change_component_access, cdtos.Length);
                    foreach (ComponentDTO cdto in cdtos)
                    {
                        // Each access change is its own request made after the put has already
                        // added the component. If one of these calls throws, the component stays
                        // in the workspace and the method exits without returning the list.
                        ChangeComponentAccess(repository, cdto.ItemId, componentScope.Visibility, componentScope.ProjectAreaIdForVisibility, new SubProgressMonitor(changeMonitor, 1));
                    }
                }

                if (cdtos != null && cdtos.Length > 0)
                {
                    // Only the first created component is exposed. If the server reported more
                    // than one, the rest reach the caller only through the returned list.
                    componentCreated = cdtos[0];
                }

                WorkspaceDetailsDTO workspaceDTO = ret.Workspace;
                if (workspaceDTO != null)
                {
                    WorkspaceComponentDTO[] componentDTOs = workspaceDTO.Components;
                    if (componentDTOs != null
                        && componentDTOs.Length != 0)
                    {
                        // The list comes from the workspace state in the put response, so it
                        // reflects every component of the workspace after the add.
                        return CreateComponentWorkingCopyList(repository, workspace, componentDTOs);
                    }
                }

                // Missing workspace details or an empty component list give an empty list, never
                // null.
                return new List<ComponentWorkingCopy>();
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Converts component DTOs into working copies, keeping their order. Entries without a
        /// baseline are logged at Warning and dropped, so three DTOs with one null baseline give
        /// two working copies. The array must not be null, because foreach throws on a null array.
        /// Owner and ReadScope are dereferenced for every entry that has a baseline.
        /// </summary>
        public List<ComponentWorkingCopy> CreateComponentWorkingCopyList(
            ITeamRepository repository,
            Workspace workspace,
            WorkspaceComponentDTO[] components)
        {
            List<ComponentWorkingCopy> list = new List<ComponentWorkingCopy>();
            foreach (WorkspaceComponentDTO wscDTO in components)
            {
                var baselineDTO = wscDTO.Baseline;
                if (baselineDTO != null)
                {
                    var wsc = new ComponentWorkingCopy(
                        wscDTO.ItemId,
                        wscDTO.Name,
                        workspace,
                        repository,
                        wscDTO.Owner.ItemId,
                        baselineDTO.Id,
                        baselineDTO.Name,
                        new SourceArtifactVisibility(wscDTO.ReadScope.ReadScope,
                                                     wscDTO.ReadScope.DefersTo == null ? null : wscDTO.ReadScope.DefersTo.ItemId));
                    list.Add(wsc);
                }
                else
                {
                    // Skipped entries are only traced; callers get no signal that the list is
                    // shorter than the input.
                    RTCTrace.Msg(TraceLevel.Warning, "Null baseline info for component " + wscDTO.Name);
                }
            }

            return list;
        }

        /// <summary>
        /// Removes one component by item id with a single REMOVE_COMPONENT change. It returns
        /// working copies of the components still in the workspace according to the put response,
        /// or an empty list.
        /// </summary>
        public List<ComponentWorkingCopy> DeleteComponentFromWorkspace(
            ITeamRepository repository,
            Workspace workspace,
            string componentId,
            IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_delete_component, 5);
            try
            {
                monitor.Worked(1);

                var client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                                          new SubProgressMonitor(monitor, 2));

                PutWorkspaceResultDTO ret = null;
                var parms = new ParmsPutWorkspace();

                var parmsWorkspace = new ParmsWorkspace();
                parms.workspace = parmsWorkspace;
                parmsWorkspace.workspaceItemId = workspace.ItemId;
                parmsWorkspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;

                var configChanges = new ParmsConfigurationChanges();
                parms.configurationChanges = configChanges;
                // The array is sized for exactly one change and filled once the change object is
                // built.
                configChanges.components = new ParmsComponentChange[1];

                var parmsComponentChange = new ParmsComponentChange();
                parmsComponentChange.cmd = REMOVE_COMPONENT;
                parmsComponentChange.componentItemId = componentId;
                configChanges.components[0] = parmsComponentChange;

                // ret is read without a null check.
                ret = client.postPutWorkspace(parms, new SubProgressMonitor(monitor, 6));

                WorkspaceDetailsDTO workspaceDTO = ret.Workspace;
                if (workspaceDTO != null)
                {
                    WorkspaceComponentDTO[] componentDTOs = workspaceDTO.Components;
                    if (componentDTOs != null
                        && componentDTOs.Length != 0)
                    {
                        return CreateComponentWorkingCopyList(repository, workspace, componentDTOs);
                    }
                }

                return new List<ComponentWorkingCopy>();
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Saves an edited workspace or stream. A null workspaceId means the item is first created
        /// with CreateWorkspaceDetails and its new id is used for the rest. Component renames and
        /// owner changes are sent right away as their own calls. Property edits, component adds,
        /// replaces and removals, and flow target edits are then gathered into one
        /// ParmsPutWorkspace and sent together. existingComponents decides whether a seeded
        /// component is added or replaced. The method returns the workspace details from the put
        /// response, or null if the response is null.
        /// </summary>
        public WorkspaceDetailsDTO SaveChangesToWorkspace(
            ITeamRepository repository,
            string workspaceId,
            String newName,
            String newDescription,
            Boolean isStream,
            Object newOwner,
            String newVisibility,
            String newProjectAreaVisibility,
            List<ComponentWorkingCopy> existingComponents,
            ComponentEditChanges componentEditChanges,
            List<FlowTargetWorkingCopy> existingFlowTargets,
            FlowTargetEditChanges flowTargetChanges,
            IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(
                monitor,
                String.Format(FilesystemClientResources.FilesystemClient_operation_saving_changes, newName),
                100);

            try
            {
                monitor.Worked(10);

                var client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                                          new SubProgressMonitor(monitor, 10));

                // A missing id is the only signal for creation. isStream is passed through, so the
                // same path creates workspaces as well as streams.
                Boolean createNewStream = false;
                if (workspaceId == null)
                {
                    createNewStream = true;
                }


                PutWorkspaceResultDTO ret = null;

                // we need to pass newOwner as the id
                // we also need to pass the newOwnerItemType which will be one of these three
                // flatten these two things into variables

                String newOwnerItemId = null;
                String newOwnerItemType = null;
                // A project area gives its DTO item id with PROJECT_AREA, and a team area gives
                // its ItemId with TEAM_AREA. A contributor gives only its ItemId and leaves the
                // type null. Any other object type, or a null owner, leaves both null, so no owner
                // change is sent.
                if (newOwner != null)
                {
                    // Pass the workspace owner type to the create/update API:

                    if (newOwner is ProjectAreaWorkingCopy)
                    {
                        newOwnerItemId = (newOwner as ProjectAreaWorkingCopy).DTO.ItemId;
                        newOwnerItemType = PROJECT_AREA;
                    }
                    else if (newOwner is TeamAreaWorkingCopy)
                    {
                        newOwnerItemId = (newOwner as TeamAreaWorkingCopy).ItemId;
                        newOwnerItemType = TEAM_AREA;
                    }
                    else if (newOwner is ContributorWorkingCopy)
                    {
                        newOwnerItemId = (newOwner as ContributorWorkingCopy).ItemId;
                    }
                }

                if (createNewStream)
                {
                    // Name, description, owner and visibility go into creation here. That is why
                    // the property block below is used only for existing items and the put
                    // afterwards does not repeat them.
                    var tempDTO = CreateWorkspaceDetails(
                        repository,
                        newName,
                        newDescription,
                        isStream,
                        newOwnerItemId,
                        newOwnerItemType,
                        newVisibility,
                        null,
                        false,
                        new List<string>(),
                        new SubProgressMonitor(monitor, 20));

                    // From here on the put targets the newly created item.
                    workspaceId = tempDTO.ItemId;
                }

                var parmsPut = new ParmsPutWorkspace();

                var parmsWorkspace = new ParmsWorkspace();
                parmsPut.workspace = parmsWorkspace;
                parmsWorkspace.workspaceItemId = workspaceId;
                parmsWorkspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                // For an existing item, an empty name leaves the name unchanged.
                if (!createNewStream)
                {
                    if (!String.IsNullOrEmpty(newName))
                    {
                        parmsPut.name = newName;
                    }
                    if (!String.IsNullOrEmpty(newDescription))
                    {
                        parmsPut.description = newDescription;
                    }
                    else
                    {
                        // An empty or null description is sent as a single space rather than left
                        // out, so saving with no description always overwrites the stored one with
                        // a blank.
                        parmsPut.description = " ";
                    }
                    if (newOwnerItemId != null)
                    {
                        parmsPut.newOwnerItemId = newOwnerItemId;
                    }
                    if (newOwnerItemType != null)
                    {
                        parmsPut.newOwnerItemType = newOwnerItemType;
                    }

                    // A read scope object is always attached for existing items. Its scope and
                    // defer_to are filled only when the matching argument is non-empty.
                    parmsPut.readScope = new ParmsReadScope();
                    if (!String.IsNullOrEmpty(newVisibility))
                    {
                        parmsPut.readScope.scope = newVisibility;
                    }
                    if (!String.IsNullOrEmpty(newProjectAreaVisibility))
                    {
                        parmsPut.readScope.defer_to = newProjectAreaVisibility;
                    }
                }

                // Component edits are processed only when the change set flags that changes are
                // present. Each list inside is checked for null on its own.
                if (componentEditChanges != null
                    && componentEditChanges.ComponentChangesPresent)
                {
                    if (componentEditChanges.RenamedComponents != null
                        && componentEditChanges.RenamedComponents.Count > 0)
                    {
                        // Renames run first, one RenameComponent call each, before the put is
                        // sent. The 20 units are split evenly, one tick per renamed component.
                        var monitorRename = new SubProgressMonitor(monitor, 20);
                        monitorRename.BeginWork(FilesystemClientResources.FilesystemClient_operation_rename_component, componentEditChanges.RenamedComponents.Count);
                        foreach (ComponentWorkingCopy wsc in componentEditChanges.RenamedComponents)
                        {
                            RenameComponent(repository, wsc.ItemId, wsc.Name, new SubProgressMonitor(monitorRename, 1));
                        }
                    }

                    // configurationChanges is attached whenever component changes are flagged. Its
                    // components array may end up empty if no adds, replaces or removals were
                    // collected.
                    var configChanges = new ParmsConfigurationChanges();
                    parmsPut.configurationChanges = configChanges;

                    List<ParmsComponentChange> listParmsComponentChange = new List<ParmsComponentChange>();
                    if (componentEditChanges != null)
                    {
                        if (componentEditChanges.NewComponents != null)
                        {
                            // Each new name becomes a name-only ADD_COMPONENT, just as in
                            // CreateNewComponentForWorkspace.
                            foreach (string name in componentEditChanges.NewComponents)
                            {
                                ParmsComponentChange parmsComponentChange = new ParmsComponentChange();
                                listParmsComponentChange.Add(parmsComponentChange);

                                parmsComponentChange.cmd = ADD_COMPONENT;
                                parmsComponentChange.name = name;
                            }
                        }
                        if (componentEditChanges.BaselinedComponentsToBeAdded != null
                            && componentEditChanges.BaselinedComponentsToBeAdded.Count > 0)
                        {
                            // A component seeded from a baseline is replaced if its id is already
                            // in existingComponents, and added otherwise. For example, with
                            // existing components A and B, a baseline for B gives
                            // REPLACE_COMPONENT and a baseline for C gives ADD_COMPONENT. The
                            // check is a linear scan for each baseline.
                            foreach (BaselinedComponent comp in componentEditChanges.BaselinedComponentsToBeAdded)
                            {
                                String baselineItemId = comp.Baseline.ItemId;
                                String sCmd = ADD_COMPONENT;
                                // check if it is a new component or change to an existing component?
                                if (existingComponents != null)
                                {
                                    foreach (ComponentWorkingCopy wsc in existingComponents)
                                    {
                                        if (wsc.ItemId.Equals(comp.ComponentId))
                                        {
                                            sCmd = REPLACE_COMPONENT;
                                            break;
                                        }
                                    }
                                }
                                ParmsComponentChange parmsComponentChange = new ParmsComponentChange();
                                listParmsComponentChange.Add(parmsComponentChange);

                                parmsComponentChange.cmd = sCmd;
                                parmsComponentChange.componentItemId = comp.ComponentId;
                                ParmsComponentSeed parmsComponentSeed =
                                    new ParmsComponentSeed();
                                parmsComponentSeed.repositoryUrl = comp.Baseline.RepositoryURL;
                                parmsComponentSeed.itemId = baselineItemId;
                                parmsComponentSeed.itemTypeId = BASELINE;
                                parmsComponentChange.seed = parmsComponentSeed;
                            }
                        }
                        if (componentEditChanges.ComponentsToBeAddedFromAnotherWorkspace != null
                            && componentEditChanges.ComponentsToBeAddedFromAnotherWorkspace.Count > 0)
                        {
                            // Same add-or-replace choice, but the seed is the source workspace:
                            // comp.Parent with the WORKSPACE type and the URI of comp's own
                            // repository.
                            foreach (ComponentWorkingCopy comp in componentEditChanges.ComponentsToBeAddedFromAnotherWorkspace)
                            {
                                String sCmd = ADD_COMPONENT;

                                // check if it is a new component or change to an existing component?
                                if (existingComponents != null)
                                {
                                    foreach (ComponentWorkingCopy wsc in existingComponents)
                                    {
                                        if (wsc.ItemId.Equals(comp.ItemId))
                                        {
                                            sCmd = REPLACE_COMPONENT;
                                            break;
                                        }
                                    }
                                }
                                ParmsComponentChange parmsComponentChange = new ParmsComponentChange();
                                listParmsComponentChange.Add(parmsComponentChange);

                                parmsComponentChange.cmd = sCmd;
                                parmsComponentChange.componentItemId = comp.ItemId;
                                ParmsComponentSeed parmsComponentSeed =
                                    new ParmsComponentSeed();
                                parmsComponentSeed.repositoryUrl = comp.Repository.ConnectionInfo.RepositoryURI;
                                parmsComponentSeed.itemId = comp.Parent.ItemId;
                                parmsComponentSeed.itemTypeId = WORKSPACE;
                                parmsComponentChange.seed = parmsComponentSeed;
                            }
                        }

                        if (componentEditChanges.ComponentsThatChangedOwner != null
                            && componentEditChanges.ComponentsThatChangedOwner.Count > 0)
                        {
                            var changeMonitor = new SubProgressMonitor(monitor, 20);
                            changeMonitor.BeginWork(FilesystemClientResources.FilesystemClient_operation_change_component_owner, componentEditChanges.ComponentsThatChangedOwner.Count);
                            // Owner changes are sent immediately, one call each, before the put. A
                            // set contributor wins over a team area, and when neither is set the
                            // type is PROJECT_AREA. The id passed is the one held in the
                            // component's Owner.
                            foreach (ComponentOwnerChange owner in componentEditChanges.ComponentsThatChangedOwner)
                            {
                                String ownerType = null;
                                if (owner.OwningContributor != null)
                                {
                                    ownerType = CONTRIBUTOR;
                                }
                                else if (owner.OwningTeamArea != null)
                                {
                                    ownerType = TEAM_AREA;
                                }
                                else
                                {
                                    ownerType = PROJECT_AREA;
                                }
                                ChangeComponentOwner(repository, owner.Component.ItemId, owner.Component.Name, owner.Component.Owner.OwnerId, ownerType, owner.Component.Visibility, new SubProgressMonitor(changeMonitor, 1));
                            }
                        }

                        if (componentEditChanges.ComponentsToBeDeleted != null
                            && componentEditChanges.ComponentsToBeDeleted.Count > 0)
                        {
                            // Removals are appended after all adds and replaces, in the order of
                            // the deletion list.
                            foreach (ComponentWorkingCopy wsc in componentEditChanges.ComponentsToBeDeleted)
                            {
                                ParmsComponentChange parmsComponentChange = new ParmsComponentChange();
                                parmsComponentChange.cmd = REMOVE_COMPONENT;
                                parmsComponentChange.componentItemId = wsc.ItemId;
                                listParmsComponentChange.Add(parmsComponentChange);
                            }
                        }

                        // The collected changes are sent in this order: new names, baseline seeds,
                        // workspace seeds, then removals.
                        configChanges.components = listParmsComponentChange.ToArray();
                    }
                }

                // Flow target edits are attached only when the change set flags them.
                if (flowTargetChanges != null
                    && flowTargetChanges.FlowTargetChangesPresent)
                {
                    List<ParmsFlowTargetChange> listParmsFlowTargetChanges = new List<ParmsFlowTargetChange>();
                    if (flowTargetChanges.FlowTargetScopeChanges != null
                        && flowTargetChanges.FlowTargetScopeChanges.Count > 0)
                    {
                        foreach (FlowTargetWorkingCopy scope in flowTargetChanges.FlowTargetScopeChanges)
                        {
                            ParmsFlowTargetChange parmsFlowTargetChange = new ParmsFlowTargetChange();
                            ParmsWorkspace parmsFlowTargetChangeWorkspace = new ParmsWorkspace();

                            parmsFlowTargetChangeWorkspace.workspaceItemId = scope.ItemId;
                            parmsFlowTargetChangeWorkspace.repositoryUrl = scope.RepositoryUri;
                            parmsFlowTargetChange.workspace = parmsFlowTargetChangeWorkspace;

                            // ScopedComponentItemIds is assumed non-null. A target with ids c1 and
                            // c2 sends both, while a target with none leaves
                            // scopedComponentItemIds unset in its change.
                            if (scope.ScopedComponentItemIds.Count > 0)
                            {
                                parmsFlowTargetChange.scopedComponentItemIds = scope.ScopedComponentItemIds.ToArray();
                            }

                            listParmsFlowTargetChanges.Add(parmsFlowTargetChange);
                        }

                        // Assigned only when there is at least one scope change, so otherwise
                        // flowTargets stays unset in the request.
                        parmsPut.flowTargets = listParmsFlowTargetChanges.ToArray();
                    }
                    if (flowTargetChanges.FlowTargetsToRemove != null
                        && flowTargetChanges.FlowTargetsToRemove.Count > 0)
                    {
                        List<ParmsWorkspace> listRemoveFlowTarget = new List<ParmsWorkspace>();
                        // Each target to remove is identified only by item id and repository URI.
                        foreach (FlowTargetWorkingCopy flowTarget in flowTargetChanges.FlowTargetsToRemove)
                        {
                            ParmsWorkspace parmsRemoveWorkspace = new ParmsWorkspace();
                            parmsRemoveWorkspace.workspaceItemId = flowTarget.ItemId;
                            parmsRemoveWorkspace.repositoryUrl = flowTarget.RepositoryUri;
                            listRemoveFlowTarget.Add(parmsRemoveWorkspace);
                        }
                        parmsPut.flowTargetsToRemove = listRemoveFlowTarget.ToArray();
                    }
                    // The current and default flow targets are set independently, so either, both
                    // or neither may change in one save.
                    if (flowTargetChanges.NewCurrentFlowTarget != null)
                    {
                        ParmsWorkspace p = new ParmsWorkspace();
                        p.workspaceItemId = flowTargetChanges.NewCurrentFlowTarget.ItemId;
                        p.repositoryUrl = flowTargetChanges.NewCurrentFlowTarget.RepositoryUri;
                        parmsPut.currentFlowTarget = p;
                    }
                    if (flowTargetChanges.NewDefaultFlowTarget != null)
                    {
                        ParmsWorkspace p = new ParmsWorkspace();
                        p.workspaceItemId = flowTargetChanges.NewDefaultFlowTarget.ItemId;
                        p.repositoryUrl = flowTargetChanges.NewDefaultFlowTarget.RepositoryUri;
                        parmsPut.defaultFlowTarget = p;
                    }
                }

                // A single put carries the property, component and flow target changes. When the
                // workspace was just created, the response describes that new item.
                ret = client.postPutWorkspace(parmsPut, new SubProgressMonitor(monitor, 20));
                if (ret != null)
                {
                    return ret.Workspace;
                }

                return null;
            }
            finally
            {
                monitor.Worked(10);
                monitor.Done();
            }
        }

        /// <summary>
        /// Passes the caller's ParmsWorkspace straight to getBaselineSets and returns the raw
        /// result without conversion.
        /// </summary>
        public GetBaselineSetsDTO GetSnapshots(
            ParmsWorkspace parms,
            IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_snapshots, 12);

            try
            {
                monitor.Worked(1);

                var client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                                          new SubProgressMonitor(monitor, 2));

                return client.getBaselineSets(
                    parms,
                    new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Lists the snapshots of a workspace as working copies. Each snapshot carries one
        /// BaselineWorkingCopy per baseline id in its DTO. When the server returns no baseline
        /// sets, the list is empty rather than null.
        /// </summary>
        public List<BaselineSetWorkingCopy> GetSnapshots(
            ITeamRepository repository,
            Workspace workspace,
            IProgressMonitor monitor)
        {
            // Units: 2 for the client and 8 for the call, which matches the total of 10, so
            // finally only calls Done.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_snapshots, 10);

            try
            {
                var client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                                          new SubProgressMonitor(monitor, 2));

                ParmsWorkspace parms = new ParmsWorkspace();
                parms.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                parms.workspaceItemId = workspace.ItemId;

                // The result of getBaselineSets is dereferenced directly, and only its
                // BaselineSets array is used.
                BaselineSetDTO[] dtos =
                    client.getBaselineSets(
                        parms,
                        new SubProgressMonitor(monitor, 8)
                        ).BaselineSets;

                List<BaselineSetWorkingCopy> ret = new List<BaselineSetWorkingCopy>();

                if (dtos != null
                     && dtos.Length != 0)
                {
                    foreach (BaselineSetDTO dto in dtos)
                    {
                        BaselineSetWorkingCopy wc = new BaselineSetWorkingCopy(dto.ItemId, dto.Name, workspace, repository);
                        ret.Add(wc);

                        String[] baselineItemIds = dto.BaselineItemIds;
                        // A snapshot whose baseline id array is null is still listed, but with no
                        // baselines.
                        if (baselineItemIds != null)
                        {
                            foreach (String id in baselineItemIds)
                            {
                                // These baselines carry only an id, the repository and the owning
                                // workspace. Names and other details are not fetched here.
                                BaselineWorkingCopy bwc = new BaselineWorkingCopy();

                                bwc.ItemId = id;
                                bwc.Repository = repository;
                                bwc.Owner = workspace;

                                wc.Baselines.Add(bwc);
                            }
                        }
                    }
                }

                return ret;
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
