/*
 * Keeps one process-wide registry of stream and workspace data, reached through DefaultInstance.
 * Stream-side calls look up a StreamData for the project area, keyed by repository URI plus
 * project area item id; if none is registered yet, one is created on demand. Workspace and
 * contributor-folder calls first make sure the single MyWorkspacesData exists, then forward to it.
 * Many list-returning methods sort their result by name before returning it. lockClass guards
 * singleton creation, and lockInstance guards the StreamData map and the one-time creation of the
 * workspace data.
 */
using System;
using System.Collections.Generic;


using com.ibm.team.filesystem.client.resources;
using com.ibm.team.repository.common;


namespace com.ibm.team.filesystem.client.registry {
	/// <summary>
	/// Registry of per-project-area StreamData and per-process workspace data, with a private
	/// constructor so DefaultInstance is the only way to get one.
	/// </summary>
	public class WorkspaceRegistry {
		/// <summary>
		/// Static lock held while DefaultInstance checks and creates instance, so concurrent first
		/// calls build a single registry.
		/// </summary>
		private static object lockClass = new object();
		private static WorkspaceRegistry instance;

		/// <summary>
		/// Maps the key from GetStreamDataProviderKey to its StreamData; it is read and changed
		/// only while lockInstance is held, in AddProjectArea, RemoveProjectArea and GetStreamData.
		/// </summary>
		private Dictionary<string, StreamData> streamDataByProjectArea = new Dictionary<string, StreamData>();

		/// <summary>
		/// Guards streamDataByProjectArea and the null check plus assignment of myworkspaceData in
		/// InitializeWorkspaces.
		/// </summary>
		private object lockInstance = new object();
		/// <summary>
		/// Null until InitializeWorkspaces runs; after that it is never reset. The
		/// GetCachedWorkspacesForCurrentContributor overloads read it without initializing and
		/// treat null as no workspaces.
		/// </summary>
		private MyWorkspacesData myworkspaceData;

		private WorkspaceRegistry() {
		}

		public static WorkspaceRegistry DefaultInstance {
			get {
				// The lock is taken on every call, not only the first, so the null check and
				// creation cannot interleave between threads.
				lock (lockClass) { if (instance == null) instance = new WorkspaceRegistry(); }
				return instance;
			}
		}

		/// <summary>
		/// Answers from SyncCache and does not touch this registry's maps or workspace data.
		/// </summary>
		public List<com.ibm.team.scm.common.wrappers.WorkspaceWrapper> GetLoadedWorkspaces() {
			return SyncCache.Instance.GetLoadedWorkspaces();
		}

		public void AddProjectArea(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			lock (lockInstance) {
				// If the key is already present, nothing changes: the existing StreamData is kept
				// and the monitor passed here is not used.
				String providerKey = GetStreamDataProviderKey(projectArea);
				if (!streamDataByProjectArea.ContainsKey(providerKey)) {
					StreamData provider = new StreamData(projectArea, monitor);
					streamDataByProjectArea.Add(providerKey, provider);
				}
			}
		}
		/// <summary>
		/// Removing an unregistered project area does nothing. After removal, the next stream call
		/// for that project area rebuilds its StreamData through GetStreamData with a null monitor.
		/// </summary>
		public void RemoveProjectArea(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea) {
			lock (lockInstance) {
				String providerKey = GetStreamDataProviderKey(projectArea);
				if (streamDataByProjectArea.ContainsKey(providerKey)) {
					streamDataByProjectArea.Remove(providerKey);
				}
			}
		}
		/// <summary>
		/// Resolves through the stream's ParentProjectArea, so stream-only overloads always use the
		/// stream's own project area.
		/// </summary>
		private StreamData GetStreamData(com.ibm.team.scm.common.StreamWorkingCopy streamWorkingCopy) {
			return GetStreamData(streamWorkingCopy.ParentProjectArea);
		}

