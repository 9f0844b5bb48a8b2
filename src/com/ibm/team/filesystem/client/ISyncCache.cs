/*
 * Declares the contract for a cache of synchronization state tied to a sandbox. It covers which
 * workspaces and components are loaded, which resources are ignored, and change-set data for
 * outgoing, incoming and unresolved changes. The copy file area can be set, reset or unset.
 * Refreshes are requested by passing JobKind values to ScheduleUpdate. Most query methods take an
 * IProgressMonitor and hand back their results through out parameters rather than return values. A
 * tracing-level enum and four delegates over project file lists are declared alongside.
 */
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.common;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.scm.common.wrappers;
using System;
using System.Collections.Generic;

namespace com.ibm.team.filesystem.client
{
    /// <summary>
    /// Each value names one category of cached data that ScheduleUpdate can be asked to refresh.
    /// </summary>
    public enum JobKind
    {
        SyncViewDTO,
        IgnoredResourcesDTO,
        LockedResourcesDTO,
        ChangeSetSyncDTO
    }

    public interface ISyncCache
    {
        SandboxWorkingCopy CurrentSandbox { get; }
        string Sandbox { get; }
        string GetCopyFileArea();

        void SetCurrentCopyFileArea(String copyFileArea, IProgressMonitor monitor);

        void ResetCurrentCopyFileArea(IProgressMonitor monitor);

        void UnsetCurrentCopyFileArea(IProgressMonitor monitor);

        string GetSyncViewDescription();

        bool IsComponentNotLocal(string componentId);

        bool IsIgnored(string resourcePath);

        string GetItemId(string workspaceId, string componentId, string path);

        string GetComponentName(string componentId);

        List<WorkspaceWrapper> GetLoadedWorkspaces();

        Dictionary<string, string> GetLoadedWorkspacesForComponent(string repositoryUrl, string componentItemId);

        bool IsLoadedComponent(string repositoryUrl, string workspaceItemId, string componentItemId);

        List<LoadedComponent> GetLoadedComponents();

        bool IsWorkspaceLoaded(String repositoryUrl, string workspaceItemId);

        bool IsWorkspacePartiallyLoaded(String repositoryUrl, string workspaceItemId, List<String> componentItemIds);

        /// <summary>
        /// Takes an array, so a single call can request refreshes of several JobKind categories at
        /// once.
        /// </summary>
        void ScheduleUpdate(JobKind[] kinds);

        SyncViewDTO GetSyncView();

        void RaiseSyncViewEvent();

        SyncInfo GetSyncStatus (string resourcePath);

        string GetSandboxSyncStatus();

        /// <summary>
        /// The versionables and versionableIds arrays are supplied together, and the matching sync
        /// records are returned through the out array.
        /// </summary>
        void GetChangesetDataForOutgoingFiles(String[] versionables, String[] versionableIds, out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor);

        void GetActiveChangesetDataForOutgoingFiles(String[] versionables, String[] versionableIds, out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor);

        void GetChangeSetDataForChangeSetIds(String[] changeSetItemIds, out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor);

        void GetChangesetDataForIncomingFiles(String[] versionables, String[] versionableIds, out IncomingFileSyncInformation[] fileSyncData, IProgressMonitor monitor);

        void GetChangesetDataForIncomingFilesByPath(IEnumerable<string> relativePaths, out IncomingFileSyncInformation[] fileSyncData, IProgressMonitor monitor);

        void GetIncomingBaselinesInformation(List<string> componentIds, out IncomingBaselineInformation[] baselineData, IProgressMonitor monitor);

        void Initialize();

        /// <summary>
        /// Sorts the given versionable ids into two out lists, one for local changes and one for
        /// conflict changes.
        /// </summary>
        void GetUnresolvedChangesDataById(IEnumerable<string> versionableIds, out List<string> bLocalChanges,
                                          out List<string> bConflictChanges, IProgressMonitor monitor);

        /// <summary>
        /// Looks up local changes by full local path, while the conflict lookup below takes
        /// relative paths.
        /// </summary>
        void GetUnresolvedLocalChangesDataByPath(IEnumerable<string> localFullPaths, out List<string> localChanges, IProgressMonitor monitor);

        void GetUnresolvedConflictChangesDataByPath(IEnumerable<string> relativePaths, out List<string> conflictChanges, IProgressMonitor monitor);

        void GetChangesetDataForOutgoingFilesByPath(IEnumerable<string> relativePaths, out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor);

        string[] GetTargetVersionableIdsForLocalChange(string path, IProgressMonitor monitor);

        bool AreThereAdditionsUnderFolderPath(string parentFolderFullPath, IProgressMonitor monitor);

        bool AnyWorkspaceHasCurrentFlowTarget(string sandboxPath, IProgressMonitor monitor);
    }

    public enum TRACING { none, events, all };
}

namespace com.ibm.team.filesystem.client.dilemma
{
    /// <summary>
    /// Unlike the other three delegates, which return nothing, this one returns a list built from
    /// the file list it receives.
    /// </summary>
    public delegate IList<string> FilterProjectsDelegate(IList<string> fileList);
    public delegate void ReloadProjectsDelegate(IList<string> projectFileList);
    public delegate void ShareProjectsDelegate(IList<string> fileList);
    public delegate void UnloadProjectsDelegate(IList<string> projectFileList);
}
