/*
 * Keeps a client-side cache of the current contributor's workspaces per repository, of the
 * components in each workspace, and of per-repository ComponentFolderData. The Get methods return
 * cached lists and fall back to Fetch methods, which load from FilesystemClient.DefaultInstance
 * and store the result. The Refresh methods drop cached entries first so that the Fetch call
 * stores fresh data. The Remove, Add and Update methods change the cached lists in place and make
 * no server call. The two list dictionaries are changed under instanceLock, and callers get the
 * cached list objects themselves, not copies.
 */
using System.Collections.Generic;
using System.Diagnostics;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.client;
using com.ibm.team.repository.common;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.scm.client;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.client.registry
{
    /// <summary>
    /// Workspace lists are keyed by repository URI (workspaceListByRepository) and component lists
    /// by workspace item id. A workspace's components are only reachable through its item id, so
    /// removing a workspace or a whole repository also calls RemoveAllComponentsFromWorkspace for
    /// each affected workspace to drop its component list.
    /// </summary>
    class MyWorkspacesData
    {
        // Members
        private Dictionary<string, List<com.ibm.team.scm.common.WorkspaceWorkingCopy>> workspaceListByRepository = new Dictionary<string, List<com.ibm.team.scm.common.WorkspaceWorkingCopy>>();
        /// <summary>
        /// Maps a workspace DTO ItemId to its component list. The stored list is the same object
        /// the caller passed in or got back, so later AddRange or Remove calls here also change
        /// that caller's list.
        /// </summary>
        private Dictionary<string, List<com.ibm.team.scm.common.ComponentWorkingCopy>> componentListByWorkspace = new Dictionary<string, List<com.ibm.team.scm.common.ComponentWorkingCopy>>();
        /// <summary>
        /// Maps repository URI to that repository's ComponentFolderData. Entries are created in the
        /// constructor, on refresh, or lazily by GetFolderDataForRepository. No access to this
        /// dictionary takes instanceLock.
        /// </summary>
        private Dictionary<string, ComponentFolderData> folderData = new Dictionary<string, ComponentFolderData>();
        /// <summary>
        /// Guards workspaceListByRepository and componentListByWorkspace. Methods that hold it call
        /// other locking methods, which works because C# lock is reentrant on the same thread.
        /// </summary>
        private object instanceLock = new object();
        /// <summary>
        /// Used to list repositories in the constructor and in RefreshWorkspaces. Other methods
        /// call TeamPlatform.GetTeamRepositoryClient() directly to get the logged-in contributor.
        /// </summary>
        private ITeamRepositoryClient repositoryClient = TeamPlatform.GetTeamRepositoryClient();
        private ScmClient scmClient = ScmClient.DefaultInstance;

        // Constructors
        internal MyWorkspacesData(IProgressMonitor monitor)
        {

            // Copies the repository collection into a list, so that its Count can size the monitor
            // at one unit per repository.
            List<ITeamRepository> activeRepositories = new List<ITeamRepository>(repositoryClient.GetTeamRepositories());
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_workspaces, activeRepositories.Count);
            foreach (ITeamRepository repository in activeRepositories)
            {
                // Only active repositories get folder data, because a logged-in contributor is
                // needed to build it.
                if (repository.State == TeamRepositoryState.Active)
                {
                    Contributor contributor = TeamPlatform.GetTeamRepositoryClient().GetCurrentLoggedInContributor(repository);
                    // Uses Add rather than the indexer, so two repositories reporting the same URI
                    // would throw ArgumentException here.
                    folderData.Add(repository.ConnectionInfo.RepositoryURI, new ComponentFolderData(repository, contributor));
                }
                else
                {
                    // Inactive repositories advance the monitor by one unit each, while active
                    // ones only register folder data.
                    monitor.Worked(1);
                }
            }
            ProgressMonitorUtil.Done(monitor);
        }

        // Methods

        public void SetAllComponentsForWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace, List<com.ibm.team.scm.common.ComponentWorkingCopy> compList)
        {
            // Removes and re-adds under a single lock, so no other thread sees the workspace
            // without a component list in between.
            lock (instanceLock)
            {
                // Removing first is what lets the following Add succeed. Dictionary.Add throws if
                // the item id is already a key.
                RemoveAllComponentsFromWorkspace(workspace);
                componentListByWorkspace.Add(workspace.DTO.ItemId, compList);
            }
        }

        /// <summary>
        /// Appends to the cached list only. If the workspace has no cached list yet, the call does
        /// nothing, so the next GetComponentList still fetches from the server.
        /// </summary>
        internal void AddComponentsForWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace, List<com.ibm.team.scm.common.ComponentWorkingCopy> compList)
        {
            lock (instanceLock)
            {
                if (componentListByWorkspace.ContainsKey(workspace.DTO.ItemId))
                {
                    List<com.ibm.team.scm.common.ComponentWorkingCopy> components = componentListByWorkspace[workspace.DTO.ItemId];
                    components.AddRange(compList);
                }
            }
        }

        /// <summary>
        /// Replaces components that have the same ItemId and appends any new ones. The workspace
        /// must already have a cached list, because the indexer that follows throws
        /// KeyNotFoundException otherwise.
        /// </summary>
        internal void SetComponentsForWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace, List<com.ibm.team.scm.common.ComponentWorkingCopy> compList)
        {
            lock (instanceLock)
            {
                RemoveComponentsFromWorkspace(workspace, compList);
                // Example: cached [A, B] with compList [B'] gives [A] after the removal, then [A,
                // B'] after AddRange.
                List<com.ibm.team.scm.common.ComponentWorkingCopy> components = componentListByWorkspace[workspace.DTO.ItemId];
                components.AddRange(compList);
            }
        }

        /// <summary>
        /// Updates components only in workspaces whose component lists are already cached, and only
        /// components those workspaces already contain. For a workspace holding A and B with
        /// compList [B', C], newList becomes [B'], so the workspace ends with A and B' and C is not
        /// added.
        /// </summary>
        public void UpdateComponentsInAllWorkspaces(List<com.ibm.team.scm.common.ComponentWorkingCopy> compList)
        {
            lock (instanceLock)
            {
                // for all known workspaces
                ICollection<string> keys = workspaceListByRepository.Keys;
                // Walks workspaces through the repository map, so a component list cached for a
                // workspace that is not in any repository list is left unchanged.
                foreach (string key in keys)
                {
                    List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList = workspaceListByRepository[key];
                    foreach (com.ibm.team.scm.common.WorkspaceWorkingCopy ws in wsList)
                    {
                        // if we have a component list for the ws
                        if (componentListByWorkspace.ContainsKey(ws.DTO.ItemId))
                        {
                            // update the matching components
                            List<com.ibm.team.scm.common.ComponentWorkingCopy> components = componentListByWorkspace[ws.DTO.ItemId];
                            // Collects the replacement objects from compList, not from the cached
                            // list, so the new data takes the place of the old entries.
                            List<com.ibm.team.scm.common.ComponentWorkingCopy> newList = new List<com.ibm.team.scm.common.ComponentWorkingCopy>();
                            foreach (com.ibm.team.scm.common.ComponentWorkingCopy newComp in compList)
                            {
                                foreach (com.ibm.team.scm.common.ComponentWorkingCopy comp in components)
                                {
                                    // Matching is by ItemId only. The inner break stops at the
                                    // first match, so each incoming component is added at most
                                    // once per workspace.
                                    if (comp.ItemId.Equals(newComp.ItemId))
                                    {
                                        newList.Add(newComp);
                                        break;
                                    }
                                }
                            }
                            // SetComponentsForWorkspace takes instanceLock again, which is allowed
                            // because this thread already holds it.
                            SetComponentsForWorkspace(ws, newList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds working copies from the server's component DTOs and returns them. It caches them
        /// only if no list exists yet for the workspace, so an existing cached list wins and the
        /// returned list is then not the cached one. RefreshComponentsForWorkspace removes the
        /// entry first so that the fresh list is stored.
        /// </summary>
        public List<com.ibm.team.scm.common.ComponentWorkingCopy> FetchComponentsForWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy wsObj, ITeamRepository repository, IProgressMonitor thisMonitor)
        {
            // Sizes the monitor at 120 units. This method reports 10 before the server call, 75
            // through the sub-monitor, and 10 in the finally block.
            thisMonitor = ProgressMonitorUtil.BeginWork(thisMonitor, string.Format(FilesystemClientResources.FilesystemClient_operation_fetching_components, wsObj.DTO.Name), 120);
            try
            {
                thisMonitor.Worked(10);
                List<com.ibm.team.scm.common.ComponentWorkingCopy> compList = new List<com.ibm.team.scm.common.ComponentWorkingCopy>();
                // The server call runs outside instanceLock. The lock is taken only around the
                // cache insert that follows.
                List<com.ibm.team.filesystem.rest.client.core.WorkspaceComponentDTO> result = FilesystemClient.DefaultInstance.RefreshComponentsForWorkspace(repository, wsObj.DTO.ItemId, new SubProgressMonitor(thisMonitor, 75));
                foreach (com.ibm.team.filesystem.rest.client.core.WorkspaceComponentDTO item in result)
                {
                    com.ibm.team.filesystem.rest.client.core.BaselineDTO latestBaseline = item.Baseline;
                    // Components without baseline data are skipped with a trace warning, so the
                    // returned list can be shorter than the server result.
                    if (latestBaseline != null)
                    {
                        com.ibm.team.scm.common.ComponentWorkingCopy compObj = new com.ibm.team.scm.common.ComponentWorkingCopy(
                            item.ItemId,
                            item.Name,
                            wsObj.DTO,
                            repository,
                            item.Owner.ItemId,
                            latestBaseline.Id,
                            latestBaseline.Name,
                            new com.ibm.team.scm.common.SourceArtifactVisibility(item.ReadScope.ReadScope, item.ReadScope.DefersTo == null ? null : item.ReadScope.DefersTo.ItemId)
                        );
                        compList.Add(compObj);
                    }
                    else
                    {
                        RTCTrace.Msg(TraceLevel.Warning, "Null baseline info for component " + item.Name);
                    }
                }
                lock (instanceLock)
                {
                    // Checked under the lock because another thread may have cached a list for
                    // this workspace while the server call ran.
                    if (!componentListByWorkspace.ContainsKey(wsObj.DTO.ItemId))
                    {
                        componentListByWorkspace.Add(wsObj.DTO.ItemId, compList);
                    }
                }
                return compList;
            }
            catch (System.Exception e)
            {
                RTCTrace.Msg(TraceLevel.Warning, e);
                // Rethrows after tracing so callers still see the failure. The finally block still
                // completes the monitor.
                throw;
            }
            finally
            {
                thisMonitor.Worked(10);
                thisMonitor.Done();
            }
        }

        /// <summary>
        /// Returns the removed cached list, or a new empty list when nothing was cached. Callers
        /// can therefore use the result without a null check.
        /// </summary>
        public List<com.ibm.team.scm.common.ComponentWorkingCopy> RemoveAllComponentsFromWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy wsObj)
        {
            lock (instanceLock)
            {
                if (componentListByWorkspace.ContainsKey(wsObj.DTO.ItemId))
                {
                    List<com.ibm.team.scm.common.ComponentWorkingCopy> compList = componentListByWorkspace[wsObj.DTO.ItemId];
                    componentListByWorkspace.Remove(wsObj.DTO.ItemId);
                    return compList;
                }
            }
            return new List<com.ibm.team.scm.common.ComponentWorkingCopy>();
        }

        /// <summary>
        /// Removes cached components whose ItemId matches any entry in components. Matches are
        /// gathered first and removed in a second loop, because removing from a List while
        /// enumerating it with foreach throws InvalidOperationException. The call does nothing if
        /// the workspace has no cached list.
        /// </summary>
        public void RemoveComponentsFromWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy wsObj, List<com.ibm.team.scm.common.ComponentWorkingCopy> components)
        {
            lock (instanceLock)
            {
                List<com.ibm.team.scm.common.ComponentWorkingCopy> compList = null;
                List<com.ibm.team.scm.common.ComponentWorkingCopy> componentsToRemove = new List<com.ibm.team.scm.common.ComponentWorkingCopy>();
                if (componentListByWorkspace.ContainsKey(wsObj.DTO.ItemId))
                {
                    compList = componentListByWorkspace[wsObj.DTO.ItemId];
                    foreach (com.ibm.team.scm.common.ComponentWorkingCopy comp in compList)
                    {
                        foreach (com.ibm.team.scm.common.ComponentWorkingCopy purgedComp in components)
                        {
                            // Only the first matching entry in components counts. If the cached
                            // list holds two entries with the same ItemId, both are collected,
                            // because the outer loop visits each one.
                            if (purgedComp.ItemId.Equals(comp.ItemId))
                            {
                                componentsToRemove.Add(comp);
                                break;
                            }
                        }
                    }
                    foreach (com.ibm.team.scm.common.ComponentWorkingCopy comp in componentsToRemove)
                    {
                        compList.Remove(comp);
                    }
                }
            }

        }

        /// <summary>
        /// Works the same way as the working-copy overload, but is given bare item id strings
        /// compared against each cached component's ItemId.
        /// </summary>
        public void RemoveComponentsFromWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy wsObj, List<string> components)
        {
            lock (instanceLock)
            {
                List<com.ibm.team.scm.common.ComponentWorkingCopy> compList = null;
                List<com.ibm.team.scm.common.ComponentWorkingCopy> componentsToRemove = new List<com.ibm.team.scm.common.ComponentWorkingCopy>();
                if (componentListByWorkspace.ContainsKey(wsObj.DTO.ItemId))
                {
                    compList = componentListByWorkspace[wsObj.DTO.ItemId];
                    foreach (com.ibm.team.scm.common.ComponentWorkingCopy comp in compList)
                    {
                        foreach (string purgedComp in components)
                        {
                            if (purgedComp.Equals(comp.ItemId))
                            {
                                componentsToRemove.Add(comp);
                                break;
                            }
                        }
                    }
                    foreach (com.ibm.team.scm.common.ComponentWorkingCopy comp in componentsToRemove)
                    {
                        compList.Remove(comp);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached list itself, so callers share it with the cache. On a miss it fetches
        /// from the workspace's Parent repository while holding instanceLock, so other cache users
        /// wait for the server round trip.
        /// </summary>
        public List<com.ibm.team.scm.common.ComponentWorkingCopy> GetComponentList(com.ibm.team.scm.common.WorkspaceWorkingCopy wsObj, IProgressMonitor monitor)
        {
            List<com.ibm.team.scm.common.ComponentWorkingCopy> compList = null;
            lock (instanceLock)
            {
                if (componentListByWorkspace.ContainsKey(wsObj.DTO.ItemId))
                {
                    compList = componentListByWorkspace[wsObj.DTO.ItemId];
                    // Completes the monitor on a cache hit as well, so callers see the operation
                    // finish.
                    ProgressMonitorUtil.Done(monitor);
                    return compList;
                }
                return FetchComponentsForWorkspace(wsObj, wsObj.Parent, monitor);
            }
        }

        /// <summary>
        /// Reads the repository map without taking instanceLock. A cache miss leads to a full fetch
        /// of that repository's workspaces, without fetching their components.
        /// </summary>
        public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> GetWorkspacesForRepository(ITeamRepository repository, IProgressMonitor monitor)
        {
            if (workspaceListByRepository.ContainsKey(repository.ConnectionInfo.RepositoryURI))
            {
                return workspaceListByRepository[repository.ConnectionInfo.RepositoryURI];
            }
            return FetchWorkspacesForRepository(repository, false, monitor);
        }

        /// <summary>
        /// Does a linear scan by item id and returns null when the repository has no cached list or
        /// no workspace in it matches. It never contacts the server.
        /// </summary>
        public com.ibm.team.scm.common.WorkspaceWorkingCopy GetWorkspaceWorkingCopy(ITeamRepository repository, com.ibm.team.scm.Workspace workspace)
        {
            if (workspaceListByRepository.ContainsKey(repository.ConnectionInfo.RepositoryURI))
            {
                List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList = workspaceListByRepository[repository.ConnectionInfo.RepositoryURI];
                foreach (com.ibm.team.scm.common.WorkspaceWorkingCopy ws in wsList)
                {
                    if (ws.DTO.ItemId.Equals(workspace.ItemId))
                    {
                        return ws;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as the overload above, but given the workspace item id directly.
        /// </summary>
        public com.ibm.team.scm.common.WorkspaceWorkingCopy GetWorkspaceWorkingCopy(ITeamRepository repository, string workspaceId)
        {
            if (workspaceListByRepository.ContainsKey(repository.ConnectionInfo.RepositoryURI))
            {
                List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList = workspaceListByRepository[repository.ConnectionInfo.RepositoryURI];
                foreach (com.ibm.team.scm.common.WorkspaceWorkingCopy ws in wsList)
                {
                    if (ws.DTO.ItemId.Equals(workspaceId))
                    {
                        return ws;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Re-fetches the workspace lists of every active repository and returns them all combined.
        /// The monitor is sized at the repository count plus 10: 5 up front, one unit per
        /// repository, and 5 at the end. For example, three repositories give 13 units.
        /// </summary>
        public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> RefreshWorkspaces(IProgressMonitor thisMonitor)
        {
            List<ITeamRepository> activeRepositories = new List<ITeamRepository>(repositoryClient.GetTeamRepositories());
            thisMonitor = ProgressMonitorUtil.BeginWork(thisMonitor, FilesystemClientResources.FilesystemClient_operation_refreshing_workspaces, activeRepositories.Count + 10);
            try
            {
                thisMonitor.Worked(5);
                List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
                // With no repositories the loop is skipped and an empty list is returned, while
                // the finally block still completes the monitor.
                if (activeRepositories.Count!=0)
                {
                    foreach (ITeamRepository repository in activeRepositories)
                    {
                        if (repository.State == TeamRepositoryState.Active)
                        {
                            Contributor contributor = TeamPlatform.GetTeamRepositoryClient().GetCurrentLoggedInContributor(repository);
                            // Creates folder data only for repositories that have none yet, so
                            // folder data built earlier is kept.
                            if (!folderData.ContainsKey(repository.ConnectionInfo.RepositoryURI))
                            {
                                folderData.Add(repository.ConnectionInfo.RepositoryURI, new ComponentFolderData(repository, contributor));
                            }
                            // Passing false means only the workspace list is reloaded. Component
                            // lists of these workspaces are cleared by the fetch and are reloaded
                            // lazily by GetComponentList.
                            wsList.AddRange(FetchWorkspacesForRepository(repository, false, new SubProgressMonitor(thisMonitor, 1)));
                        }
                        else
                        {
                            thisMonitor.Worked(1);
                        }
                    }
                }
                return wsList;
            }
            finally
            {
                thisMonitor.Worked(5);
                thisMonitor.Done();
            }
        }

        /// <summary>
        /// Does the same as RefreshWorkspaces for a single repository. An inactive repository
        /// yields an empty list and leaves its cached entries unchanged.
        /// </summary>
        public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> RefreshWorkspacesForRepository(ITeamRepository repository, IProgressMonitor thisMonitor)
        {
            thisMonitor = ProgressMonitorUtil.BeginWork(thisMonitor, FilesystemClientResources.FilesystemClient_operation_refreshing_workspaces, 10);
            try
            {
                thisMonitor.Worked(5);
                List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
                if (repository.State == TeamRepositoryState.Active)
                {
                    Contributor contributor = TeamPlatform.GetTeamRepositoryClient().GetCurrentLoggedInContributor(repository);
                    if (!folderData.ContainsKey(repository.ConnectionInfo.RepositoryURI))
                    {
                        folderData.Add(repository.ConnectionInfo.RepositoryURI, new ComponentFolderData(repository, contributor));
                    }
                    // Gives the fetch an 8-unit sub-monitor out of the 10 units allotted here.
                    wsList.AddRange(FetchWorkspacesForRepository(repository, false, new SubProgressMonitor(thisMonitor, 8)));
                }
                else
                {
                    thisMonitor.Worked(1);
                }
                return wsList;
            }
            finally
            {
                thisMonitor.Worked(5);
                thisMonitor.Done();
            }
        }

        /// <summary>
        /// Drops the workspace's cached component list before fetching. This ensures that
        /// FetchComponentsForWorkspace stores the fresh list instead of keeping the old one.
        /// </summary>
        public List<com.ibm.team.scm.common.ComponentWorkingCopy> RefreshComponentsForWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace, IProgressMonitor thisMonitor)
        {
            thisMonitor = ProgressMonitorUtil.BeginWork(thisMonitor, FilesystemClientResources.FilesystemClient_operation_refreshing_workspace, 100);
            try
            {
                thisMonitor.Worked(10);
                RemoveAllComponentsFromWorkspace(workspace);
                return FetchComponentsForWorkspace(workspace, workspace.Parent, new SubProgressMonitor(thisMonitor, 80));
            }
            finally
            {
                thisMonitor.Worked(10);
                thisMonitor.Done();
            }
        }

        /// <summary>
        /// Loads a single workspace from the server and merges it into the cache through
        /// UpdateWorkspace. It returns the cached object when one exists, so references held
        /// elsewhere see the new data.
        /// </summary>
        public com.ibm.team.scm.common.WorkspaceWorkingCopy RefreshWorkspace(ITeamRepository repository, string workspaceId, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_workspaces, 100);
            monitor.Worked(10);
            try
            {
                // The monitor reports 10 units before this call and gives 95 to this sub-monitor.
                com.ibm.team.scm.common.WorkspaceWorkingCopy ws = FilesystemClient.DefaultInstance.GetWorkspace(repository, workspaceId, true, new SubProgressMonitor(monitor, 95));
                return UpdateWorkspace(ws);
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Clears the repository's cached workspaces and their component lists first, then loads
        /// the contributor's workspaces and stores them as the repository's list. When
        /// fetchChildren is true, each workspace's components are fetched and cached too. The
        /// monitor spends 10, 50, 30 and 10 of its 100 units.
        /// </summary>
        public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> FetchWorkspacesForRepository(ITeamRepository repository, bool fetchChildren, IProgressMonitor thisMonitor)
        {
            thisMonitor = ProgressMonitorUtil.BeginWork(thisMonitor, FilesystemClientResources.FilesystemClient_operation_fetching_workspaces, 100);
            // Runs before the server call, so if the call throws, the repository is left with no
            // cached workspaces and no component lists for them.
            RemoveWorkspacesForRepository(repository);
            thisMonitor.Worked(10);
            List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
            try
            {
                wsList = FilesystemClient.DefaultInstance.GetCurrentContributorWorkspaces(repository, new SubProgressMonitor(thisMonitor, 50));
                thisMonitor.Subtask = FilesystemClientResources.FilesystemClient_operation_fetching_components;
                SubProgressMonitor componentMonitor = new SubProgressMonitor(thisMonitor, 30);
                // The component sub-monitor gets one unit per workspace. When fetchChildren is
                // false, it is begun and completed without any work being reported.
                if (wsList.Count != 0)
                {
                    componentMonitor.BeginWork(string.Empty, wsList.Count);
                    foreach (com.ibm.team.scm.common.WorkspaceWorkingCopy ws in wsList)
                    {
                        if (fetchChildren)
                        {
                            FetchComponentsForWorkspace(ws, repository, new SubProgressMonitor(componentMonitor, 1));
                        }
                    }
                    componentMonitor.Done();
                }
                lock (instanceLock)
                {
                    // The entry is removed again here because another thread may have added the
                    // repository after the earlier removal. Plain Add would then throw.
                    if (workspaceListByRepository.ContainsKey(repository.ConnectionInfo.RepositoryURI))
                    {
                        workspaceListByRepository.Remove(repository.ConnectionInfo.RepositoryURI);
                    }
                    workspaceListByRepository.Add(repository.ConnectionInfo.RepositoryURI, wsList);
                }
            }
            catch (System.Exception e)
            {
                RTCTrace.Msg(TraceLevel.Warning, e.ToString());
                throw;
            }
            finally
            {
                thisMonitor.Worked(10);
                thisMonitor.Done();
            }
            return wsList;
        }

        /// <summary>
        /// Returns the repository's previously cached workspace list, or a new empty list if none
        /// was cached. The existence check and read happen outside instanceLock. Only the removal
        /// of component lists and of the map entry is locked.
        /// </summary>
        public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> RemoveWorkspacesForRepository(ITeamRepository repository)
        {
            List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
            if (workspaceListByRepository.ContainsKey(repository.ConnectionInfo.RepositoryURI))
            {
                wsList = workspaceListByRepository[repository.ConnectionInfo.RepositoryURI];
                try
                {
                    lock (instanceLock)
                    {
                        // The component lists are dropped before the map entry, because afterwards
                        // the workspaces could no longer be found to reach their item ids.
                        foreach (com.ibm.team.scm.common.WorkspaceWorkingCopy ws in wsList)
                        {
                            RemoveAllComponentsFromWorkspace(ws);
                        }
                        workspaceListByRepository.Remove(repository.ConnectionInfo.RepositoryURI);
                    }
                }
                catch (TeamRepositoryException e)
                {
                    RTCTrace.Msg(TraceLevel.Warning, e.ToString());
                }
            }
            return wsList;
        }

        /// <summary>
        /// Removes the first workspace in wsList whose item id matches. Removal happens after the
        /// loop, because changing the list inside foreach would throw.
        /// </summary>
        private void RemoveWorkspace(List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList, com.ibm.team.scm.common.WorkspaceWorkingCopy workspace)
        {
            com.ibm.team.scm.common.WorkspaceWorkingCopy purgedWs = null;
            foreach (com.ibm.team.scm.common.WorkspaceWorkingCopy ws in wsList)
            {
                if (ws.DTO.ItemId.Equals(workspace.DTO.ItemId))
                {
                    purgedWs = ws;
                    break;
                }
            }
            if (purgedWs != null)
            {
                wsList.Remove(purgedWs);
            }
        }

        /// <summary>
        /// Takes instanceLock separately for each workspace. A TeamRepositoryException is traced
        /// and stops the loop, so the workspaces after it are left in the cache.
        /// </summary>
        public void RemoveWorkspaces(List<com.ibm.team.scm.common.WorkspaceWorkingCopy> workspaces)
        {
            try
            {
                foreach (com.ibm.team.scm.common.WorkspaceWorkingCopy ws in workspaces)
                {
                    lock (instanceLock)
                    {
                        RemoveAllComponentsFromWorkspace(ws);
                        // The workspace's Parent repository URI selects which cached list to
                        // remove it from. If that repository has no cached list, only the
                        // component list is dropped.
                        if (workspaceListByRepository.ContainsKey(ws.Parent.ConnectionInfo.RepositoryURI))
                        {
                            List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList = workspaceListByRepository[ws.Parent.ConnectionInfo.RepositoryURI];
                            RemoveWorkspace(wsList, ws);
                        }
                    }
                }
            }
            catch (TeamRepositoryException e)
            {
                RTCTrace.Msg(TraceLevel.Warning, e.ToString());
            }
        }

        /// <summary>
        /// Wraps the workspace in a one-item list, so the single-workspace case follows the same
        /// path as RemoveWorkspaces.
        /// </summary>
        public void RemoveWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace)
        {
            List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
            wsList.Add(workspace);
            RemoveWorkspaces(wsList);
        }

        /// <summary>
        /// Adds the workspace to its repository's list, creating the list if needed, and caches its
        /// components. Adding the same workspace twice throws ArgumentException from the component
        /// dictionary, after the workspace has already been appended to the repository list a
        /// second time.
        /// </summary>
        public void AddNewWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace, List<com.ibm.team.scm.common.ComponentWorkingCopy> components)
        {
            lock (instanceLock)
            {
                List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
                if (workspaceListByRepository.ContainsKey(workspace.Parent.ConnectionInfo.RepositoryURI))
                {
                    wsList = workspaceListByRepository[workspace.Parent.ConnectionInfo.RepositoryURI];
                }
                else
                {
                    workspaceListByRepository.Add(workspace.Parent.ConnectionInfo.RepositoryURI, wsList);
                }
                wsList.Add(workspace);
                componentListByWorkspace.Add(workspace.DTO.ItemId, components);
            }
        }

        /// <summary>
        /// Looks up the cached copy of the workspace through its Parent repository and DTO. When
        /// one exists, its DTO and visibility are overwritten in place and the cached object is
        /// returned.
        /// </summary>
        public com.ibm.team.scm.common.WorkspaceWorkingCopy UpdateWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace)
        {
            com.ibm.team.scm.common.WorkspaceWorkingCopy workspaceCopy = GetWorkspaceWorkingCopy(workspace.Parent, workspace.DTO);
            // When the workspace is not cached, it is appended only if its repository already has
            // a list. Otherwise it is returned without being cached, so the next
            // GetWorkspacesForRepository still fetches the full list.
            if (workspaceCopy == null)
            {
                lock (instanceLock)
                {
                    if (workspaceListByRepository.ContainsKey(workspace.Parent.ConnectionInfo.RepositoryURI))
                    {
                        workspaceListByRepository[workspace.Parent.ConnectionInfo.RepositoryURI].Add(workspace);
                    }
                }
                return workspace;
            }
            workspaceCopy.DTO = workspace.DTO;
            workspaceCopy.WorkspaceVisibility = workspace.WorkspaceVisibility;
            return workspaceCopy;
        }

        /// <summary>
        /// Builds a new list holding every cached workspace across repositories, in the order of
        /// the dictionary's enumeration. Callers can change the returned list without affecting the
        /// cache, though the workspace objects in it are shared.
        /// </summary>
        internal List<com.ibm.team.scm.common.WorkspaceWorkingCopy> GetWorkspaceList()
        {
            List<com.ibm.team.scm.common.WorkspaceWorkingCopy> wsList = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
            lock (instanceLock)
            {
                ICollection<string> keys = workspaceListByRepository.Keys;
                foreach (string key in keys)
                {
                    List<com.ibm.team.scm.common.WorkspaceWorkingCopy> list = workspaceListByRepository[key];
                    wsList.AddRange(list);

                }
            }
            return wsList;
        }

        /// <summary>
        /// For an active repository, returns the components held by its folder data, creating that
        /// data if missing. An inactive repository yields a new empty list.
        /// </summary>
        internal List<com.ibm.team.scm.common.ComponentWorkingCopy> GetComponentsForFolder(ITeamRepository repository, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_components, 100);
            monitor.Worked(10);
            try
            {
                if (repository.State == TeamRepositoryState.Active)
                {
                    ComponentFolderData folderData = GetFolderDataForRepository(repository);
                    return folderData.GetComponents(new SubProgressMonitor(monitor, 80));
                }
                return new List<com.ibm.team.scm.common.ComponentWorkingCopy>();
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Same as the overload above, but passes refreshFlag on to
        /// ComponentFolderData.GetComponents.
        /// </summary>
        internal List<com.ibm.team.scm.common.ComponentWorkingCopy> GetComponentsForFolder(ITeamRepository repository, bool refreshFlag, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_components, 100);
            monitor.Worked(10);
            try
            {
                if (repository.State == TeamRepositoryState.Active)
                {
                    ComponentFolderData folderData = GetFolderDataForRepository(repository);
                    return folderData.GetComponents(refreshFlag, new SubProgressMonitor(monitor, 80));
                }
                return new List<com.ibm.team.scm.common.ComponentWorkingCopy>();
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Creates folder data on first use with the contributor currently logged in. The indexer
        /// read after the check therefore always finds an entry.
        /// </summary>
        private ComponentFolderData GetFolderDataForRepository(ITeamRepository repository)
        {
            if (!folderData.ContainsKey(repository.ConnectionInfo.RepositoryURI))
            {
                Contributor contributor = TeamPlatform.GetTeamRepositoryClient().GetCurrentLoggedInContributor(repository);
                folderData.Add(repository.ConnectionInfo.RepositoryURI, new ComponentFolderData(repository, contributor));
            }
            return folderData[repository.ConnectionInfo.RepositoryURI];
        }

        /// <summary>
        /// After removal, the next folder lookup for this repository rebuilds the folder data from
        /// scratch.
        /// </summary>
        public void RemoveFolderDataForRepository(ITeamRepository repository)
        {
            if (folderData.ContainsKey(repository.ConnectionInfo.RepositoryURI))
            {
                folderData.Remove(repository.ConnectionInfo.RepositoryURI);
            }
        }

        /// <summary>
        /// Inactive repositories are skipped, so their folder data is neither created nor changed.
        /// </summary>
        internal void RemoveComponentsFromFolder(ITeamRepository repository, List<com.ibm.team.scm.common.ComponentWorkingCopy> comps)
        {
            if (repository.State == TeamRepositoryState.Active)
            {
                ComponentFolderData folder = GetFolderDataForRepository(repository);
                if (folder != null)
                {
                    foreach (com.ibm.team.scm.common.ComponentWorkingCopy comp in comps)
                    {
                        folder.RemoveComponent(comp);
                    }
                }
            }
        }

        internal void AddComponentsToFolder(ITeamRepository repository, List<com.ibm.team.scm.common.ComponentWorkingCopy> comps)
        {
            if (repository.State == TeamRepositoryState.Active)
            {
                ComponentFolderData folder = GetFolderDataForRepository(repository);
                if (folder != null)
                {
                    foreach (com.ibm.team.scm.common.ComponentWorkingCopy comp in comps)
                    {
                        // The Contains check keeps a component from being added twice to the
                        // folder.
                        if (!folder.Contains(comp))
                        {
                            folder.AddComponent(comp);
                        }
                    }
                }
            }
        }

        internal void UpdateComponentInFolder(ITeamRepository repository, com.ibm.team.scm.common.ComponentWorkingCopy comp)
        {
            if (repository.State == TeamRepositoryState.Active)
            {
                ComponentFolderData folder = GetFolderDataForRepository(repository);
                if (folder != null)
                {
                    // Removing before adding replaces any stored entry for this component with the
                    // given instance.
                    folder.RemoveComponent(comp);
                    folder.AddComponent(comp);
                }
            }
        }
    }
}
