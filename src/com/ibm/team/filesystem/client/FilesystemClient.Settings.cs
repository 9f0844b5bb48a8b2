/*
 * Reads and updates state held by the filesystem service through the REST client from
 * FSServiceInterfaceManager. It can tell whether a path is the root of one of a sandbox's shares,
 * list the team repositories the service knows, pick which client-side repositories to log out of,
 * and read or write the sync view filter settings. Each service call starts a progress monitor
 * with a fixed amount of work and hands sub-monitors to the client lookup and to the request. Done
 * is called in a finally block, so the monitor is closed even when the call throws. The nested
 * types are plain data holders plus an enum of sync states.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.io;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.ui.util;
using com.ibm.team.repository.client.internalimpl;
using com.ibm.team.repository.common;

namespace com.ibm.team.filesystem.client
{
    public partial class FilesystemClient
    {
        /// <summary>
        /// Returns true when resilientPath, made relative to sandbox, equals the path of one of the
        /// sandbox's shares, compared in resilient form. On a match, loadedAsAnotherName is set
        /// from that share; the first matching share wins.
        /// </summary>
        public bool IsTopLevelFolder(string sandbox, string resilientPath, out bool loadedAsAnotherName, IProgressMonitor monitor)
        {
            // The out parameter gets a value before any service call, so it is set on every normal
            // return.
            loadedAsAnotherName = false;
            monitor = ProgressMonitorUtil.BeginWork(monitor, CommonMessages.OPERATION_PROGRESS_MESSAGE, 10);
            ParmsGetShares parms = new ParmsGetShares();
            parms.sandboxPath = sandbox;
            try
            {
                IFilesystemRestClient fsClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                ShareDTO[] shares = fsClient.getShares(parms, new SubProgressMonitor(monitor, 8));
                if (shares != null && shares.Length != 0)
                {
                    foreach (ShareDTO share in shares)
                    {
                        string sharePath = com.ibm.team.foundation.dtos.PathUtil.GetResourcePath(share.Path);
                        // The relative form of the queried path is compared against share paths,
                        // because the service reports share paths relative to the sandbox.
                        string relativePath = ResilientPath.GetResilientPath(ResilientPath.GetRelativePath(resilientPath, sandbox));
                        if (ResilientPath.Equals(ResilientPath.GetResilientPath(sharePath), relativePath))
                        {
                            loadedAsAnotherName = share.IsLoadedWithAnotherName;
                            return true;
                        }
                    }
                }
                // A null share array, an empty one, or no matching share all give false.
                return false;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Maps each repository id the service reports to the client's ITeamRepository for that id.
        /// Ids the client does not know are skipped, so the result can be shorter than the
        /// service's list or empty.
        /// </summary>
        public List<ITeamRepository> GetKnownRepositories(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, CommonMessages.OPERATION_PROGRESS_MESSAGE, 10);
            try
            {
                List<ITeamRepository> repositories = new List<ITeamRepository>();
                IFilesystemRestClient fsClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                TeamRepositoriesDTO teamRepositories = fsClient.getTeamRepositories(new SubProgressMonitor(monitor, 5));
                // Only the Repositories array is checked for null. The returned
                // TeamRepositoriesDTO itself is used directly.
                if (teamRepositories.Repositories != null && teamRepositories.Repositories.Length != 0)
                {
                    foreach (TeamRepositoryDTO repositoryDTO in teamRepositories.Repositories)
                    {
                        ITeamRepository repository = TeamRepositoryClient.DefaultInstance.GetTeamRepositoryById(repositoryDTO.RepositoryId);
                        if (repository != null)
                            repositories.Add(repository);
                    }
                }
                return repositories;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Compares the client's repositories with the service's view. A client repository is
        /// chosen if the service does not report it, or if the client says it is LoggedIn while the
        /// service says it is not. Example: client has A (LoggedIn) and B (LoggedOut), and the
        /// service reports only A with StateLoggedIn false; both A and B are chosen.
        /// </summary>
        public List<ITeamRepository> GetRepositoriesToLogoutFrom(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, CommonMessages.OPERATION_PROGRESS_MESSAGE, 10);
            try
            {
                ITeamRepository[] clientRepositories = TeamRepositoryClient.DefaultInstance.GetTeamRepositories();
                List<ITeamRepository> repositoriesToLogout = new List<ITeamRepository>();
                IFilesystemRestClient fsClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                TeamRepositoriesDTO teamRepositories = fsClient.getTeamRepositories(new SubProgressMonitor(monitor, 5));
                if (clientRepositories != null && clientRepositories.Length != 0)
                {
                    foreach (ITeamRepository repository in clientRepositories)
                    {
                        // When the service reports no repositories at all, only client
                        // repositories in LoggedIn state are chosen. Logged-out ones are left
                        // alone.
                        if (teamRepositories.Repositories != null && teamRepositories.Repositories.Length != 0)
                        {
                            bool loggedOutOnService = false;
                            bool found = false;
                            foreach (TeamRepositoryDTO repositoryDTO in teamRepositories.Repositories)
                            {
                                if (repositoryDTO.RepositoryId.Equals(repository.RepositoryId))
                                {
                                    found = true;
                                    if (repository.State == TeamRepositoryState.LoggedIn && !repositoryDTO.StateLoggedIn)
                                        loggedOutOnService = true;
                                    // Ids are expected to be unique in the service list, so the
                                    // search stops at the first match.
                                    break;
                                }
                            }
                            if (!found || loggedOutOnService)
                                repositoriesToLogout.Add(repository);
                        }
                        else if (repository.State == TeamRepositoryState.LoggedIn)
                        {
                            repositoriesToLogout.Add(repository);
                        }
                    }
                }
                return repositoriesToLogout;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Splits completeList into consecutive chunks of at most size items, in order, and empties
        /// completeList as it goes. Example: 5 items with size 2 gives chunks of 2, 2 and 1. Size
        /// must be at least 1; with 0, each pass takes no items and the list never shrinks.
        /// </summary>
        public static List<List<T>> GetSmallLists<T>(List<T> completeList, int size)
        {
            List<List<T>> smallLists = new List<List<T>>();
            while (completeList.Count > 0)
            {
                int count = completeList.Count > size ? size : completeList.Count;
                smallLists.Add(completeList.GetRange(0, count));
                completeList.RemoveRange(0, count);
            }
            return smallLists;
        }

        public void PostSyncViewFilters(bool hideEmptyBaselines, int maxchangesInChangesets, bool showAllFlowTargets, IProgressMonitor monitor)
        {
            try
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.PostSyncViewFilters, 10);
                IFilesystemRestClient fsClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                ParmsSyncViewFilters parms = new ParmsSyncViewFilters();
                parms.allFlowTargets = showAllFlowTargets;
                // The service stores the positive form, so hideEmptyBaselines is inverted into
                // showAllBaselines. GetSyncViewFilters inverts it back.
                parms.showAllBaselines = !hideEmptyBaselines;
                parms.maxNumberChangesShownInChangeSet = maxchangesInChangesets;
                fsClient.postSyncViewFilters(parms, new SubProgressMonitor(monitor, 6));
            }
            finally
            {
                // The last unit of the 10 is reported here, whether the post succeeded or threw.
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Fills all three outputs from one getSyncViewFilters call, applying the mapping that
        /// PostSyncViewFilters reverses.
        /// </summary>
        public void GetSyncViewFilters(out bool hideEmptyBaselines, out int maxchangesInChangesets, out bool showAllFlowTargets, IProgressMonitor monitor)
        {
            try
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.GetSyncViewFilters, 10);
                IFilesystemRestClient fsClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                SyncViewFiltersDTO filters = fsClient.getSyncViewFilters(new SubProgressMonitor(monitor, 6));
                hideEmptyBaselines = !filters.ShowAllBaselines;
                maxchangesInChangesets = filters.MaxNumberChangesShownInChangeSet;
                showAllFlowTargets = filters.AllFlowTargets;
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Changes only the change count. It reads the current filters first and posts them back
        /// with the new count, so the other two settings keep their values.
        /// </summary>
        public void SetMaxChangesInChangesets(int maxchangesInChangesets, IProgressMonitor monitor)
        {
            try
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.Setting_Max_Changes, 15);
                monitor.Worked(2);
                bool hideEmptyBaselines, showAllFlowTargets;
                int currentMaxChanges;
                // The count read here is discarded. This call exists only to keep the other two
                // settings.
                GetSyncViewFilters(out hideEmptyBaselines, out currentMaxChanges, out showAllFlowTargets, new SubProgressMonitor(monitor, 5));
                PostSyncViewFilters(hideEmptyBaselines, maxchangesInChangesets, showAllFlowTargets, new SubProgressMonitor(monitor, 7));
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Fetches the whole filter set and returns only the maximum number of changes shown per
        /// change set.
        /// </summary>
        public int GetMaxChangesInChangesets(IProgressMonitor monitor)
        {
            try
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.GettingMaxChangesInChangeset, 10);
                monitor.Worked(2);
                IFilesystemRestClient fsClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                SyncViewFiltersDTO filters = fsClient.getSyncViewFilters(new SubProgressMonitor(monitor, 6));
                return filters.MaxNumberChangesShownInChangeSet;
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Names folders in a component either by folder item ids or by one versionable item plus a
        /// relative path. Properties are set only through the constructors.
        /// </summary>
        public class FoldersInComponent
        {
            public FoldersInComponent(string componentItemId)
            {
                ComponentItemId = componentItemId;
            }

            public FoldersInComponent(string componentItemId, string[] folderItemIds) : this(componentItemId)
            {
                FolderItemIds = folderItemIds;
            }

            /// <summary>
            /// A root folder id is passed through as a versionable whose type is the literal
            /// "folder".
            /// </summary>
            public FoldersInComponent(string componentItemId, string rootFolderId, string relativePath) : this(componentItemId, rootFolderId, "folder", relativePath)
            {
            }

            public FoldersInComponent(string componentItemId, string versionableItemId, string versionableItemType, string relativePath) : this(componentItemId)
            {
                VersionableItemId = versionableItemId;
                VersionableItemType = versionableItemType;
                // A non-empty relativePath is split into its directory part and final name, as
                // ResilientPath computes them. A null or empty path leaves RelativePath and
                // AlternativeName null.
                if (!string.IsNullOrEmpty(relativePath))
                {
                    RelativePath = ResilientPath.GetDirectoryName(relativePath);
                    AlternativeName = ResilientPath.GetFileName(relativePath);
                }
            }

            public string ComponentItemId { get; private set; }
            public string[] FolderItemIds { get; private set; }
            public string RelativePath { get; private set; }
            public string VersionableItemId { get; private set; }
            public string VersionableItemType { get; private set; }
            public string AlternativeName { get; private set; }
        }

        /// <summary>
        /// Holds the repository URI, workspace, component, versionable id and versionable type as
        /// one settable group.
        /// </summary>
        public class VersionableSearchTuple
        {
            public string RepositoryUri { get; set; }
            public string WorkspaceId { get; set; }
            public string ComponentId { get; set; }
            public string VersionableId { get; set; }
            public string VersionableType { get; set; }

            public VersionableSearchTuple(string repositoryUri, string workspaceId, string componentId, string versionableId, string versionableType)
            {
                RepositoryUri = repositoryUri;
                WorkspaceId = workspaceId;
                ComponentId = componentId;
                VersionableId = versionableId;
                VersionableType = versionableType;
            }
        }

        /// <summary>
        /// Pairs a versionable id with a full path. Both start null and are set after construction.
        /// </summary>
        public class VersionableFullPath
        {
            public string VersionableId { get; set; }
            public string FullPath { get; set; }

            public VersionableFullPath()
            {
            }
        }

        /// <summary>
        /// Each member has an explicit integer, so the numeric values stay fixed if members are
        /// reordered.
        /// </summary>
        public enum SyncStatus
        {
            Unresolved = 0,
            Conflict = 1,
            Outgoing = 2,
            Incoming = 3,
            Suspended = 4,
        }
    }
}
