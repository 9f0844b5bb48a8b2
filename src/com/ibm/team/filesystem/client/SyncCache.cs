/*
 * Gives the whole process one access point to the synchronization cache: a lazily created
 * singleton whose other instance members forward to a replaceable ISyncCache backend. The first
 * read of CurrentSyncCache creates that backend as a SyncCache_Common. SandboxUtil and
 * CopyFileAreaUtils reach it through Instance, for example to unset the current copy file area or
 * to read the sandbox path that is set. The singleton and its default backend are both created
 * under the same lock object. Every forwarding call reads CurrentSyncCache again, so assigning a
 * different backend sends all later calls to it.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.client.rest;
using com.ibm.team.filesystem.common;
using com.ibm.team.scm.common.wrappers;
using com.ibm.team.scm.common;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using System.Linq;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.client
{
    public class SyncCache
    {
        /// <summary>
        /// Backing cache that every forwarding method reads through the CurrentSyncCache property,
        /// never directly, so the lazy default is always created first.
        /// </summary>
        private ISyncCache currentSyncCache;

        /// <summary>
        /// Public, so code outside this class can lock it too; it guards both creation of the
        /// singleton and creation of the default backend.
        /// </summary>
        public static Object lockClass = new Object();
        private static SyncCache instance = null;

        public static SyncCache Instance
        {
            get
            {
                // Check and create happen inside one lock, so concurrent first callers still get
                // the same single instance.
                lock (lockClass)
                {
                    if (instance == null)
                    {
                        instance = new SyncCache();
                    }

                    return instance;
                }
            }
        }

        public ISyncCache CurrentSyncCache
        {
            get
            {
                lock (lockClass)
                {
                    // A null backend, whether never set or set to null through the setter, is
                    // replaced here with a new SyncCache_Common on the next read.
                    if (currentSyncCache == null)
                    {
                        currentSyncCache = new SyncCache_Common();
                    }
                    return currentSyncCache;
                }
            }
            // Assigning a backend redirects every method below at once, because none of them keeps
            // its own reference.
            set { currentSyncCache = value; }
        }

        /// <summary>
        /// Private, so the only way to get a SyncCache is the Instance property.
        /// </summary>
        private SyncCache()
        {
        }

        public String GetComponentName(String componentId)
        {
            return CurrentSyncCache.GetComponentName(componentId);
        }

        public SyncViewDTO GetSyncView()
        {
            return CurrentSyncCache.GetSyncView();
        }

        public SandboxWorkingCopy CurrentSandbox
        {
            get
            {
                return CurrentSyncCache.CurrentSandbox;
            }
        }

        /// <summary>
        /// Returns the backend's Sandbox path. CopyFileAreaUtils.AcquireACopyFileArea treats a
        /// non-null result as the copy file area to use, and otherwise returns
        /// FileSystemConstants.NO_CFA.
        /// </summary>
        public String GetCopyFileArea()
        {
            return CurrentSyncCache.Sandbox;
        }

        public void RaiseSyncViewEvent()
        {
            CurrentSyncCache.RaiseSyncViewEvent();
        }


        public SyncInfo GetSyncStatus(String resourcePath)
        {
            return CurrentSyncCache.GetSyncStatus(resourcePath);
        }

        public String GetSandboxSyncStatus()
        {
            return CurrentSyncCache.GetSandboxSyncStatus();
        }

        public String GetSyncViewDescription()
        {
            return CurrentSyncCache.GetSyncViewDescription();
        }

        /// <summary>
        /// Set, Reset and Unset all pass the caller's monitor straight to the backend, so progress
        /// reporting and Done handling are the backend's job.
        /// </summary>
        public void SetCurrentCopyFileArea(String copyFileArea, IProgressMonitor monitor)
        {
            CurrentSyncCache.SetCurrentCopyFileArea(copyFileArea, monitor);
        }

        public void ResetCurrentCopyFileArea(IProgressMonitor monitor)
        {
            CurrentSyncCache.ResetCurrentCopyFileArea(monitor);
        }

        /// <summary>
        /// SandboxUtil.CloseFileAreas and UnsetSandbox both reach the backend here, each passing a
        /// sub-monitor worth 1 of their 2 work units.
        /// </summary>
        public void UnsetCurrentCopyFileArea(IProgressMonitor monitor)
        {
            CurrentSyncCache.UnsetCurrentCopyFileArea(monitor);
        }

        public List<WorkspaceWrapper> GetLoadedWorkspaces()
        {
            return CurrentSyncCache.GetLoadedWorkspaces();
        }

        public List<LoadedComponent> GetLoadedComponents()
        {
            return CurrentSyncCache.GetLoadedComponents();
        }

        /// <summary>
        /// The answer depends on all three ids; a component loaded in another workspace or
        /// repository does not count.
        /// </summary>
        public bool IsLoadedComponent(String repositoryUrl, String workspaceItemId, String componentItemId)
        {
            return CurrentSyncCache.IsLoadedComponent(repositoryUrl, workspaceItemId, componentItemId);
        }

        public bool IsComponentNotLocal(String componentId)
        {
            return CurrentSyncCache.IsComponentNotLocal(componentId);
        }

        /// <summary>
        /// The returned dictionary comes from the backend as it is; this wrapper does not copy or
        /// filter it.
        /// </summary>
        public Dictionary<String, String> GetLoadedWorkspacesForComponent(String repositoryUrl, String componentItemId)
        {
            return CurrentSyncCache.GetLoadedWorkspacesForComponent(repositoryUrl, componentItemId);
        }

        public bool IsWorkspaceLoaded(String repositoryUrl, String workspaceItemId)
        {
            return CurrentSyncCache.IsWorkspaceLoaded(repositoryUrl, workspaceItemId);
        }

        public bool IsWorkspacePartiallyLoaded(String repositoryUrl, String workspaceItemId, List<String> componentItemIds)
        {
            return CurrentSyncCache.IsWorkspacePartiallyLoaded(repositoryUrl, workspaceItemId, componentItemIds);
        }


        public bool IsIgnored(String resourcePath)
        {
            return CurrentSyncCache.IsIgnored(resourcePath);
        }

        /// <summary>
        /// Gets the master versionable id from the incoming or outgoing list
        /// </summary>
        /// <param name="workspaceId"></param>
        /// <param name="componentId"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetItemId(string workspaceId, string componentId, string path)
        {
            return CurrentSyncCache.GetItemId(workspaceId, componentId, path);
        }

        /// <summary>
        /// Passes the job kinds on to the backend, which decides when the update runs; this wrapper
        /// does no work of its own.
        /// </summary>
        public void ScheduleUpdate(JobKind[] kinds)
        {
            CurrentSyncCache.ScheduleUpdate(kinds);
        }

        /// <summary>
        /// The out array is whatever the backend assigns; the versionables and versionableIds
        /// arrays go through together as the backend receives them.
        /// </summary>
        public void GetChangesetDataForOutgoingFiles(String[] versionables, String[] versionableIds,
                                                               out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            CurrentSyncCache.GetChangesetDataForOutgoingFiles(versionables, versionableIds, out fileSyncData, monitor);
        }

        public void GetChangeSetDataForChangeSetIds(String[] changeSetItemIds, 
                                           out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            CurrentSyncCache.GetChangeSetDataForChangeSetIds(changeSetItemIds, out fileSyncData, monitor);
        }

        public void GetActiveChangesetDataForOutgoingFiles(String[] versionables, String[] versionableIds,
                                                                 out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            CurrentSyncCache.GetActiveChangesetDataForOutgoingFiles(versionables, versionableIds, out fileSyncData, monitor);
        }

        public void GetChangesetDataForIncomingFiles(String[] versionables, String[] versionableIds,
                                                                           out IncomingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            CurrentSyncCache.GetChangesetDataForIncomingFiles(versionables, versionableIds, out fileSyncData, monitor);
        }

        /// <summary>
        /// Looks incoming changes up by relative path rather than by versionable id, unlike
        /// GetChangesetDataForIncomingFiles above.
        /// </summary>
        public void GetChangesetDataForIncomingFilesByPath(IEnumerable<String> relativePaths, out IncomingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            CurrentSyncCache.GetChangesetDataForIncomingFilesByPath(relativePaths, out fileSyncData, monitor);

        }

        public void GetIncomingBaselinesInformation(List<String> componentIds, out IncomingBaselineInformation[] baselineData,
                                                                  IProgressMonitor monitor)
        {
            CurrentSyncCache.GetIncomingBaselinesInformation(componentIds, out baselineData, monitor);

        }

        /// Different from GetUnresolvedChangesDataByPath in that it assures that the data is identified by locations that don't have a .. in
        /// it.  If it does, then it looks up its resilient path to make sure it is in the list
        public void GetUnresolvedChangesDataById(IEnumerable<String> versionableIds, out List<String> bLocalChanges, out List<String> bConflictChanges, IProgressMonitor monitor)
        {
            CurrentSyncCache.GetUnresolvedChangesDataById(versionableIds, out bLocalChanges, out bConflictChanges, monitor);
        }

        /// <summary>
        /// Local changes are looked up by full local path, while conflict changes in the next
        /// method are looked up by relative path.
        /// </summary>
        public void GetUnresolvedLocalChangesDataByPath(IEnumerable<String> localFullPaths, out List<String> localChanges, IProgressMonitor monitor)
        {
            CurrentSyncCache.GetUnresolvedLocalChangesDataByPath(localFullPaths, out localChanges, monitor);
        }

        public void GetUnresolvedConflictChangesDataByPath(IEnumerable<String> relativePaths, out List<String> conflictChanges, IProgressMonitor monitor)
        {
            CurrentSyncCache.GetUnresolvedConflictChangesDataByPath(relativePaths, out conflictChanges, monitor);
        }

        public void GetChangesetDataForOutgoingFilesByPath(IEnumerable<String> relativePaths, out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            CurrentSyncCache.GetChangesetDataForOutgoingFilesByPath(relativePaths, out fileSyncData, monitor);

        }

        public bool AnyWorkspaceHasCurrentFlowTarget(String sandboxPath, IProgressMonitor monitor) //throws FileSystemException
        {
            return CurrentSyncCache.AnyWorkspaceHasCurrentFlowTarget(sandboxPath, monitor);
        }

        public bool AreThereAdditionsUnderFolderPath(String parentFolderFullPath, IProgressMonitor monitor) //throws FileSystemException
        {
            return CurrentSyncCache.AreThereAdditionsUnderFolderPath(parentFolderFullPath, monitor);
        }

        /// <summary>
        /// Static, and calls SyncCache_Common directly instead of going through CurrentSyncCache,
        /// so logging never creates the singleton or a backend and ignores any replacement backend.
        /// </summary>
        public static void LOG(String msg, TRACING level)
        {
            SyncCache_Common.LOG(msg, level);
        }

        /// <summary>
        /// Re-initializes whichever backend is current, creating the default one first if none is
        /// set, rather than replacing the backend.
        /// </summary>
        public void TestClear()
        {
            CurrentSyncCache.Initialize();
        }

        /// <summary>
        /// Uses the same forwarding pattern as the rest of the class, so the result and any
        /// exception come from the current backend unchanged.
        /// </summary>
        public string[] GetTargetVersionableIdsForLocalChange(String path, IProgressMonitor monitor)
        {
            return CurrentSyncCache.GetTargetVersionableIdsForLocalChange(path, monitor);
        }
    }
}