		/// <summary>
		/// Returns the registered StreamData, creating it through AddProjectArea(projectArea, null)
		/// on a miss. The nested lock inside AddProjectArea is taken by the same thread, and C#
		/// Monitor locks are reentrant, so this does not deadlock. The map is checked again after
		/// the add. The exception below is reached only if the key is still absent, and it is
		/// thrown after the lock is released.
		/// </summary>
		private StreamData GetStreamData(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea) {
			lock (lockInstance) {
				String providerKey = GetStreamDataProviderKey(projectArea);

				if (streamDataByProjectArea.ContainsKey(providerKey)) {
					return streamDataByProjectArea[providerKey];
				} else {
					AddProjectArea(projectArea, null);
					if (streamDataByProjectArea.ContainsKey(providerKey)) {
						return streamDataByProjectArea[providerKey];
					}
				}
			}
			throw new com.ibm.team.repository.TeamRepositoryException(String.Format(FilesystemClientResources.MISSING_PROJECTAREA_IN_WORKSPACE_REGISTRY, projectArea.DTO.Name));
		}
		/// <summary>
		/// Concatenates with no separator, so the same project area item id under two repositories
		/// yields two different keys. Two project area objects with equal URI and item id share one
		/// StreamData.
		/// </summary>
		private String GetStreamDataProviderKey(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea) {
			return projectArea.Parent.ConnectionInfo.RepositoryURI + projectArea.DTO.ItemId;
		}

		/// <summary>
		/// Sorts the list returned by the provider in place, by Name using string.CompareTo, which
		/// is a culture-sensitive comparison.
		/// </summary>
		public List<com.ibm.team.scm.common.ComponentWorkingCopy> GetComponentsForStream(com.ibm.team.scm.common.StreamWorkingCopy stream, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			StreamData provider = GetStreamData(stream);
			List<com.ibm.team.scm.common.ComponentWorkingCopy> components = provider.GetComponentList(stream, monitor);

			components.Sort(delegate(com.ibm.team.scm.common.ComponentWorkingCopy p1, com.ibm.team.scm.common.ComponentWorkingCopy p2) { return p1.Name.CompareTo(p2.Name); });
			return components;
		}

		/// <summary>
		/// Unlike the Get methods, the refreshed stream list is returned in the provider's order,
		/// unsorted.
		/// </summary>
		public List<com.ibm.team.scm.common.StreamWorkingCopy> RefreshStreams(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			StreamData provider = GetStreamData(projectArea);
			return provider.RefreshStreams(monitor);
		}
		public void AddNewStream(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, com.ibm.team.scm.common.StreamWorkingCopy stream, List<com.ibm.team.scm.common.ComponentWorkingCopy> components) {
			StreamData provider = GetStreamData(projectArea);
			provider.AddNewStream(stream, components);
		}

		/// <summary>
		/// Looks up the stream's item id inside the StreamData of the given projectArea, which need
		/// not be the stream's own ParentProjectArea.
		/// </summary>
		public com.ibm.team.scm.common.StreamWorkingCopy GetStreamInProjectArea(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, com.ibm.team.scm.common.StreamWorkingCopy stream) {
			StreamData provider = GetStreamData(projectArea);
			return provider.GetStreamWorkingCopy(stream.DTO.ItemId);
		}
		public com.ibm.team.scm.common.StreamWorkingCopy GetStreamInProjectArea(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, String streamId) {
			StreamData provider = GetStreamData(projectArea);
			return provider.GetStreamWorkingCopy(streamId);
		}

		/// <summary>
		/// Sorts the provider's list in place by DTO.Name.
		/// </summary>
		public List<com.ibm.team.scm.common.StreamWorkingCopy> GetStreamsInProjectArea(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			StreamData provider = GetStreamData(projectArea);
			List<com.ibm.team.scm.common.StreamWorkingCopy> streams = provider.GetStreamList(monitor);

			streams.Sort(delegate(com.ibm.team.scm.common.StreamWorkingCopy p1, com.ibm.team.scm.common.StreamWorkingCopy p2) { return p1.DTO.Name.CompareTo(p2.DTO.Name); });
			return streams;
		}
		/// <summary>
		/// Takes no monitor; it returns the provider's cached stream list, sorted in place by
		/// DTO.Name.
		/// </summary>
		public List<com.ibm.team.scm.common.StreamWorkingCopy> GetCachedStreamsInProjectArea(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea) {
			StreamData provider = GetStreamData(projectArea);
			List<com.ibm.team.scm.common.StreamWorkingCopy> streams = provider.GetCachedStreamList();

			streams.Sort(delegate(com.ibm.team.scm.common.StreamWorkingCopy p1, com.ibm.team.scm.common.StreamWorkingCopy p2) { return p1.DTO.Name.CompareTo(p2.DTO.Name); });
			return streams;
		}

