using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Diagnostics;

using com.ibm.team.filesystem.service.rest;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;
using com.ibm.team.scm.client;
using com.ibm.team.filesystem.rest.client.share;
using com.ibm.team.scm.common;
using com.ibm.team.repository.common;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.foundation.core.io;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.client.operations;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.process.client;
using com.ibm.team.RTC.NET.diagnostic;

/// <summary>
/// FilesystemClient
/// This is the main client side API for the shares service.  This class presents the API in a way that knows
/// about RepositoryConnection, but then calls down to the next level that only knows about a repositoryURL and
/// not the rest of the connection.  That call form should make it easy to hook this in to a jazz app.
/// </summary>
namespace com.ibm.team.filesystem.client
{
    public partial class FilesystemClient
    {
        #region Share

        private ShareResultDTO Share(string copyFileArea, bool checkInNewShareChildren, ParmsShareRequest[] shareRequests, IProgressMonitor monitor)
        {
            // Five units in all: 1 for getting the client and 4 for the share request.
            monitor = ProgressMonitorUtil.BeginWork(monitor, null, 5);
            try
            {
                IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                        copyFileArea, new SubProgressMonitor(monitor, 1));

                ScmClient scmClient = ScmClient.DefaultInstance;

                ParmsShare parms = new ParmsShare();
                parms.checkInNewShareChildren = checkInNewShareChildren;
                parms.shareRequests = shareRequests;
                // The multiple sandbox instruction is fixed to "continue" for every share. Callers
                // cannot change it through this method.
                parms.multipleSandboxInstruction = "continue";
                // Share always uses the default update and commit dilemma handlers, because this
                // method takes no handlers from the caller.
                parms.sandboxUpdateDilemmaHandler = new UpdateSandboxDilemma().Instruction;
                parms.commitDilemmaHandler = new CommitDilemma().Instruction;

                return ws.postShare(parms, new SubProgressMonitor(monitor, 4));
            }
            finally
            {
                // Done runs in finally, so the monitor is closed even when getting the client or
                // posting throws.
                monitor.Done();
            }
        }

        #endregion

        #region CheckIn

        /// <summary>
        /// Check in a single change by path.
        /// @since 3.0
        /// </summary>
        public CheckInResultDTO CheckInChanges(string copyFileArea, string resourceToCheckIn, IProgressMonitor monitor)
        {
            // Wraps the single path in a new array. The path rewrite in the overload below changes
            // only that array and never the caller's string.
            return CheckInChanges(copyFileArea, new string[] { resourceToCheckIn }, monitor);
        }

