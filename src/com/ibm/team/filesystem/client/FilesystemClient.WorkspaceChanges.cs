/*
 * Drives workspace, stream, component and sandbox administration by building request parameter
 * objects and posting them through the filesystem REST client from
 * FSServiceInterfaceManager.DefaultInstance. Most public methods follow one pattern: open a
 * progress monitor with BeginWork and a fixed budget, fetch a client (for a given sandbox or the
 * default one), fill Parms objects with the repository URI and item ids, post them, and call Done
 * in a finally block. Methods that take a sandbox path go through the client for that copy file
 * area, while repository-level edits use the default client. A few methods chain together: the
 * bulk checkin policy and thread setters loop over every local file area and call the
 * single-sandbox setter, and GetFlowTargetInfo combines a local sandbox lookup, resource
 * properties and the join sync view to find a component's flow target.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.io;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.ui.util;
using com.ibm.team.repository.common;
using com.ibm.team.scm;
using com.ibm.team.scm.client;
using com.ibm.team.scm.common;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.client
{

    public partial class FilesystemClient
    {

        public void DeleteWorkspace(ITeamRepository repository, string workspaceId, string workspaceName, bool isStream, IProgressMonitor monitor)
        {
            // The label defaults to the workspace wording and is replaced with the stream wording
            // when isStream is set, so both branches get the name formatted in.
            String operation = String.Format(FilesystemClientResources.FilesystemClient_operation_delete_workspace, workspaceName);
            if (isStream)
            {
                operation = String.Format(FilesystemClientResources.FilesystemClient_operation_delete_stream, workspaceName);
            }
            // The budget of 10 is spent as 1 before the call, 8 inside the overload, and 1 in the
            // finally block, so the bar ends full even if the delete throws.
            monitor = ProgressMonitorUtil.BeginWork(monitor, operation, 10);
            try
            {
                monitor.Worked(1);
                // String.Empty is passed as the peer id, which the overload treats as no peer
                // workspace.
                DeleteWorkspace(repository, workspaceId, workspaceName, String.Empty, isStream, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        public void DeleteWorkspace(ITeamRepository repository, string workspaceId, string workspaceName, string peerWorkspaceId, bool isStream, IProgressMonitor monitor)
        {
            String operation = String.Format(FilesystemClientResources.FilesystemClient_operation_delete_workspace, workspaceName);
            if (isStream)
            {
                operation = String.Format(FilesystemClientResources.FilesystemClient_operation_delete_stream, workspaceName);
            }
            // The budget of 7 is 1 up front, 1 for getting the client, 4 for the delete post and 1
            // in the finally block.
            monitor = ProgressMonitorUtil.BeginWork(monitor, operation, 7);
            try
            {
                monitor.Worked(1);
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient( new SubProgressMonitor(monitor, 1));
                ParmsWorkspace parmsWorkspace = new ParmsWorkspace();
                parmsWorkspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                parmsWorkspace.workspaceItemId = workspaceId;
                ParmsDeleteWorkspace parmsDelete = new ParmsDeleteWorkspace();
                parmsDelete.workspace = parmsWorkspace;

                // The peer parameter object is always built but only attached to the request when
                // a peer id is given; otherwise peerWorkspace stays unset.
                ParmsWorkspace parmsWorkspacePeer = new ParmsWorkspace();
                // Both null and empty peer ids are skipped, which is how the first overload asks
                // for a delete without a peer.
                if ((null != peerWorkspaceId) && (peerWorkspaceId != String.Empty))
                {
                    parmsWorkspacePeer.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                    parmsWorkspacePeer.workspaceItemId = peerWorkspaceId;
                    parmsDelete.peerWorkspace = parmsWorkspacePeer;
                }

                client.postDeleteWorkspace(parmsDelete, new SubProgressMonitor(monitor, 4));
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        public void RenameWorkspace(ITeamRepository repository, Workspace workspace, String newName, IProgressMonitor monitor)
        {
            // The label picks stream or workspace wording from workspace.Stream and, unlike the
            // delete label, does not include the name.
            String operation = String.Empty;

            if (workspace.Stream)
            {
                operation = FilesystemClientResources.FilesystemClient_operation_rename_stream;
            }
            else
            {
                operation = FilesystemClientResources.FilesystemClient_operation_rename_workspace;
            }

            monitor = ProgressMonitorUtil.BeginWork(monitor, operation, 7);
            try
            {
                monitor.Worked(1);
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 1));
                // A put request with only workspace and name set asks the server to rename; the
                // same ParmsPutWorkspace type is reused later to change flow targets.
                ParmsPutWorkspace parms = new ParmsPutWorkspace();
                ParmsWorkspace parmsWorkspace = new ParmsWorkspace();
                parmsWorkspace.workspaceItemId = workspace.ItemId;
                parmsWorkspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                parms.workspace = parmsWorkspace;
                parms.name = newName;
                client.postPutWorkspace(parms, new SubProgressMonitor(monitor, 4));
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        public void RenameComponent(ITeamRepository repository, String componentId, String newName, IProgressMonitor monitor)
        {
            // The format call has no arguments, so the resource string is used as it stands.
            monitor = ProgressMonitorUtil.BeginWork(monitor, String.Format(FilesystemClientResources.FilesystemClient_operation_rename_component), 7);
            try
            {
                monitor.Worked(1);
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 1));
                ParmsPutComponent parms = new ParmsPutComponent();
                parms.componentItemId = componentId;
                parms.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                parms.name = newName;
                client.postPutComponent(parms, new SubProgressMonitor(monitor, 4));
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        public void ChangeComponentOwner(ITeamRepository repository, String componentId, String componentName, String newOwnerId, String newOwnerType, String visibility, IProgressMonitor monitor)
        {
            // The 7-unit budget is split as 1 before, 1 for the client, 4 for the post and 1 in
            // the finally block, the same as the rename methods.
            monitor = ProgressMonitorUtil.BeginWork(monitor, String.Format(FilesystemClientResources.FilesystemClient_operation_change_component_owners, componentName), 7);
            try
            {
                monitor.Worked(1);
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 1));
                ParmsPutComponent parms = new ParmsPutComponent();
                parms.componentItemId = componentId;
                parms.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                parms.newOwnerItemId = newOwnerId;
                parms.newOwnerItemType = newOwnerType;
                // Read scope is only sent when a visibility is given; a null or empty visibility
                // leaves readScope unset, so only the owner fields go in the request.
                if (!String.IsNullOrEmpty(visibility))
                {
                    parms.readScope = new ParmsReadScope();
                    parms.readScope.scope = visibility;
                }

                client.postPutComponent(parms, new SubProgressMonitor(monitor, 4));
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        public void ChangeComponentAccess(ITeamRepository repository, String componentId, String newVisibility, String newProjectAreaVisibility, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, String.Format(FilesystemClientResources.FilesystemClient_operation_change_component_access), 7);
            try
            {
                monitor.Worked(1);
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 1));
                ParmsPutComponent parms = new ParmsPutComponent();
                parms.componentItemId = componentId;
                parms.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                // Unlike ChangeComponentOwner, the read scope is always sent here, even when
                // newVisibility is null.
                parms.readScope = new ParmsReadScope();
                parms.readScope.scope = newVisibility;
                // Only a null project area visibility is skipped; an empty string is still sent as
                // defer_to.
                if (newProjectAreaVisibility != null)
                {
                    parms.readScope.defer_to = newProjectAreaVisibility;
                }
                client.postPutComponent(parms, new SubProgressMonitor(monitor, 4));
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        public void UnloadComponents(String copyFileArea, ITeamRepository repository, String workspaceItemId, String[] componentItemIds, bool deleteContent, IProgressMonitor monitor)
        {
            // The budget of 10 is 1 up front, 1 for the client, 2 for finding components, 4 for
            // the unload, 1 for deactivation and 1 in the finally block.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_unloading_components, 10);
            try
            {
                monitor.Worked(1);
                // The client is bound to the given copy file area, so the unload applies to that
                // sandbox.
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));

                List<ParmsWorkspaceComponent> unloadRequests = new List<ParmsWorkspaceComponent>();

                // One ParmsWorkspace instance is shared by every unload request and by the later
                // deactivate request.
                ParmsWorkspace workspace = new ParmsWorkspace();
                workspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                workspace.workspaceItemId = workspaceItemId;

                // A null id array means unload every component of the workspace, so the list is
                // fetched from the SCM client.
                if (componentItemIds == null)
                {
                    Component[] components = ScmClient.DefaultInstance.GetComponentsByWorkspace(repository, workspaceItemId, new SubProgressMonitor(monitor, 2));
                    foreach (Component component in components)
                    {
                        ParmsWorkspaceComponent request = new ParmsWorkspaceComponent();
                        request.workspace = workspace;
                        request.componentItemId = component.ItemId;
                        unloadRequests.Add(request);
                    }
                }
                else
                {
                    // Here the caller's ids are used as given, and the 2 units the lookup would
                    // have used are reported directly so the total still adds up.
                    foreach (String componentItemId in componentItemIds)
                    {
                        ParmsWorkspaceComponent request = new ParmsWorkspaceComponent();
                        request.workspace = workspace;
                        request.componentItemId = componentItemId;
                        unloadRequests.Add(request);
                    }
                    monitor.Worked(2);
                }

                // An empty array, or a workspace with no components, sends no unload post at all.
                if (unloadRequests.Count > 0)
                {
                    ParmsUnload parms = new ParmsUnload();
                    parms.deleteContent = deleteContent;
                    parms.unloadRequests = unloadRequests.ToArray();
                    client.postUnloadCFA(parms, new SubProgressMonitor(monitor, 4));
                }
                // Only the whole-workspace case also deactivates the workspace in the sandbox; a
                // partial unload leaves it active and just reports the matching 1 unit.
                if (componentItemIds == null)
                {
                    ParmsDeactivate parms = new ParmsDeactivate();
                    parms.workspaces = new ParmsWorkspace[] { workspace };
                    client.postDeactivate(parms, new SubProgressMonitor(monitor, 1));
                }
                else
                {
                    monitor.Worked(1);
                }
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }

        }

        public UnLoadResultDTO DisconnectProject(String copyFileArea, String projectName, IProgressMonitor monitor)
        {
            // A single project is wrapped in a one-element array so both entry points share the
            // same request path.
            return DisconnectProjects(copyFileArea, new String[] { projectName }, monitor);
        }

        public UnLoadResultDTO DisconnectProjects(String copyFileArea, String[] projectNames, IProgressMonitor monitor)
        {
            // For one project, as from DisconnectProject, the 10 units go 1 up front, 1 for the
            // client, 2 for the path lookup, 5 for the unload and 1 in the finally block.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_unloading_projects, 10);
            try
            {
                monitor.Worked(1);
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));

                ParmsUnload unloadRequest = new ParmsUnload();
                // deleteContent is fixed to false here, unlike UnloadComponents, which passes the
                // caller's flag.
                unloadRequest.deleteContent = false;

                // Projects are named by path rather than by workspace and component ids: each
                // entry pairs the sandbox root with the project's path from GetSandboxPath, and
                // the array is sent as fullSharePaths.
                ParmsPath[] projects = new ParmsPath[projectNames.Length];
                for (int i = 0; i < projectNames.Length; i++)
                {
                    projects[i] = new ParmsPath();
                    projects[i].sandboxPath = copyFileArea;
                    projects[i].relativePath = GetSandboxPath(copyFileArea, projectNames[i], new SubProgressMonitor(monitor, 2));
                }
                unloadRequest.fullSharePaths = projects;
                // The server's unload result is returned to the caller; the finally block still
                // runs after the return value is computed.
                return client.postUnloadCFA(unloadRequest, new SubProgressMonitor(monitor, 5));
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        public bool GetFlowTargetInfo(ITeamRepository repository, String resourcePath, String sandboxPath, String workspaceItemId, String componentItemId,
                                                    out String targetRepositoryURI, out Boolean isTargetRepositoryLoggedIn,
                                                    out String targetWorkspaceItemId, out String targetWorkspaceName, IProgressMonitor monitor)
        {
            // All out values are cleared first, so every false return leaves null ids and a
            // logged-out flag.
            targetRepositoryURI = targetWorkspaceItemId = targetWorkspaceName = null;
            isTargetRepositoryLoggedIn = false;
            
            // Without a resource path or a repository URI there is nothing to look up, so the
            // method returns before any progress is started.
            if (String.IsNullOrEmpty(resourcePath) || repository == null || String.IsNullOrEmpty(repository.ConnectionInfo.RepositoryURI))
            {
                return false;
            }

            if (String.IsNullOrEmpty(sandboxPath))  // Try local implementation to get sandboxPath
            {
                sandboxPath = GetCopyFileAreaLocally(resourcePath);
            }
            // The 60-unit budget is opened only after the early checks, so the returns above never
            // touch the monitor.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.GET_LATEST_STATUS, 60);
            // Workspace and component ids may still be missing, so look them up from the resource properties
            if (String.IsNullOrEmpty(workspaceItemId) || String.IsNullOrEmpty(componentItemId))
            {
                // The share in the resource properties supplies the workspace id as ContextItemId
                // and the component id; when the DTO or its share is null, both ids keep whatever
                // the caller passed.
                ResourcePropertiesDTO resourceDto = GetResourceProperties(sandboxPath, resourcePath, new SubProgressMonitor(monitor, 20));
                if (resourceDto != null && resourceDto.Share != null)
                {
                    workspaceItemId = resourceDto.Share.ContextItemId;
                    componentItemId = resourceDto.Share.ComponentItemId;
                }
            }
            // If any of the three values is still missing, the monitor is closed here because this
            // return happens outside the try block that would otherwise call Done.
            if (String.IsNullOrEmpty(sandboxPath) || String.IsNullOrEmpty(workspaceItemId) || String.IsNullOrEmpty(componentItemId))
            {
                monitor.Done();
                return false;
            }
            
            try
            {
                try
                {
                    // For an absolute resource path, resolving it against the sandbox acts as a
                    // check: if the path is not under the sandbox the call throws, the catch logs
                    // it and the method returns false.
                    if (ResilientPath.IsPathRooted(resourcePath) == true)
                    {
                        string root = GetRelativePath(resourcePath, sandboxPath); //Not used. If it throws, return false.
                    }
                    // Get status of joined workspaces
                    SyncViewDTO syncView = GetJoinSyncView(sandboxPath, new SubProgressMonitor(monitor, 5));
                    // A null view or workspace list means no joined workspaces to search, so the
                    // result is false; the finally block still closes the monitor.
                    if (syncView == null || syncView.Workspaces == null)
                    {
                        return false;
                    }
                    // The search is a linear scan: first the workspace whose id matches exactly,
                    // then the component within it, and the first match fills all four outputs and
                    // returns true.
                    foreach (WorkspaceSyncDTO workspaceSync in syncView.Workspaces)
                    {
                        if (workspaceSync.WorkspaceItemId == workspaceItemId)
                        {
                            // A matching workspace without components ends the search at once
                            // rather than going on to later entries.
                            if (workspaceSync.Components == null)
                            {
                                return false;
                            }
                            foreach (ComponentSyncDTO componentSync in workspaceSync.Components)
                            {
                                if (componentSync.ComponentItemId == componentItemId)
                                {
                                    targetRepositoryURI = componentSync.TargetRepositoryUrl;
                                    targetWorkspaceItemId = componentSync.TargetWorkspaceItemId;
                                    targetWorkspaceName = componentSync.TargetWorkspaceName;
                                    isTargetRepositoryLoggedIn = componentSync.TargetRepositoryLoggedIn;
                                    return true;
                                }
                            }
                        }                        
                    }
                }
                catch(Exception ex)
                {                    
                    // Any failure in the lookup is traced and swallowed, so callers only see false
                    // and the cleared outputs.
                    RTCTrace.Exception(ex);
                }
            }
            finally
            {
                monitor.Done();
            }
            // Reached when no workspace or component matched, or after an exception was caught.
            return false;
        }

        public void ChangeComponentFlowTarget(ITeamRepository sourceRepository, String activeWorkspaceId,
                                        ITeamRepository targetRepository, String targetWorkspaceId, String[] componentId, IProgressMonitor monitor)
        {
            // No BeginWork call is made here; the incoming monitor is split straight into one unit
            // for the client and one for the post.
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 1));
                ParmsComponentTarget parms = new ParmsComponentTarget();

                parms.activeWorkspace = new ParmsWorkspace();
                parms.activeWorkspace.repositoryUrl = sourceRepository.ConnectionInfo.RepositoryURI;
                parms.activeWorkspace.workspaceItemId = activeWorkspaceId;

                parms.targetWorkspace = new ParmsWorkspace();
                parms.targetWorkspace.repositoryUrl = targetRepository.ConnectionInfo.RepositoryURI;
                parms.targetWorkspace.workspaceItemId = targetWorkspaceId;

                // All given component ids are moved to the target in one request; the target
                // workspace can be in a different repository from the active one.
                parms.activeComponentItemIds = componentId;
                client.postSetComponentTarget(parms, new SubProgressMonitor(monitor, 1));
            }
            finally
            {
                monitor.Done();
            }
        }

        public void AddOrChangeWorkspaceFlowTarget(ITeamRepository sourceRepository, String activeWorkspaceId,
                                        ITeamRepository targetRepository, String targetWorkspaceId, bool isSetAsDefault, bool isCachedWorkspace, bool isSetAsCurrent, IProgressMonitor monitor)
        {
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 1));
                // A put request on the active workspace is used to change its flow targets rather
                // than its name.
                ParmsPutWorkspace parms = new ParmsPutWorkspace();

                ParmsWorkspace activeWorkspace = new ParmsWorkspace();
                activeWorkspace.workspaceItemId = activeWorkspaceId;
                activeWorkspace.repositoryUrl = sourceRepository.ConnectionInfo.RepositoryURI;

                ParmsWorkspace targetWorkspace = new ParmsWorkspace();
                targetWorkspace.workspaceItemId = targetWorkspaceId;
                targetWorkspace.repositoryUrl = targetRepository.ConnectionInfo.RepositoryURI;

                ParmsFlowTargetChange parmsTarget = new ParmsFlowTargetChange();
                parmsTarget.workspace = targetWorkspace;
                // The target is first added as a flow target entry; the fields below can mark the
                // same target as current or default.
                parms.flowTargets = new ParmsFlowTargetChange[] { parmsTarget };

                parms.workspace = activeWorkspace;
                // When isSetAsCurrent is false, currentFlowTarget is set to null explicitly, and
                // when true it reuses the same ParmsWorkspace object as the flow target entry.
                parms.currentFlowTarget = isSetAsCurrent ? targetWorkspace : null;
                
                if (isSetAsDefault)
                {
                    // The default target gets its own ParmsWorkspace with the same id and URI
                    // rather than sharing the target object.
                    ParmsWorkspace defaultWorkspace = new ParmsWorkspace();
                    defaultWorkspace.workspaceItemId = targetWorkspaceId;
                    defaultWorkspace.repositoryUrl = targetRepository.ConnectionInfo.RepositoryURI;
                    parms.defaultFlowTarget = defaultWorkspace;
                }

                // For a cached workspace the flow target list is cleared after being built, so the
                // request carries only the current and default settings; this must stay after the
                // assignment above to take effect.
                if (isCachedWorkspace)
                {
                    parms.flowTargets = null;
                }
               
                client.postPutWorkspace(parms, monitor);
            }
            finally
            {
                monitor.Done();
            }
        }


        public void DisposeCFA(String cfa, IProgressMonitor monitor)
        {
            // The budget of 100 is 10 before, 80 for the disconnect itself and 10 in the finally
            // block.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.SyncCache_operation_disconnect_cfa, 100);
            try
            {
                monitor.Worked(10);
                FSServiceInterfaceManager.DefaultInstance.Disconnect(cfa, new SubProgressMonitor(monitor, 80));
            }
            finally
            {
                monitor.Worked(10);
                monitor.Done();
            }
        }

        public CheckinPolicyDTO GetCheckinPolicy(String copyFileArea)
        {
            // Both the client lookup and the policy read are given null monitors, so this call
            // reports no progress.
            IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, null);
            return client.getCheckinPolicy(null);
        }

        public void SetCheckinPolicy(String copyFileArea, bool autoCheckin, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, CommonMessages.OPERATION_PROGRESS_MESSAGE, 10);
            try
            {
                // Of the 10 units, 2 go to getting the sandbox's client and 8 to posting the
                // policy.
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 2));
                ParmsCheckinPolicy parms = new ParmsCheckinPolicy();
                parms.autoCheckin = autoCheckin;
                client.postCheckinPolicy(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        public void SetCheckinPolicyOnAllCfas(bool autoCheckin, IProgressMonitor monitor)
        {
            // The budget is one unit per file area plus 2; with 3 areas that is 5 units: 1 up
            // front, 1 per SetCheckinPolicy call and 1 in the finally block.
            int cfaCount = FSServiceInterfaceManager.DefaultInstance.GetLocalFileAreas().Count;
            monitor = ProgressMonitorUtil.BeginWork(monitor, CommonMessages.OPERATION_PROGRESS_MESSAGE, cfaCount + 2);
            try
            {
                monitor.Worked(1);
                // The list of local file areas is fetched again for the loop, so each area gets
                // its own client and post in turn.
                foreach (String cfa in FSServiceInterfaceManager.DefaultInstance.GetLocalFileAreas())
                {
                    SetCheckinPolicy(cfa, autoCheckin, new SubProgressMonitor(monitor, 1));
                }
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        private ParmsCheckInOptions GetCheckInOptions()
        {
            // Non-atomic commit options come from the SCM client's global checkin settings.
            ICheckinOptions checkinOptions = ScmClient.DefaultInstance.CheckinOptions;
            if (checkinOptions != null)
            {
                ParmsCheckInOptions options = new ParmsCheckInOptions();
                options.allowNonAtomicCommit = checkinOptions.NonAtomicCommit;
                options.numberOfUploads = checkinOptions.NonAtomicCommitThreshold;
                // Options are returned only when non-atomic commit is on and the threshold is
                // positive; for example, enabled with a threshold of 50 gives options with
                // numberOfUploads 50, while enabled with 0, or disabled, gives null.
                if (options.allowNonAtomicCommit == true && (options.numberOfUploads > 0))
                {
                    return options;
                }
            }
            return null;
        }

        public int GetMaximumThreads(IProgressMonitor monitor)
        {
            // The thread count is read from the full content transfer settings, so it costs the
            // same server round trip as GetContentTransfer.
            return GetContentTransfer(monitor).MaxThreads;
        }

        public ContentTransferDTO GetContentTransfer(IProgressMonitor monitor)
        {
            // The budget of 100 is 20 for getting the default client and 80 for the read.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.GET_CONTENT_TRANSFER, 100);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 20));
                return client.getContentTransfer(new SubProgressMonitor(monitor, 80));
            }
            finally
            {
                monitor.Done();
            }
        }

        public void SetMaximumThreads(String sandbox, int maxThreads, IProgressMonitor monitor)
        {
            // Only maxThreads is filled in; the other transfer settings in the new parameter
            // object keep their default values.
            ParmsContentTransfer parms = new ParmsContentTransfer();
            parms.maxThreads = maxThreads;
            SetContentTransfer(sandbox, parms, monitor);
        }

        public void SetContentTransfer(String sandbox, ParmsContentTransfer parmsTransfer, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.SET_CONTENT_TRANSFER, 100);
            try
            {
                // Unlike GetContentTransfer, the write goes through the client for the given
                // sandbox.
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 20));
                client.postContentTransfer(parmsTransfer, new SubProgressMonitor(monitor, 80));
            }
            finally
            {
                monitor.Done();
            }
        }

        public void SetMaximumThreadsOnAllSandboxes(int maxThreads, IProgressMonitor monitor)
        {
            List<String> sandboxes = FSServiceInterfaceManager.DefaultInstance.GetLocalFileAreas();
            // The budget is one unit per sandbox; with no sandboxes the loop does nothing and only
            // Done is reported.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.SET_CONTENT_TRANSFER, sandboxes.Count);
            try
            {
                foreach (String cfa in sandboxes)
                {
                    // Each sandbox gets the same thread limit through its own SetContentTransfer
                    // post, one after another.
                    SetMaximumThreads(cfa, maxThreads, new SubProgressMonitor(monitor, 1));
                }
            }
            finally
            {
                monitor.Done();
            }
        }

    }
}