		/// <summary>
		/// Visits every project area the process client reports as connected, creating a StreamData
		/// for any not yet registered, and passes a null monitor to each GetStreamList. The
		/// combined list is sorted once after all areas are added.
		/// </summary>
		public List<com.ibm.team.scm.common.StreamWorkingCopy> GetAllStreams() {
			List<com.ibm.team.process.common.ProjectAreaWorkingCopy> projectAreas = com.ibm.team.process.ProcessFactory.GetProcessClient().GetConnectedProjectAreas();
			List<com.ibm.team.scm.common.StreamWorkingCopy> streams = new List<com.ibm.team.scm.common.StreamWorkingCopy>();
			foreach (com.ibm.team.process.common.ProjectAreaWorkingCopy processArea in projectAreas) {
				StreamData provider = GetStreamData(processArea);
				streams.AddRange(provider.GetStreamList(null));
			}
			streams.Sort(delegate(com.ibm.team.scm.common.StreamWorkingCopy p1, com.ibm.team.scm.common.StreamWorkingCopy p2) { return p1.DTO.Name.CompareTo(p2.DTO.Name); });
			return streams;
		}
		/// <summary>
		/// Same walk as GetAllStreams, but collects each provider's cached stream list instead of
		/// calling GetStreamList.
		/// </summary>
		public List<com.ibm.team.scm.common.StreamWorkingCopy> GetCachedStreams() {
			List<com.ibm.team.process.common.ProjectAreaWorkingCopy> projectAreas = com.ibm.team.process.ProcessFactory.GetProcessClient().GetConnectedProjectAreas();
			List<com.ibm.team.scm.common.StreamWorkingCopy> streams = new List<com.ibm.team.scm.common.StreamWorkingCopy>();
			foreach (com.ibm.team.process.common.ProjectAreaWorkingCopy processArea in projectAreas) {
				StreamData provider = GetStreamData(processArea);
				streams.AddRange(provider.GetCachedStreamList());
			}
			streams.Sort(delegate(com.ibm.team.scm.common.StreamWorkingCopy p1, com.ibm.team.scm.common.StreamWorkingCopy p2) { return p1.DTO.Name.CompareTo(p2.DTO.Name); });
			return streams;
		}
		/// <summary>
		/// Limited to the project areas the process client reports as connected for the given
		/// repository; the results are merged and then sorted by DTO.Name.
		/// </summary>
		public List<com.ibm.team.scm.common.StreamWorkingCopy> GetCachedStreamsInRepository(ITeamRepository repository) {
			List<com.ibm.team.process.common.ProjectAreaWorkingCopy> projectAreas = com.ibm.team.process.ProcessFactory.GetProcessClient().GetConnectedProjectAreas(repository);
			List<com.ibm.team.scm.common.StreamWorkingCopy> streams = new List<com.ibm.team.scm.common.StreamWorkingCopy>();
			foreach (com.ibm.team.process.common.ProjectAreaWorkingCopy processArea in projectAreas) {
				StreamData provider = GetStreamData(processArea);
				streams.AddRange(provider.GetCachedStreamList());
			}
			streams.Sort(delegate(com.ibm.team.scm.common.StreamWorkingCopy p1, com.ibm.team.scm.common.StreamWorkingCopy p2) { return p1.DTO.Name.CompareTo(p2.DTO.Name); });
			return streams;
		}
		/// <summary>
		/// StreamData is chosen from the stream's ParentProjectArea; the refreshed components are
		/// returned unsorted.
		/// </summary>
		public List<com.ibm.team.scm.common.ComponentWorkingCopy> RefreshComponentsForStream(com.ibm.team.scm.common.StreamWorkingCopy stream, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			StreamData provider = GetStreamData(stream);
			return provider.RefreshComponentsForStream(stream, monitor);
		}