        public CheckInResultDTO CheckInChanges(string copyFileArea, string[] resourcesToCheckIn, IProgressMonitor monitor)
        {
            // Ten units: 5 for reading resource properties and 5 for the check-in, or 5 reported
            // directly when the resource is not shared.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_checking_in_resources, 10);
            CheckInResultDTO changeSetResult = null;

            try
            {
                // Only the first path is used to decide whether the whole batch is shared, so
                // every other path is checked in or skipped on that one answer. An empty array
                // throws here. The lookup also runs before the paths below are made relative, so
                // it sees the path exactly as the caller gave it.
                ResourcePropertiesDTO properties = GetResourceProperties(copyFileArea, resourcesToCheckIn[0],
                        new SubProgressMonitor(monitor, 5));
                if (properties.Shared)
                {
                    for (int i = 0; i < resourcesToCheckIn.Length; i++)
                    {
                        // This rewrites the caller's array in place, so after the call the caller
                        // sees relative paths where it passed rooted ones. Paths that are not
                        // rooted are passed on unchanged.
                        resourcesToCheckIn[i] = ResilientPath.IsPathRooted(resourcesToCheckIn[i]) == true ? GetRelativePath(resourcesToCheckIn[i]) : resourcesToCheckIn[i];
                    }

                    // Only the first path is shown as the subtask, even when several are checked
                    // in.
                    monitor.Subtask = string.Format(FilesystemClientResources.FilesystemClient_operation_checking_in_resource,
                            resourcesToCheckIn[0]);

                    // The repository URL comes from the share of the first resource.
                    string repositoryURL = this.GetRepositoryUrl(properties.Share.RepositoryId);
                    // The empty comment is not null, so CheckInShareables still sends it. The null
                    // change set id means no target change set is named, and the null handlers are
                    // replaced by the default dilemma handlers.
                    changeSetResult = CheckInShareables(copyFileArea, repositoryURL, null, string.Empty, resourcesToCheckIn,
                            null, null, null, new SubProgressMonitor(monitor, 5));
                }
                else
                {
                    // When the first resource is not shared, no check-in happens. The 5 units are
                    // still reported so the monitor reaches its total of 10, and the method
                    // returns null.
                    monitor.Worked(5);
                }

                return changeSetResult;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Checkin the specified shareables.  If the specified resource is currently not checked
        /// out or called out to the specified workspace, this call will result in that occuring.
        /// @since 3.0
        /// </summary>
        public CheckInResultDTO CheckInShareables(string copyFileArea, string repositoryURL, string changeSetItemId, string newChangeSetComment,
                string[] resourcesToCheckIn, ParmsCommitDilemmaHandler commitDilemmaHandler,
                ParmsOutOfSyncInstructions outOfSyncDilemmaHandler, ParmsSandboxUpdateDilemmaHandler updateDilemmaHandler, IProgressMonitor monitor)
        {
            ParmsCheckInChanges parms = new ParmsCheckInChanges();
            ParmsCheckInShareablesRequest request = new ParmsCheckInShareablesRequest();
            request.sandboxPath = copyFileArea;
            // A change set is attached only for a non-empty id. repositoryURL is used only inside
            // this block, so it has no effect when no change set id is given.
            if (!string.IsNullOrEmpty(changeSetItemId))
            {
                request.changeSet = new ParmsChangeSet();
                request.changeSet.repositoryUrl = repositoryURL;
                request.changeSet.changeSetItemId = changeSetItemId;
            }
            // Only null leaves the comment unset. An empty string is still sent as the comment.
            if (newChangeSetComment != null)
            {
                request.newChangeSetComment = newChangeSetComment;
            }
            request.resourcesToCheckIn = resourcesToCheckIn;
            
            // Exactly one request is sent, holding all the given paths under one sandbox path.
            parms.paths = new ParmsCheckInShareablesRequest[] { request };
            if (commitDilemmaHandler != null)
            {
                parms.commitDilemmaHandler = commitDilemmaHandler;
            }
            else
            {
                // A null commit handler falls back to the default commit dilemma handler.
                parms.commitDilemmaHandler = new CommitDilemma().Instruction;
            }
            if (outOfSyncDilemmaHandler != null)
            {
                parms.outOfSyncInstructions = outOfSyncDilemmaHandler;
            }
            else
            {
                // A null out-of-sync handler falls back to the default out-of-sync dilemma
                // handler.
                parms.outOfSyncInstructions = new OutOfSyncDilemma().Instruction;
            }

            // Of the check-in builders in this file, only this one sets a sandbox update handler.
            // The others leave that field as ParmsCheckInChanges holds it.
            parms.sandboxUpdateDilemmaHandler = updateDilemmaHandler ?? new UpdateSandboxDilemma().Instruction;
            
            return CheckInChanges(copyFileArea, parms, monitor);
        }
        /// <summary>
        /// Checkin the content of the workspace.  If the specified resources are currently not checked
        /// out or called out to the specified workspace, this call will result in that occuring.
        /// @since 3.0
        /// </summary>
        public CheckInResultDTO CheckInVersionables(string copyFileArea, string repositoryURL, string workspaceItemId, string componentItemId, 
                    string changeSetItemId, string newChangeSetComment,string[] versionablesToCheckIn, 
                    ParmsCommitDilemmaHandler commitDilemmaHandler, ParmsOutOfSyncInstructions outOfSyncDilemmaHandler, IProgressMonitor monitor)
        {
            ParmsCheckInChanges parms = new ParmsCheckInChanges();
            ParmsCheckInVersionablesRequest request = new ParmsCheckInVersionablesRequest();
            request.workspace = new ParmsWorkspace();
            request.workspace.repositoryUrl = repositoryURL;
            request.workspace.workspaceItemId = workspaceItemId;
            request.componentItemId = componentItemId;
            // An empty change set id is treated the same as null and leaves the field unset.
            if (!string.IsNullOrEmpty(changeSetItemId))
            {
                request.changeSetItemId = changeSetItemId;
            }
            if (newChangeSetComment != null)
            {
                request.newChangeSetComment = newChangeSetComment;
            }
            request.versionablesToCheckIn = versionablesToCheckIn;

            // Exactly one versionables request is sent, for one workspace and one component.
            parms.versionables = new ParmsCheckInVersionablesRequest[] { request };
            if (commitDilemmaHandler != null)
            {
                parms.commitDilemmaHandler = commitDilemmaHandler;
            }
            else
            {
                parms.commitDilemmaHandler = new CommitDilemma().Instruction;
            }
            if (outOfSyncDilemmaHandler != null)
            {
                parms.outOfSyncInstructions = outOfSyncDilemmaHandler;
            }
            else
            {
                parms.outOfSyncInstructions = new OutOfSyncDilemma().Instruction;
            }

            return CheckInChanges(copyFileArea, parms, monitor);
        }
        /// <summary>
        /// Checkin the content of the specified components.  If the specified components are currently not checked
        /// out or called out to the specified workspace, this call will result in that occuring.
        /// </summary>
        public CheckInResultDTO CheckInComponents(string copyFileArea, List<ComponentArtifact> componentArtifacts, string changeSetItemId, 
            string newChangeSetComment, ParmsCommitDilemmaHandler commitDilemmaHandler, ParmsOutOfSyncInstructions outOfSyncDilemmaHandler, 
            IProgressMonitor monitor)
        {
            ParmsCheckInChanges parms = new ParmsCheckInChanges();
            // The array is sized from Count and filled in enumeration order. An empty list
            // therefore sends an empty components array rather than null.
            ParmsCheckInComponentRequest[] requests = new ParmsCheckInComponentRequest[componentArtifacts.Count];

            int index = 0;
            foreach (ComponentArtifact ca in componentArtifacts)
            {
                ParmsCheckInComponentRequest request = new ParmsCheckInComponentRequest();
                request.componentItemId = ca.component.ComponentItemId;
                request.workspace = new ParmsWorkspace();
                // The workspace and its repository come from each artifact's context workspace, so
                // the components may span workspaces.
                request.workspace.workspaceItemId = ca.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                request.workspace.repositoryUrl = ca.workspaceArtifact.contextWorkspace.RepositoryUrl;
                // Every component request gets the same change set id and comment. Unlike the
                // other builders, there is no null or empty check here, so null values are copied
                // as given.
                request.changeSetItemId = changeSetItemId;
                request.newChangeSetComment = newChangeSetComment;

                requests[index++] = request;
            }
            parms.components = requests;
            if (commitDilemmaHandler != null)
            {
                parms.commitDilemmaHandler = commitDilemmaHandler;
            }
            else
            {
                parms.commitDilemmaHandler = new CommitDilemma().Instruction;
            }
            if (outOfSyncDilemmaHandler != null)
            {
                parms.outOfSyncInstructions = outOfSyncDilemmaHandler;
            }
            else
            {
                parms.outOfSyncInstructions = new OutOfSyncDilemma().Instruction;
            }

            return CheckInChanges(copyFileArea, parms, monitor);
        }

        /// <summary>
        /// Checkin the content of the specified component.  If the specified component is currently not checked
        /// out or called out to the specified workspace, this call will result in that occuring.
        /// @since 3.0
        /// </summary>
        public CheckInResultDTO CheckInComponents(string copyFileArea, string repositoryUrl, string workspaceItemId, string componentItemId,
            ParmsCommitDilemmaHandler commitDilemmaHandler, ParmsOutOfSyncInstructions outOfSyncDilemmaHandler, IProgressMonitor monitor)
        {
            ParmsCheckInChanges parms = new ParmsCheckInChanges();
            // This overload names no change set and no comment for the single component.
            parms.components = new ParmsCheckInComponentRequest[1];

            parms.components[0] = new ParmsCheckInComponentRequest();
            parms.components[0].componentItemId = componentItemId;
            parms.components[0].workspace = new ParmsWorkspace();
            parms.components[0].workspace.workspaceItemId = workspaceItemId;
            parms.components[0].workspace.repositoryUrl = repositoryUrl;

            if (commitDilemmaHandler != null)
            {
                parms.commitDilemmaHandler = commitDilemmaHandler;
            }
            else {
                parms.commitDilemmaHandler = new CommitDilemma().Instruction;
            }

            if (outOfSyncDilemmaHandler != null)
            {
                parms.outOfSyncInstructions = outOfSyncDilemmaHandler;
            }
            else
            {
                parms.outOfSyncInstructions = new OutOfSyncDilemma().Instruction;
            }

            return CheckInChanges(copyFileArea, parms, monitor);
        }

        /// <summary>
        /// Handle all the options for a checkin.
        /// @since 3.0
        /// </summary>
        public CheckInResultDTO CheckInChanges (String cfa, ParmsCheckInChanges parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_checking_in_resources, 10);
            try
            {
                IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                    new SubProgressMonitor(monitor, 2));

                // Options replace the caller's check-in options only when GetCheckInOptions
                // returns some. Otherwise whatever the caller put in parms is kept.
                ParmsCheckInOptions options = GetCheckInOptions();
                if (options != null)
                {
                    parms.checkInOptions = options;
                }
            
                ParmsPreOperationRefresh preRefresh = new ParmsPreOperationRefresh();
                // A complete refresh happens only when checking before upload is on and automatic
                // syncing of external changes is off. Every other combination of the two
                // preferences gives "none".
                if (ScmPreferences.Instance.CheckForChangesBeforeUpload && !ScmPreferences.Instance.SyncExternalChangesAutomatically)
                {
                    preRefresh.refreshMode = "complete";
                }
                else
                {
                    preRefresh.refreshMode = "none";
                }
                
                // Any pre-operation refresh the caller set on parms is always overwritten here.
                parms.preoperationRefresh = preRefresh;

                // Work is split 2 for getting the client and 8 for the request, adding up to the
                // 10 begun above.
                return ws.postCheckInChanges(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

    #endregion

        #region Undo

        /// <summary>
        /// Given a path, see if that path has outgoing changes.  If so, undo the changes.
        /// @since 3.0
        /// </summary>
        public UndoLocalChangesResultDTO UndoLocalChanges(string cfa, ParmsUndoLocalChanges parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_undo_local_changes, 10);
            try
            {
                IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                    new SubProgressMonitor(monitor, 2));

                return ws.postUndoLocalChanges(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Given a path for a resource that has been checked in, undo the changes that were
        /// checked in for that resource.  For versionables, that includes removing it from the
        /// component version.  If none of the versionables have been deleted, this means that the
        /// component version would be replaced with the version prior to the last checkin.  If the
        /// check in created any changes that delete resource, then it may not be possible to reconstruct
        /// the origin config spec, and deleted items may be left in an orphaned state.  Folder delete
        /// does restore child files, however.
        /// @since 3.0
        /// </summary>
        public UndoCheckedInChangesResultDTO UndoCheckedInChanges(string cfa, ParmsUndoCheckedInChanges parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_undo_checked_in_changes, 10);
            try
            {
                IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                    new SubProgressMonitor(monitor, 2));

                return ws.postUndoCheckedInChanges(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        #endregion

        #region Activate

        /// <summary>
        /// The workspace is changing.Activate it.
        /// @since 3.0
        /// </summary>
        public void Activate(String copyFileArea, ITeamRepository repository, String workspaceItemId, IProgressMonitor monitor)
        {
            // The repository URL is taken from the connection info of the given repository.
            Activate(copyFileArea, repository.ConnectionInfo.RepositoryURI, workspaceItemId, monitor);
        }

        /// <summary>
        /// The workspace is changing.Activate it.
        /// @since 3.0
        /// </summary>
        public void Activate(String copyFileArea, String repositoryURL, String workspaceItemId, IProgressMonitor monitor)
        {
            IFilesystemRestClient ws = null;
            // 5 for the client and 5 for the activate request.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.SyncCache_operation_set_cfa, 10);
            try
            {
                ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea,
                        new SubProgressMonitor(monitor, 5));

                ParmsWorkspace workspace = new ParmsWorkspace();
                workspace.repositoryUrl = repositoryURL;
                workspace.workspaceItemId = workspaceItemId;
            
                ParmsActivate parms = new ParmsActivate();
                // Exactly one workspace is activated per call.
                parms.workspaces = new ParmsWorkspace[] { workspace };

                ws.postActivate(parms, new SubProgressMonitor(monitor, 5));
            }
            finally
            {
                monitor.Done();
            }
        }
        
        #endregion

        #region Compare with Service

        /// <summary>
        /// This is a very time intesive routine that returns all of the knowledge that the server contains regarding a Workspace.
        /// It contains the unresolved incoming and outgoing changes.If the copyFileArea variable is null, then the client will
        /// attempt to use current one.
        /// @since 3.0
        /// </summary>
        public SyncViewDTO GetSyncView(string copyFileArea, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_compute_pending_changes, 10);
            try
            {
                IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea,
                    new SubProgressMonitor(monitor, 2));

                // The copy file area is passed only to pick the rest client. The sync view request
                // itself takes only the monitor.
                return ws.getSyncView(new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Get the join sync view which is a subset of the sync view to be used for a join operations or approximately the same information as the build results.
        /// @since 3.0
        /// </summary>
        public SyncViewDTO GetJoinSyncView(string copyFileArea, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_compute_pending_changes, 10);
            try
            {
                IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea,
                    new SubProgressMonitor(monitor, 2));

                return ws.getJoinSyncView(new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Gets the outgoing changes that will be sent over when using the refresh from client (A merge from the Jazz client)
        /// @since 3.0
        /// </summary>
        public SyncViewDTO GetRefreshSyncView(string copyFileArea, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_compute_pending_changes, 10);
            try
            {
                IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea,
                    new SubProgressMonitor(monitor, 2));

                return ws.getRefreshSyncView(new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        #endregion

        #region Patches

        /// <summary>
        /// Generate the various patches required
        /// @since 3.0
        /// </summary>
        public PendingPatchesDTO GetPendingPatches(String cfa, ParmsPendingPatches parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_compute_pending_patches, 10);
            try
            {
                IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                    new SubProgressMonitor(monitor, 2));

                return ws.getPendingPatches(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Merge a patch or patches into the current workspace.  The workspace will incorporate the
        /// changes defined in the patches.  This action may result in conflicts
        /// @since 3.0
        /// </summary>
        public MergePatchDTO MergePatches(String cfa, ParmsMergePatch parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_merging_into_workspace, 10);
            try
            {
                IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                    new SubProgressMonitor(monitor, 2));

                return ws.postMergePatch(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        #endregion

        #region Refresh
        /// <summary>
        /// This just calls the same thing as RefreshResources, but does it in a new thread.
        /// </summary>
        public void RefreshResourceInBackground(String copyFileArea, string path)
        {
            RefreshResourcesInBackground(copyFileArea, new String[] {path});
        }

        /// <summary>
        /// This just calls the same thing as RefreshResources, but does it in a new thread.
        /// </summary>
        public void RefreshResourcesInBackground(String copyFileArea, string[] paths)
        {
            // This is fire and forget. It runs on a pool thread with no monitor, every exception
            // is swallowed, and the caller gets no result or signal. The paths array is captured
            // by reference and read only when the work item runs, so later changes by the caller
            // are seen.
            ThreadPool.QueueUserWorkItem(new WaitCallback(
                delegate(Object state)
                {
                    try
                    {
                        // A null monitor is passed through to BeginWork.
                        RefreshResources(copyFileArea, paths, null);
                    }
                    catch (Exception)
                    {
                    }
                }));
        }

        /// @since 3.0
        public void RefreshResource(String copyFileArea, string path, IProgressMonitor monitor)
        {
            RefreshResource(copyFileArea, path, false, monitor);
        }

        /// @since 3.0
        public void RefreshResource(String copyFileArea, string path, bool openNamedEclipseProjects, IProgressMonitor monitor)
        {
            // A null path gives a null paths array, so no paths are set on the request rather than
            // an array holding one null.
            String[] paths = null;
            if (path != null)
                paths = new String[] {path};
            RefreshResources(copyFileArea, paths, openNamedEclipseProjects, monitor);
        }

        /// @since 3.0
        public void RefreshResources(String copyFileArea, string[] paths, IProgressMonitor monitor)
        {
            RefreshResources(copyFileArea, paths, false, monitor);
        }

        /// @since 3.0
        public void RefreshResources(String copyFileArea, string[] paths, bool openNamedEclipseProjects, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_refresh_resources, 10);
            try
            {
                // With a null copy file area nothing is sent and no exception is raised. The
                // monitor is still marked done in the finally block.
                if (copyFileArea != null)
                {
                    IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea,
                            new SubProgressMonitor(monitor, 2));

                    ParmsRecomputeLocalChanges parms = new ParmsRecomputeLocalChanges();
                    parms.sandboxPath = copyFileArea;
                    if (paths != null)
                    {
                        // A new array is built, so unlike the path rewrite in CheckInChanges, the
                        // caller's array is left untouched.
                        String[] relativePaths = new String[paths.Length];
                        for (int i = 0; i < paths.Length; ++i)
                        {
                            // Rooted paths are made relative to copyFileArea.
                            relativePaths[i] = ResilientPath.IsPathRooted(paths[i]) == true ? GetRelativePath(paths[i], copyFileArea) : paths[i];
                        }
                        parms.paths = relativePaths;
                    }
                    // 2 for the client, 2 here and 6 for the recompute add up to 10.
                    monitor.Worked(2);
                    ws.getRecomputeLocalChanges(parms, new SubProgressMonitor(monitor, 6));
                }
            }
            catch (TeamRepositoryException e)
            {
                RTCTrace.Msg(TraceLevel.Warning, "Exception occured while refreshing sandbox: \n");
                RTCTrace.Msg(TraceLevel.Warning, e.ToString());
                throw;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Create a new change set.
        /// @since 3.0
        /// </summary>
        public CreateResultDTO CreateNewChangeSet(String copyFileArea, String repositoryURL, String workspaceItemId, String componentItemId,
            String changeSetComment, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_create_change_set, 10);
            try
            {
                IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea,
                    new SubProgressMonitor(monitor, 2));
                ParmsCreateChangeSet parms = new ParmsCreateChangeSet();
                parms.workspace = new ParmsWorkspace();
                parms.workspace.repositoryUrl = repositoryURL;
                parms.workspace.workspaceItemId = workspaceItemId;
                parms.componentItemId = componentItemId;
                // This convenience overload always sets current to true. CreateChangeSet sends the
                // caller's parms as they are and leaves current to the caller.
                parms.current = true;
                parms.comment = changeSetComment;
                return ws.postCreateChangeSet(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Create a new change set.
        /// @since 3.0
        /// </summary>
        public CreateResultDTO CreateNewChangeSet(String copyFileArea, String repositoryURL, String workspaceItemId, String componentItemId, 
            IProgressMonitor monitor)
        {
            // Same as the overload above with a null comment.
            return CreateNewChangeSet(copyFileArea, repositoryURL, workspaceItemId, componentItemId, null, monitor);
        }

        /// <summary>
        /// Sends the caller's parms unchanged, with the same 2 plus 8 progress split as the other
        /// service calls.
        /// </summary>
        public CreateResultDTO CreateChangeSet(String cfa, ParmsCreateChangeSet parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_create_change_set, 10);
            try
            {
                IFilesystemRestClient ws = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                        new SubProgressMonitor(monitor, 2));
                return ws.postCreateChangeSet(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }
        #endregion
    }
}
