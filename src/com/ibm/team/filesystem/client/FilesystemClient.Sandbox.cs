/*
 * Wraps the filesystem REST calls behind part of FilesystemClient: change-set lookup, sandbox
 * repair and corruption listeners, resource locks, shareable lookup, blame, change-request
 * removal, sandbox listening, permissions and share roots. Most methods follow one shape.
 * BeginWork opens a monitor with a fixed budget, a sub-monitor covers getting a REST client from
 * FSServiceInterfaceManager.DefaultInstance (the default client or one tied to a sandbox path),
 * the rest covers the request, and a finally block calls Done. Unlock results pass through private
 * helpers that drop locks still held by others and report the rest on a caller-supplied
 * Dispatcher. Sandbox-based lookups pick the matching share with ResilientPath.Equals.
 */
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.locks;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.dtos;
using com.ibm.team.foundation.ui.util;
using com.ibm.team.repository;
using com.ibm.team.repository.client;
using com.ibm.team.repository.client.internalimpl;
using com.ibm.team.repository.common;
using com.ibm.team.repository.service.rest;
using com.ibm.team.scm.common.events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using com.ibm.team.foundation.core.io;
using com.ibm.team.filesystem.rest;
using com.ibm.team.repository.service.rest.internalimpl;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.client
{
    public partial class FilesystemClient
    {
        /// <summary>
        /// Sends caller-built parameters unchanged. Of the 10 progress units, 2 cover getting the
        /// default REST client and 8 cover the getChangeSets request, so the monitor is full once
        /// both finish.
        /// </summary>
        public ChangeSetSyncDTO[] GetChangeSetDTOs(ParmsGetChangeSets parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 10);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                return client.getChangeSets(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                // Done runs on success and on exception, so a failed request still closes the
                // progress scope that BeginWork opened.
                monitor.Done();
            }
        }

        /// <summary>
        /// Wraps the single id in a one-element array and reuses the batch lookup. It returns the
        /// first element, or null when the server returns null or an empty array.
        /// </summary>
        public ChangeSetSyncDTO GetChangeSetInWorkspace(ITeamRepository repository, string workspaceId, string changeSetId, IProgressMonitor monitor)
        {
            ChangeSetSyncDTO[] dto = GetChangeSetsInWorkspace(repository, workspaceId, new string[] { changeSetId }, monitor);
            if (dto != null && dto.Length > 0)
            {
                return dto[0];
            }
            return null;
        }

        /// <summary>
        /// Builds the request in three layers. A ParmsContext names the workspace, a
        /// ParmsResolveChangeSet asks for the changes to be included, and a ParmsGetChangeSets
        /// carries the ids and repository URL.
        /// </summary>
        public ChangeSetSyncDTO[] GetChangeSetsInWorkspace(ITeamRepository repository, string workspaceId, string[] changeSetIds, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 10);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));

                ParmsContext context = new ParmsContext();
                // The repository URL goes both into the context and onto the outer parameters, so
                // both layers name the same repository.
                context.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                context.itemId = workspaceId;
                // WORKSPACE tells the server to resolve the change sets against this workspace
                // item rather than another kind of context.
                context.type = WORKSPACE;

                ParmsResolveChangeSet overview = new ParmsResolveChangeSet();
                overview.context = context;
                // Without includeChanges the returned DTOs would lack the per-folder changes that
                // FindChangeForFile walks.
                overview.includeChanges = new bool?(true);

                ParmsGetChangeSets parms = new ParmsGetChangeSets();
                parms.changeSetItemIds = changeSetIds;
                parms.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                parms.settings = overview;

                return client.getChangeSets(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Searches the two-level tree of a change set (folders, then changes) for the first change
        /// whose versionable id equals fileItemId, and returns null when there is no match. A null
        /// Changes list at either level counts as no changes and is not an error. The changeSet
        /// argument itself must be non-null.
        /// </summary>
        public ChangeSyncDTO FindChangeForFile(ChangeSetSyncDTO changeSet, string fileItemId)
        {
            if (changeSet.Changes == null)
            {
                return null;
            }
            foreach (ChangeFolderSyncDTO changeFolder in changeSet.Changes)
            {
                if (changeFolder.Changes != null)
                {
                    foreach (ChangeSyncDTO change in changeFolder.Changes)
                    {
                        if (change.VersionableItemId.Equals(fileItemId))
                        {
                            return change;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Registers or unregisters, depending on addListener, a corruption listener under
        /// listenerKey with the client bound to the given copy file area.
        /// </summary>
        public void RegisterCorruptionListener(String copyFileArea, String listenerKey, bool addListener, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.REGISTERING_CORRUPTION_LISTENER, 10);

            try
            {
                IFilesystemRestClient restClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 2));
                // The 2 units worked here come on top of the 2 given to the sub-monitor above. The
                // remaining 6 go to the post.
                monitor.Worked(2);
                ParmsCorruptionListener parms = new ParmsCorruptionListener();
                parms.addListener = addListener;
                parms.listenerKey = listenerKey;
                restClient.postCorruptionListener(parms, new SubProgressMonitor(monitor, 6));
            }
            catch (TeamRepositoryException e)
            {
                // Only TeamRepositoryException is traced; any other exception type passes through
                // without a trace message.
                RTCTrace.Msg(TraceLevel.Warning, "Exception occured while adding/removing corruption listener: \n");
                RTCTrace.Msg(TraceLevel.Warning, e.ToString());
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Convenience overload that always resets the current copy file area after the rebuild.
        /// </summary>
        public bool Repair(String copyFileArea, IProgressMonitor monitor)
        {
            return Repair(copyFileArea, true, monitor);
        }

        /// <summary>
        /// Asks the server to rebuild the sandbox metadata at copyFileArea. Returns true when the
        /// rebuild reported no ignored errors and false when it did. Budget: 2 units for the
        /// client, 2 worked directly, 5 for the rebuild and 1 for the optional reset, 10 in all.
        /// </summary>
        public bool Repair(String copyFileArea, bool restartSandbox, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.REPAIRING_METADATA, 10);

            try
            {
                ParmsRebuildSandbox parms = new ParmsRebuildSandbox();
                parms.sandboxPath = copyFileArea;
                IFilesystemRestClient restClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 2));
                monitor.Worked(2);

                RebuildCopyFileAreaDTO rebuildRes = restClient.postRebuildCopyFileArea(parms, new SubProgressMonitor(monitor, 5));

                if (restartSandbox)
                {
                    //force new usage of new sandbox
                    try
                    {
                        // Failures while resetting the cached copy file area are traced and
                        // swallowed. A rebuild that already succeeded therefore still returns its
                        // result instead of throwing.
                        SyncCache.Instance.ResetCurrentCopyFileArea(new SubProgressMonitor(monitor, 1));
                    }
                    catch (Exception e)
                    {
                        RTCTrace.Msg(TraceLevel.Warning, e.Message);
                        RTCTrace.Msg(TraceLevel.Verbose, e.StackTrace);
                    }
                }
                // IgnoredErrors set means the rebuild finished but skipped some problems, which
                // callers see as false.
                return (!rebuildRes.IgnoredErrors);
            }
            catch (TeamRepositoryException e)
            {
                RTCTrace.Msg(TraceLevel.Warning, "Exception occured while repairing sandbox: \n");
                RTCTrace.Msg(TraceLevel.Warning, e.ToString());
                throw;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Uses the client bound to the given copy file area, so the lock list is the one that
        /// sandbox's client returns.
        /// </summary>
        public LockedResourcesDTO GetLockedResources(String cfa, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_compute_locked_resources, 10);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa, new SubProgressMonitor(monitor, 2));
                return client.getLockedResources(new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Passes the caller's lock parameters to the default client and returns nothing. Server
        /// failures surface as exceptions from the post call.
        /// </summary>
        public void LockResources(ParmsLockResources parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_LockingResources, 10);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                client.postLockResources(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// After the unlock request returns, and before returning its result, notifies listeners on
        /// the given dispatcher about the resources that were actually released.
        /// </summary>
        public UnlockResourcesResultDTO UnlockResources(Dispatcher currentDispatcher, ParmsUnlockResources parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_UnlockingResources, 10);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                UnlockResourcesResultDTO result = client.postUnlockResources(parms, new SubProgressMonitor(monitor, 8));
                RaiseUnlockEvent(currentDispatcher, result, parms);
                return result;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Returns without raising anything when there is no dispatcher, no result, or the unlock
        /// was cancelled. It also raises nothing when every requested lock is still held by another
        /// user.
        /// </summary>
        private void RaiseUnlockEvent(Dispatcher currentDispatcher, UnlockResourcesResultDTO result, ParmsUnlockResources parms)
        {
            if (currentDispatcher == null || result == null || result.Cancelled)
            {
                return;
            }
            var resList = new List<ResourceUnlockEventArgs.ResourceData>();
            // Each requested lock is reported unless the server listed it among locks the current
            // user does not own. Those locks stay held, so they are left out of the event.
            foreach (var rItem in parms.locks)
            {
                if (IfUnlocked(rItem, result.CurrentUserDoesntOwnLocks))
                {
                    var res = new ResourceUnlockEventArgs.ResourceData(rItem.workspace.repositoryUrl, rItem.versionable.itemId, rItem.componentItemId, rItem.workspace.workspaceItemId);
                    resList.Add(res);
                }
            }
            if (resList.Count > 0)
            {
                // Dispatcher.Invoke runs the handler synchronously on the dispatcher's thread, so
                // UnlockResources does not return until listeners have handled the event.
                currentDispatcher.Invoke(DispatcherPriority.Normal, new ThreadStart(() => InvokeResourceUnlockedEvent(this, resList)));
            }
        }

        private void InvokeResourceUnlockedEvent(object sender, List<ResourceUnlockEventArgs.ResourceData> reslist)
        {
            ScmEventMediator.DefaultInstance.OnResourcesUnlocked(sender, reslist);
        }

        /// <summary>
        /// A lock counts as unlocked unless an entry matches it on all three ids: versionable,
        /// component and workspace. A null or empty entry array means every requested lock is
        /// treated as unlocked.
        /// </summary>
        private bool IfUnlocked(ParmsUnlock rItem, LockEntryDTO[] lockEntryDTO)
        {
            if (lockEntryDTO != null && lockEntryDTO.Length > 0)
            {
                foreach (var lockEntry in lockEntryDTO)
                {
                    if (lockEntry.VersionableItemId.Equals(rItem.versionable.itemId) && lockEntry.ComponentItemId.Equals(rItem.componentItemId) && lockEntry.WorkspaceItemId.Equals(rItem.workspace.workspaceItemId))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves many versionables to full paths inside one sandbox by sending the search tuples
        /// in batches. The monitor budget is 102: 2 for the client, 2 worked directly, and up to
        /// about 50 spread across the batches.
        /// </summary>
        public VersionableFullPath[] FindShareablesInSandbox(String sandbox, VersionableSearchTuple[] searchTuples, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.OperationIsInProgress, 102);
            List<VersionableFullPath> versionableFullPaths = new List<VersionableFullPath>();
            int progress = 50;
            // The 50 passed here is the same value used to size the per-batch progress share. The
            // returned lists are processed one request per inner list.
            List<List<VersionableSearchTuple>> bigList = GetSmallLists(new List<VersionableSearchTuple>(searchTuples), progress);

            try
            {
                // Each batch gets an equal share of 50 plus one. With 3 batches, 50 / 3 = 16, plus
                // 1 = 17 units each. Math.Max keeps an empty batch list from dividing by zero.
                int progressPerSmallList = progress / (Math.Max(bigList.Count,1)) + 1;
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 2));
                monitor.Worked(2);

                foreach (List<VersionableSearchTuple> searchTuplesList in bigList)
                {
                    ParmsFindShareablesList parms = new ParmsFindShareablesList();
                    // Every tuple in the batch becomes one entry in request order, so later result
                    // positions can be mapped back to tuples.
                    parms.entries = new ParmsFindShareablesList.ParmsFindShareable[searchTuplesList.Count];
                    int index = 0;
                    foreach (VersionableSearchTuple tuple in searchTuplesList)
                    {
                        ParmsFindShareablesList.ParmsFindShareable entry = new ParmsFindShareablesList.ParmsFindShareable();
                        ParmsWorkspace w = new ParmsWorkspace();
                        w.repositoryUrl = tuple.RepositoryUri;
                        w.workspaceItemId = tuple.WorkspaceId;
                        entry.workspace = w;
                        entry.componentItemId = tuple.ComponentId;
                        entry.versionableItemId = tuple.VersionableId;
                        entry.versionableItemType = tuple.VersionableType;
                        parms.entries[index] = entry;
                        index++;
                    }

                    FindShareablesDTO findShareablesDTO = client.getFindShareables(parms, new SubProgressMonitor(monitor, progressPerSmallList));

                    FindShareableDTO[] findShareableDTOs = findShareablesDTO.Results;
                    if (findShareableDTOs == null)
                    {
                        // A null Results for any batch makes the whole call return null, and paths
                        // gathered from earlier batches are dropped.
                        return null;
                    }


                    // The array has one slot per tuple. A slot stays null when no shareable of
                    // that result lies in this sandbox, and those nulls are still added to the
                    // output.
                    VersionableFullPath[] localVersionableFullPaths = new VersionableFullPath[searchTuplesList.Count];
                    index = 0;
                    // Results are paired with tuples by position: the result at index i fills slot
                    // i with the versionable id of tuple i. This relies on the server returning
                    // results in request order.
                    foreach (FindShareableDTO findShareableDTO in findShareableDTOs)
                    {
                        ShareableDTO[] shareableDTOs = findShareableDTO.Shareables;
                        if (shareableDTOs != null)
                        {
                            foreach (ShareableDTO shareableDTO in shareableDTOs)
                            {
                                // Only shares whose sandbox path equals the requested sandbox
                                // count. If several match, the last one overwrites the slot.
                                if (ResilientPath.Equals(sandbox, shareableDTO.SandboxPath))
                                {
                                    localVersionableFullPaths[index] = new VersionableFullPath();
                                    // The server's relative path is turned into a resource path
                                    // and joined to the sandbox root to form an absolute path.
                                    localVersionableFullPaths[index].FullPath = ResilientPath.Combine(sandbox, PathUtil.GetResourcePath(shareableDTO.RelativePath));
                                    localVersionableFullPaths[index].VersionableId = searchTuplesList[index].VersionableId;
                                }
                            }
                        }
                        index++;
                    }
                    versionableFullPaths.AddRange(localVersionableFullPaths);
                    // The batch's share is worked once through the sub-monitor passed to the
                    // request and once more here.
                    monitor.Worked(progressPerSmallList);
                }
                return versionableFullPaths.ToArray();
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Single-versionable form of the lookup above. Returns the sandbox-relative resource path
        /// of the first share in the given sandbox, or null when the sandbox is empty, the results
        /// are null, or nothing matches.
        /// </summary>
        public String FindShareableInSandbox(String sandbox, String repositoryUrl, String workspaceId, String componentId, String versionableId, String versionableType, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.OperationIsInProgress, 10);

            try
            {
                if (string.IsNullOrEmpty(sandbox))
                {
                    // Returning inside try still runs the finally block, so the monitor is closed
                    // even on this early exit.
                    return null;
                }
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 2));
                ParmsFindShareablesList parms = new ParmsFindShareablesList();
                ParmsFindShareablesList.ParmsFindShareable p = new ParmsFindShareablesList.ParmsFindShareable();
                ParmsWorkspace w = new ParmsWorkspace();
                w.repositoryUrl = repositoryUrl;
                w.workspaceItemId = workspaceId;
                p.workspace = w;
                p.componentItemId = componentId;
                p.versionableItemId = versionableId;
                p.versionableItemType = versionableType;
                parms.entries = new ParmsFindShareablesList.ParmsFindShareable[] { p };

                FindShareablesDTO findShareablesDTO = client.getFindShareables(parms, new SubProgressMonitor(monitor, 8));
                FindShareableDTO[] findShareableDTOs = findShareablesDTO.Results;
                if (findShareableDTOs == null)
                {
                    return null;
                }
                foreach (FindShareableDTO findShareableDTO in findShareableDTOs)
                {
                    ShareableDTO[] shareableDTOar = findShareableDTO.Shareables;
                    if (shareableDTOar == null)
                    {
                        continue;
                    }
                    foreach (ShareableDTO shareableDTO in shareableDTOar)
                    {
                        if (ResilientPath.Equals(sandbox, shareableDTO.SandboxPath))
                        {
                            // Unlike the batch lookup, the path stays relative to the sandbox and
                            // is not joined to the sandbox root.
                            return PathUtil.GetResourcePath(shareableDTO.RelativePath);
                        }
                    }
                }
                return null;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Uses the service interface manager of the given repository and its rich-client REST
        /// service, not the filesystem REST client used elsewhere. Only 8 of the 10 units are given
        /// to the call.
        /// </summary>
        public String[] GetBlame(ParmsGetBlame parms, ITeamRepository repository, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.Annotation_Progress_Message, 10);
            try
            {
                ServiceInterfaceManager manager = RepositoryRestServiceProxy.DefaultInstance.GetServiceInterfaceManagerForRepository(repository);

                IFilesystemRichClientRestService richClient = manager.GetModeledRestServiceInterface<IFilesystemRichClientRestService>();

                return richClient.getBlame(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// The parameters are built before the try block. Building them cannot fail on the monitor,
        /// and Done in the finally block still covers the request.
        /// </summary>
        public RemoveChangeRequestDTO RemoveChangeRequest(String repositoryUrl, String changeSetId, String targetRepositoryUrl, String targetOslcResourceUri, bool force, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.RemovingChangeRequest, 10);
            ParmsPostRemoveChangeRequest parms = new ParmsPostRemoveChangeRequest();
            parms.repositoryUrl = repositoryUrl;
            parms.changeSetId = changeSetId;
            parms.targetRepositoryUrl = targetRepositoryUrl;
            parms.targetOslcResourceUri = targetOslcResourceUri;
            // The parameter type holds force as a nullable bool, so the plain value is wrapped.
            parms.force = new bool?(force);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                return client.postRemoveChangeRequest(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Enables and disables sandbox listening through the same endpoint; only the enable flag
        /// differs from DisableSandboxListening.
        /// </summary>
        public void EnableSandboxListening(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.EnableSandboxListening, 10);
            ParmsSandboxListening parms = new ParmsSandboxListening();
            parms.enable = true;
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                client.postSandboxListeningEnablement(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        public void DisableSandboxListening(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.DisableSandboxListening, 10);
            ParmsSandboxListening parms = new ParmsSandboxListening();
            parms.enable = false;
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                client.postSandboxListeningEnablement(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Forwards the caller's permission request to the default client unchanged. There is no
        /// return value, so success is signalled only by the absence of an exception.
        /// </summary>
        public void SetVersionablePermissions(ParmsSetVersionablePermissionsRequest parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.AccessPermission_SetAccess, 10);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                client.postSetVersionablePermissions(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }


        /// <summary>
        /// Looks up a repository known to the client by id. Returns null when the id is not found,
        /// instead of throwing.
        /// </summary>
        public String GetRepositoryUrl(String repositoryId)
        {
            ITeamRepository repository = TeamRepositoryClient.DefaultInstance.GetTeamRepositoryById(repositoryId);
            if (repository != null)
            {
                return repository.ConnectionInfo.RepositoryURI;
            }
            return null;
        }

        /// <summary>
        /// Returns one resource path per share in the sandbox, in the server's order. Returns null,
        /// not an empty array, when there are no shares.
        /// </summary>
        public String[] GetTopLevelFolders(string sandbox, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, CommonMessages.OPERATION_PROGRESS_MESSAGE, 10);

            ParmsGetShares parms = new ParmsGetShares();
            parms.sandboxPath = sandbox;
            try
            {
                IFilesystemRestClient restClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                ShareDTO[] dtos = restClient.getShares(parms, new SubProgressMonitor(monitor, 8));
                if (dtos != null && dtos.Length != 0)
                {
                    String[] rootPaths = new String[dtos.Length];
                    int index = 0;
                    foreach (ShareDTO dto in dtos)
                    {
                        rootPaths[index] = PathUtil.GetResourcePath(dto.Path);
                        index++;
                    }
                    return rootPaths;
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                monitor.Done();
            }
        }
        /// <summary>
        /// Sends the same getShares request as GetTopLevelFolders but returns each share's root
        /// versionable id, in the same order. It also returns null when there are no shares.
        /// </summary>
        public String[] GetRootVersionableIds(string sandbox, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, CommonMessages.OPERATION_PROGRESS_MESSAGE, 10);

            ParmsGetShares parms = new ParmsGetShares();
            parms.sandboxPath = sandbox;
            try
            {
                IFilesystemRestClient restClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                ShareDTO[] dtos = restClient.getShares(parms, new SubProgressMonitor(monitor, 8));
                if (dtos != null && dtos.Length != 0)
                {
                    String[] rootVersionableIds = new String[dtos.Length];
                    int index = 0;
                    foreach (ShareDTO dto in dtos)
                    {
                        rootVersionableIds[index] = dto.RootVersionableItemId;
                        index++;
                    }
                    return rootVersionableIds;
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