		/// <summary>
		/// Passes projectArea both to pick the StreamData and on to RefreshStream, together with
		/// the stream id.
		/// </summary>
		public com.ibm.team.scm.common.StreamWorkingCopy RefreshSteam(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, String streamId, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			StreamData provider = GetStreamData(projectArea);
			return provider.RefreshStream(projectArea, streamId, monitor);
		}

		/// <summary>
		/// The provider is found through the stream's own ParentProjectArea.
		/// </summary>
		public void UpdateStream(com.ibm.team.scm.common.StreamWorkingCopy stream) {
			StreamData provider = GetStreamData(stream);
			provider.UpdateStream(stream);
		}

		/// <summary>
		/// Unlike UpdateStream, the provider comes from the passed projectArea, not from the
		/// stream's parent.
		/// </summary>
		public void RemoveStream(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, com.ibm.team.scm.common.StreamWorkingCopy stream) {
			StreamData provider = GetStreamData(projectArea);
			provider.RemoveStream(stream);
		}

		/// <summary>
		/// Resolves the provider from the stream's ParentProjectArea and hands it the full
		/// component list.
		/// </summary>
		public void SetAllComponentsForStream(com.ibm.team.scm.common.StreamWorkingCopy stream, List<com.ibm.team.scm.common.ComponentWorkingCopy> components) {
			StreamData provider = GetStreamData(stream);
			provider.SetAllComponentsForStream(stream, components);
		}

		/// <summary>
		/// Overload taking component working copies; the one below takes component id strings
		/// instead.
		/// </summary>
		public void RemoveComponentsFromStream(com.ibm.team.scm.common.StreamWorkingCopy stream, List<com.ibm.team.scm.common.ComponentWorkingCopy> components) {
			StreamData provider = GetStreamData(stream);
			provider.RemoveComponentsFromStream(stream, components);
		}
		public void RemoveComponentsFromStream(com.ibm.team.scm.common.StreamWorkingCopy stream, List<String> components) {
			StreamData provider = GetStreamData(stream);
			provider.RemoveComponentsFromStream(stream, components);
		}

		/// <summary>
		/// Forwards the components to the project area's StreamData through
		/// UpdateComponentsInAllStreams.
		/// </summary>
		public void UpdateComponentsInAllStreams(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, List<com.ibm.team.scm.common.ComponentWorkingCopy> components) {
			StreamData provider = GetStreamData(projectArea);
			provider.UpdateComponentsInAllStreams(components);
		}
		/// <summary>
		/// refreshFlag is passed straight to GetComponentsForFolder; the result is not sorted here.
		/// </summary>
		public List<com.ibm.team.scm.common.ComponentWorkingCopy> GetComponentsForProjectArea(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, bool refreshFlag, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			StreamData provider = GetStreamData(projectArea);
			return provider.GetComponentsForFolder(refreshFlag, monitor);
		}
		public List<com.ibm.team.scm.common.ComponentWorkingCopy> GetComponentsForProjectArea(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			StreamData provider = GetStreamData(projectArea);
			return provider.GetComponentsForFolder(monitor);
		}
		public void RemoveComponentsForProjectArea(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, List<com.ibm.team.scm.common.ComponentWorkingCopy> comps) {
			StreamData provider = GetStreamData(projectArea);
			provider.RemoveComponentsFromFolder(comps);
		}
		public void AddComponentsForProjectArea(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, List<com.ibm.team.scm.common.ComponentWorkingCopy> comps) {
			StreamData provider = GetStreamData(projectArea);
			provider.AddComponentsToFolder(comps);
		}
		/// <summary>
		/// Same as GetComponentsForProjectArea with refreshFlag set to true.
		/// </summary>
		public List<com.ibm.team.scm.common.ComponentWorkingCopy> RefreshComponentsForProjectArea(com.ibm.team.process.common.ProjectAreaWorkingCopy projectArea, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			StreamData provider = GetStreamData(projectArea);
			return provider.GetComponentsForFolder(true, monitor);
		}

		/// <summary>
		/// Creates MyWorkspacesData once, with the monitor of the first caller. Later calls, most
		/// of which pass null, leave it unchanged.
		/// </summary>
		public void InitializeWorkspaces(com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {

			lock (lockInstance) {
				if (myworkspaceData == null) myworkspaceData = new MyWorkspacesData(monitor);
			}
		}

		/// <summary>
		/// Uses the cached path (refreshFlag false).
		/// </summary>
		public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> GetCurrentContributorRepositoryWorkspaces(ITeamRepository repository, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			return GetCurrentContributorRepositoryWorkspaces(repository, false, monitor);
		}

		/// <summary>
		/// With refreshFlag true, the list comes from FetchWorkspacesForRepository with
		/// fetchChildren false; otherwise from myworkspaceData. Either way it is then narrowed to
		/// workspaces whose Parent matches repository and sorted into a new list. The empty list
		/// assigned first is always replaced.
		/// </summary>
		public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> GetCurrentContributorRepositoryWorkspaces(ITeamRepository repository, bool refreshFlag, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			InitializeWorkspaces(monitor);
			List<com.ibm.team.scm.common.WorkspaceWorkingCopy> workspaces = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
			if (refreshFlag) {
				workspaces = FetchWorkspacesForRepository(repository, false, monitor);
			} else {
				workspaces = myworkspaceData.GetWorkspacesForRepository(repository, monitor);
			}
			List<com.ibm.team.scm.common.WorkspaceWorkingCopy> filteredWorkspaces = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
			foreach (com.ibm.team.scm.common.WorkspaceWorkingCopy workspace in workspaces) {
				// A fresh RepositoryComparer is built for each workspace; its Equals decides which
				// repository a workspace belongs to.
				if (new RepositoryComparer().Equals(workspace.Parent, repository)) {
					filteredWorkspaces.Add(workspace);
				}
			}
			filteredWorkspaces.Sort(delegate(com.ibm.team.scm.common.WorkspaceWorkingCopy p1, com.ibm.team.scm.common.WorkspaceWorkingCopy p2) { return p1.DTO.Name.CompareTo(p2.DTO.Name); });
			return filteredWorkspaces;
		}

		/// <summary>
		/// Does not call InitializeWorkspaces, so before initialization it returns an empty list
		/// instead of building workspace data.
		/// </summary>
		public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> GetCachedWorkspacesForCurrentContributor(ITeamRepository repository) {
			List<com.ibm.team.scm.common.WorkspaceWorkingCopy> workspaces = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
			if (myworkspaceData != null) {
				workspaces = myworkspaceData.GetWorkspaceList();
			}

			List<com.ibm.team.scm.common.WorkspaceWorkingCopy> filteredWorkspaces = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
			foreach (com.ibm.team.scm.common.WorkspaceWorkingCopy workspace in workspaces) {
				if (new RepositoryComparer().Equals(workspace.Parent, repository)) {
					filteredWorkspaces.Add(workspace);
				}
			}
			filteredWorkspaces.Sort(delegate(com.ibm.team.scm.common.WorkspaceWorkingCopy p1, com.ibm.team.scm.common.WorkspaceWorkingCopy p2) { return p1.DTO.Name.CompareTo(p2.DTO.Name); });
			return filteredWorkspaces;
		}

		/// <summary>
		/// Unlike the overload above, there is no filtering: the list from GetWorkspaceList is
		/// sorted in place and returned as-is.
		/// </summary>
		public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> GetCachedWorkspacesForCurrentContributor() {
			List<com.ibm.team.scm.common.WorkspaceWorkingCopy> workspaces = new List<com.ibm.team.scm.common.WorkspaceWorkingCopy>();
			if (myworkspaceData != null) {
				workspaces = myworkspaceData.GetWorkspaceList();
			}

			workspaces.Sort(delegate(com.ibm.team.scm.common.WorkspaceWorkingCopy p1, com.ibm.team.scm.common.WorkspaceWorkingCopy p2) { return p1.DTO.Name.CompareTo(p2.DTO.Name); });
			return workspaces;
		}

		/// <summary>
		/// Initializes with a null monitor, so if this is the first workspace call,
		/// MyWorkspacesData is built without progress reporting. The given monitor is used only for
		/// GetComponentList.
		/// </summary>
		public List<com.ibm.team.scm.common.ComponentWorkingCopy> GetComponentsForWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspaceWorkingCopy, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			InitializeWorkspaces(null);
			List<com.ibm.team.scm.common.ComponentWorkingCopy> components = myworkspaceData.GetComponentList(workspaceWorkingCopy, monitor);

			components.Sort(delegate(com.ibm.team.scm.common.ComponentWorkingCopy p1, com.ibm.team.scm.common.ComponentWorkingCopy p2) { return p1.Name.CompareTo(p2.Name); });
			return components;
		}
		/// <summary>
		/// fetchChildren is passed through unchanged; GetCurrentContributorRepositoryWorkspaces
		/// calls this with false.
		/// </summary>
		public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> FetchWorkspacesForRepository(ITeamRepository repository, bool fetchChildren, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			InitializeWorkspaces(null);
			return myworkspaceData.FetchWorkspacesForRepository(repository, fetchChildren, monitor);
		}
		/// <summary>
		/// Returns what MyWorkspacesData.RemoveWorkspacesForRepository returns, without sorting.
		/// </summary>
		public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> RemoveWorkspacesForRepository(ITeamRepository repository) {
			InitializeWorkspaces(null);
			return myworkspaceData.RemoveWorkspacesForRepository(repository);
		}
		public void RemoveWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspaceWorkingCopy) {
			InitializeWorkspaces(null);
			myworkspaceData.RemoveWorkspace(workspaceWorkingCopy);
		}
		public void UpdateWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace) {
			InitializeWorkspaces(null);
			myworkspaceData.UpdateWorkspace(workspace);
		}
		public void AddNewWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspaceWorkingCopy, List<com.ibm.team.scm.common.ComponentWorkingCopy> components) {
			InitializeWorkspaces(null);
			myworkspaceData.AddNewWorkspace(workspaceWorkingCopy, components);
		}
		/// <summary>
		/// The three GetWorkspace overloads differ in how the workspace is identified: a Workspace
		/// DTO, an id string, or a working copy split into Parent and DTO.
		/// </summary>
		public com.ibm.team.scm.common.WorkspaceWorkingCopy GetWorkspace(ITeamRepository repository, com.ibm.team.scm.Workspace workspace) {
			InitializeWorkspaces(null);
			return myworkspaceData.GetWorkspaceWorkingCopy(repository, workspace);
		}
		public com.ibm.team.scm.common.WorkspaceWorkingCopy GetWorkspace(ITeamRepository repository, String workspaceId) {
			InitializeWorkspaces(null);
			return myworkspaceData.GetWorkspaceWorkingCopy(repository, workspaceId);
		}
		public com.ibm.team.scm.common.WorkspaceWorkingCopy GetWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace) {
			InitializeWorkspaces(null);
			return myworkspaceData.GetWorkspaceWorkingCopy(workspace.Parent, workspace.DTO);
		}
		public List<com.ibm.team.scm.common.ComponentWorkingCopy> RefreshComponentsForWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			InitializeWorkspaces(null);
			return myworkspaceData.RefreshComponentsForWorkspace(workspace, monitor);
		}
		/// <summary>
		/// The working copy is reduced to its Parent repository and DTO item id before the refresh
		/// call.
		/// </summary>
		public com.ibm.team.scm.common.WorkspaceWorkingCopy RefreshWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			InitializeWorkspaces(null);
			return myworkspaceData.RefreshWorkspace(workspace.Parent, workspace.DTO.ItemId, monitor);
		}
		/// <summary>
		/// Refreshes through MyWorkspacesData with the given monitor; the result is not sorted,
		/// unlike the cached getters.
		/// </summary>
		public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> RefreshWorkspaces(com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			InitializeWorkspaces(null);
			return myworkspaceData.RefreshWorkspaces(monitor);
		}
		public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> RefreshWorkspacesForRepository(ITeamRepository repository, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			InitializeWorkspaces(null);
			return myworkspaceData.RefreshWorkspacesForRepository(repository, monitor);
		}

		/// <summary>
		/// Forwards the full component list to MyWorkspacesData.SetAllComponentsForWorkspace.
		/// </summary>
		public void SetAllComponentsForWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace, List<com.ibm.team.scm.common.ComponentWorkingCopy> components) {
			InitializeWorkspaces(null);
			myworkspaceData.SetAllComponentsForWorkspace(workspace, components);
		}
		public void RemoveComponentsFromWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace, List<com.ibm.team.scm.common.ComponentWorkingCopy> components) {
			InitializeWorkspaces(null);
			myworkspaceData.RemoveComponentsFromWorkspace(workspace, components);
		}
		public void UpdateComponentsInAllWorkspaces(List<com.ibm.team.scm.common.ComponentWorkingCopy> components) {
			InitializeWorkspaces(null);
			myworkspaceData.UpdateComponentsInAllWorkspaces(components);
		}

		/// <summary>
		/// Overload taking component id strings instead of working copies.
		/// </summary>
		public void RemoveComponentsFromWorkspace(com.ibm.team.scm.common.WorkspaceWorkingCopy workspace, List<String> componentIds) {
			InitializeWorkspaces(null);
			myworkspaceData.RemoveComponentsFromWorkspace(workspace, componentIds);
		}
		/// <summary>
		/// Initializes if needed and returns GetWorkspaceList unsorted and unfiltered by
		/// repository.
		/// </summary>
		public List<com.ibm.team.scm.common.WorkspaceWorkingCopy> GetWorkspaces() {
			InitializeWorkspaces(null);
			return myworkspaceData.GetWorkspaceList();
		}

		/// <summary>
		/// Contributor component calls map to MyWorkspacesData folder methods, one folder per
		/// repository; refreshFlag is passed through.
		/// </summary>
		public List<com.ibm.team.scm.common.ComponentWorkingCopy> GetComponentsForContributor(ITeamRepository repository, bool refreshFlag, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			InitializeWorkspaces(null);
			return myworkspaceData.GetComponentsForFolder(repository, refreshFlag, monitor);
		}

		public void RemoveComponentsForContributor(ITeamRepository repository, List<com.ibm.team.scm.common.ComponentWorkingCopy> comps) {
			InitializeWorkspaces(null);
			myworkspaceData.RemoveComponentsFromFolder(repository, comps);
		}

		public void AddComponentsForContributor(ITeamRepository repository, List<com.ibm.team.scm.common.ComponentWorkingCopy> comps) {
			InitializeWorkspaces(null);
			myworkspaceData.AddComponentsToFolder(repository, comps);
		}
		public void UpdateComponentForContributor(ITeamRepository repository, com.ibm.team.scm.common.ComponentWorkingCopy componentWorkingCopy) {
			InitializeWorkspaces(null);
			myworkspaceData.UpdateComponentInFolder(repository, componentWorkingCopy);
		}

		public List<com.ibm.team.scm.common.ComponentWorkingCopy> GetComponentsForContributor(ITeamRepository repository, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			InitializeWorkspaces(null);
			return myworkspaceData.GetComponentsForFolder(repository, monitor);
		}
		/// <summary>
		/// Same as GetComponentsForContributor with refreshFlag set to true.
		/// </summary>
		public List<com.ibm.team.scm.common.ComponentWorkingCopy> RefreshComponentsForRepository(ITeamRepository repository, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor) {
			InitializeWorkspaces(null);
			return myworkspaceData.GetComponentsForFolder(repository, true, monitor);
		}
		/// <summary>
		/// Drops this repository's folder data in MyWorkspacesData; workspaces are removed
		/// separately by RemoveWorkspacesForRepository.
		/// </summary>
		public void RemoveComponentFolderRepository(ITeamRepository repository) {
			InitializeWorkspaces(null);
			myworkspaceData.RemoveFolderDataForRepository(repository);
		}
	}
}
