/*
 * Turns repository workspaces and streams into working-copy objects that carry visibility data.
 * Lookups first find the workspace items through ScmClient, then send their ids as QueryWorkspace
 * requests for details; each detail's read scope becomes a SourceArtifactVisibility. For
 * workspaces, the names of process areas that a read scope defers to come from one extra call and
 * are set on the visibility. Streams are attached to the project area or to one of its team areas
 * by matching the owner id. Creation posts a new workspace over the filesystem REST client, may
 * seed it with baseline components in a second request, and then reads it back through
 * GetWorkspace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository.client;
using com.ibm.team.repository.common;
using com.ibm.team.scm.client;
using com.ibm.team.scm.common;
using com.ibm.team.process.client;
using com.ibm.team.process.common;

using com.ibm.team.RTC.NET.diagnostic;
using com.ibm.team.filesystem.common;
using System.Web;

using com.ibm.team.scm;
using com.ibm.team.process.client.internalimpl;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.client.rest;
using com.ibm.team.filesystem.client.operations;
using com.ibm.team.filesystem.rest.client.workspace;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client;

namespace com.ibm.team.filesystem.client {
	public partial class FilesystemClient {
		/// <summary>
		/// Creates a workspace or stream and returns it re-read as a working copy, with refresh
		/// true. The create step gets this monitor itself, not a sub-monitor, so its own
		/// sub-monitors (10, 30, 10 and 20) draw on the same 100 units as the 10 + 10 + 10 used
		/// here.
		/// </summary>
		private WorkspaceWorkingCopy CreateWorkspaceFromSnapshot(ITeamRepository repository, String workspaceName, String workspaceDescription, bool isStream, String ownerId, String ownerType, List<String> baselineIds, IProgressMonitor monitor) {
			String operationLabel = String.Format(FilesystemClientResources.FilesystemClient_operation_create_workspace, workspaceName);

			// BeginWork returns the monitor that all later Worked and Done calls must use, so it
			// replaces the parameter.
			monitor = ProgressMonitorUtil.BeginWork(monitor, operationLabel, 100);
			
			try {
				monitor.Worked(10);

				WorkspaceDetailsDTO newWorkspace = CreateWorkspaceDetailsFomSnapshot(repository, isStream, workspaceName, workspaceDescription, ownerId, ownerType, baselineIds, monitor);

				// Re-reading by item id runs GetWorkspace's visibility lookup, so the caller gets
				// a working copy with WorkspaceVisibility set rather than the raw DTO.
				return GetWorkspace(repository, newWorkspace.ItemId, true, new SubProgressMonitor(monitor, 10));
			} finally {
				// Runs in finally, so the monitor is marked done even when creation or the
				// read-back throws.
				monitor.Worked(10);
				monitor.Done();
			}
		}

		/// <summary>
		/// Builds the workspace in up to two REST calls. postWorkspace creates it. If baseline ids
		/// are given, postPutWorkspace then adds components seeded from those baselines. The DTO
		/// from whichever call ran last is returned.
		/// </summary>
		private WorkspaceDetailsDTO CreateWorkspaceDetailsFomSnapshot(ITeamRepository repository, bool isStream, String workspaceName, String workspaceDescription, String ownerId, String ownerType, List<String> baselineIds, IProgressMonitor monitor) {
			IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 10));

			ParmsPostWorkspace parmsPostWorkspace = new ParmsPostWorkspace();
			parmsPostWorkspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
			parmsPostWorkspace.name = workspaceName;
			// A null description leaves the parameter field unset instead of sending null.
			if (workspaceDescription != null) {
				parmsPostWorkspace.description = workspaceDescription;
			}
			parmsPostWorkspace.isStream = isStream;
			// Owner id and type are sent only for streams; for a plain workspace they are ignored.
			if (isStream) {
				parmsPostWorkspace.processAreaId = ownerId;
				parmsPostWorkspace.processAreaType = ownerType;
			}
			WorkspaceDetailsDTO workspaceDTO = client.postWorkspace(parmsPostWorkspace, new SubProgressMonitor(monitor, 30));

			// A null or empty list skips the second call, so the workspace is returned as created,
			// with no components.
			if (baselineIds != null && baselineIds.Count != 0) {
				ParmsPutWorkspace parmsPutWorkspace = new ParmsPutWorkspace();
				ParmsWorkspace parmsWorkspace = new ParmsWorkspace();
				parmsWorkspace.workspaceItemId = workspaceDTO.ItemId;
				parmsWorkspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
				parmsPutWorkspace.workspace = parmsWorkspace;

				// Only baselines the repository reports as present are used. If none are found,
				// the put is still sent, with no configuration changes.
				BaselineDTO[] baselinesInRepository = GetBaselines(repository, baselineIds, new SubProgressMonitor(monitor, 10)).BaselinesInRepository;
				if (baselinesInRepository.Length != 0) {
					ParmsConfigurationChanges configurationChanges = new ParmsConfigurationChanges();

					List<ParmsComponentChange> components = new List<ParmsComponentChange>() ;
					// Each found baseline yields one ADD_COMPONENT change for its component,
					// seeded from that baseline. For example, three baselines from three
					// components yield three changes in one request.
					foreach (BaselineDTO baseline in baselinesInRepository) {
						ParmsComponentChange componentChange = new ParmsComponentChange();
						componentChange.cmd = ADD_COMPONENT;
						componentChange.componentItemId = baseline.ComponentItemId;
						ParmsComponentSeed seed = new ParmsComponentSeed();
						seed.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
						seed.itemId = baseline.ItemId;
						seed.itemTypeId = BASELINE;
						componentChange.seed = seed;
						components.Add(componentChange);
					}

					configurationChanges.components = components.ToArray();

					parmsPutWorkspace.configurationChanges = configurationChanges;
				}

				PutWorkspaceResultDTO result = client.postPutWorkspace(parmsPutWorkspace, new SubProgressMonitor(monitor, 20));

				// The put result replaces the DTO from the post, so the caller sees the workspace
				// after components were added.
				workspaceDTO = result.Workspace;
			}

			return workspaceDTO;
		}

		/// <summary>
		/// Convenience form that takes its repository URL from the repository connection.
		/// </summary>
		public WorkspaceDetailsDTO GetWorkspaceDetails(ITeamRepository repository, String workspaceID, bool includeComponents, bool includeFlowTargets, IProgressMonitor monitor) {
			return GetWorkspaceDetails(repository.ConnectionInfo.RepositoryURI, workspaceID, includeComponents, includeFlowTargets, monitor);
		}

		/// <summary>
		/// Fetches one workspace's details through a batch request with a single entry. Returns
		/// null when the server reports any error, in which case only the first error is traced, or
		/// when the result does not hold exactly one detail. Work totals 12: 1 + 2 + 8 + 1.
		/// </summary>
		public WorkspaceDetailsDTO GetWorkspaceDetails(String repositoryUrl, String workspaceID, bool includeComponents, bool includeFlowTargets, IProgressMonitor monitor) {
			monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_components, 12);
			try {
				monitor.Worked(1);

				ParmsGetWorkspace parmsGetWorkspace = new ParmsGetWorkspace();
				ParmsWorkspace parmsWorkspace = new ParmsWorkspace();

				parmsWorkspace.repositoryUrl = repositoryUrl;
				parmsWorkspace.workspaceItemId = workspaceID;

				parmsGetWorkspace.workspace = parmsWorkspace;
				parmsGetWorkspace.includeComponents = includeComponents;
				parmsGetWorkspace.includeFlowTargets = includeFlowTargets;
				// This single-workspace form always asks for refreshed data; the list forms below
				// take refresh as a parameter.
				parmsGetWorkspace.refresh = true;

				ParmsGetWorkspaceDetails parmsGetWorkspaceDetails = new ParmsGetWorkspaceDetails();
				
				// One request entry, so a valid answer is an array of length one, as checked
				// below.
				parmsGetWorkspaceDetails.workspaces = new ParmsGetWorkspace[1];
				parmsGetWorkspaceDetails.workspaces[0] = parmsGetWorkspace;

				IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
				GetWorkspaceDetailsResultDTO resultsDTO = client.getWorkspaceDetails(parmsGetWorkspaceDetails, new SubProgressMonitor(monitor, 8));

				if (resultsDTO.Errors != null && resultsDTO.Errors.Length != 0) {
					RTCTrace.Msg(TraceLevel.Error, "Error fetching workspace " + workspaceID + " from repository " + repositoryUrl + " " + resultsDTO.Errors[0]);
					return null;
				}

				if (resultsDTO.WorkspaceDetails != null && resultsDTO.WorkspaceDetails.Length == 1) {
					return resultsDTO.WorkspaceDetails[0];
				}
				return null;
			} finally {
				monitor.Worked(1);
				monitor.Done();
			}
		}

		/// <summary>
		/// Returns null if ScmClient cannot find the workspace. Otherwise it builds a working copy
		/// and fetches that workspace's details with the caller's refresh flag. If the details
		/// entry is null, the copy is returned without visibility. When the read scope defers to a
		/// process area, that area's name is fetched and added.
		/// </summary>
		public WorkspaceWorkingCopy GetWorkspace(ITeamRepository repository, String workspaceItemId, bool refresh, IProgressMonitor monitor) {
			monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_workspaces, 100);

			try {
				monitor.Worked(10);

				com.ibm.team.scm.rest.dto.WorkspaceDTO queryWorkspaceDTO = ScmClient.DefaultInstance.GetWorkspace(repository, workspaceItemId, new SubProgressMonitor(monitor, 40));

				if (queryWorkspaceDTO == null) {
					return null;
				}

				// The queried workspace's own item id is used for the details request below.
				Workspace workspace = queryWorkspaceDTO.Workspace;

				List<QueryWorkspace> workspaces = new List<QueryWorkspace>();
				QueryWorkspace queryWorkspace = new QueryWorkspace(repository.ConnectionInfo.RepositoryURI, workspace.ItemId, false, false);
				workspaces.Add(queryWorkspace);

				WorkspaceWorkingCopy workspaceWorkingCopy = new WorkspaceWorkingCopy(repository, workspace);

				// Get visibility details
				List<WorkspaceDetailsDTO> wsDetails = GetWorkspaceDetails(workspaces, refresh, new SubProgressMonitor(monitor, 5));
				List<String> csaIds = new List<String>();
				// Only one workspace was queried, so its details are read from index 0.
				WorkspaceDetailsDTO details = wsDetails[0];
				if (details == null) {
					return workspaceWorkingCopy;
				}
				ReadScopeDTO readScope = details.ReadScope;
				// Only a read scope that defers to a process area needs a name lookup; csaIds
				// holds at most one id here.
				if (readScope.DefersTo != null) {
					if (!csaIds.Contains(readScope.DefersTo.ItemId)) {
						csaIds.Add(readScope.DefersTo.ItemId);
					}
				}

				// build map of csa info
				Dictionary<String, String> csaMap = new Dictionary<string, string>();
				// The remote name lookup is skipped when nothing defers.
				if (csaIds.Count > 0) {
					com.ibm.team.scm.rich.rest.dto.ScmProcessAreaResult csaDetailResult = ScmClient.DefaultInstance.GetProjectAreaDetails(repository, csaIds, new SubProgressMonitor(monitor, 20));
					if (csaDetailResult != null && csaDetailResult.ProcessAreas != null && csaDetailResult.ProcessAreas.Length > 0) {
						foreach (com.ibm.team.scm.rich.rest.dto.ScmProcessArea csa in csaDetailResult.ProcessAreas) {
							// If an id appears twice in the result, the first name is kept.
							if (!csaMap.ContainsKey(csa.ItemId)) {
								csaMap.Add(csa.ItemId, csa.Name);
							}
						}
					}
				}

				// add to working copy
				SourceArtifactVisibility scmVisibility = new SourceArtifactVisibility(readScope.ReadScope, readScope.DefersTo == null ? null : readScope.DefersTo.ItemId);
				if (readScope.DefersTo != null && csaMap.ContainsKey(readScope.DefersTo.ItemId)) {
					scmVisibility.OptionalDeferToProjectAreaName = csaMap[readScope.DefersTo.ItemId];
				}
				workspaceWorkingCopy.WorkspaceVisibility = scmVisibility;

				return workspaceWorkingCopy;
			} finally {
				monitor.Worked(10);
				monitor.Done();
			}
		}

		/// <summary>
		/// Lists the current contributor's workspaces as working copies, in the order ScmClient
		/// returns them, or an empty list when there are none. Details for all of them come from
		/// one request without refresh, and deferred process-area names from one more request. A
		/// workspace with no details still gets a working copy, just without visibility.
		/// </summary>
		public List<WorkspaceWorkingCopy> GetCurrentContributorWorkspaces(ITeamRepository repository, IProgressMonitor monitor) {
			monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_workspaces, 12);

			try {
				List<WorkspaceWorkingCopy> workspaceWorkingCopies = new List<WorkspaceWorkingCopy>();

				monitor.Worked(1);

				Workspace[] workspaces = ScmClient.DefaultInstance.GetCurrentContributorWorkspaces(repository, new SubProgressMonitor(monitor, 5));
				// Returning early avoids the details and name requests when there is nothing to
				// decorate.
				if (workspaces == null || workspaces.Length == 0) {
					return workspaceWorkingCopies;
				}

				List<QueryWorkspace> queryWorkspaces = new List<QueryWorkspace>();

				foreach (Workspace workspace in workspaces) {
					QueryWorkspace queryWorkspace = new QueryWorkspace(repository.ConnectionInfo.RepositoryURI, workspace.ItemId, false, false);
					queryWorkspaces.Add(queryWorkspace);
				}

				// Get visibility details
				List<WorkspaceDetailsDTO> wsDetails = GetWorkspaceDetails(queryWorkspaces, false, new SubProgressMonitor(monitor, 5));
				// Keying details by item id lets the final loop find each workspace's details
				// without relying on result order. Null entries are skipped, and a duplicate id
				// keeps its first entry.
				Dictionary<String, WorkspaceDetailsDTO> wsDetailsMap = new Dictionary<string, WorkspaceDetailsDTO>();
				foreach (WorkspaceDetailsDTO details in wsDetails) {
					if (details != null && !wsDetailsMap.ContainsKey(details.ItemId)) {
						wsDetailsMap.Add(details.ItemId, details);
					}
				}

				List<String> csaIds = new List<String>();
				// Deferred ids are gathered by pairing workspaces and details by index, and only
				// when the ids at that index match. Each process-area id is kept once, so one name
				// request covers all of them.
				for (int i = 0; i < workspaces.Length; i++) {
					Workspace workspace = workspaces[i];
					WorkspaceDetailsDTO details = wsDetails[i];
					if (details != null && details.ItemId.Equals(workspace.ItemId)) {
						ReadScopeDTO readScope = details.ReadScope;
						if (readScope.DefersTo != null) {
							if (!csaIds.Contains(readScope.DefersTo.ItemId)) {
								csaIds.Add(readScope.DefersTo.ItemId);
							}
						}
					}
				}

				// build map of csa info
				Dictionary<String, String> csaMap = new Dictionary<string, string>(); 
				if (csaIds.Count > 0) {
					// One request fetches names for all distinct deferred process areas, e.g. five
					// workspaces deferring to two areas send two ids.
					com.ibm.team.scm.rich.rest.dto.ScmProcessAreaResult csaDetailResult = ScmClient.DefaultInstance.GetProjectAreaDetails(repository, csaIds, new SubProgressMonitor(monitor, 60));
					if (csaDetailResult != null && csaDetailResult.ProcessAreas != null && csaDetailResult.ProcessAreas.Length > 0) {
						foreach (com.ibm.team.scm.rich.rest.dto.ScmProcessArea csa in csaDetailResult.ProcessAreas) {
							if (!csaMap.ContainsKey(csa.ItemId)) {
								csaMap.Add(csa.ItemId, csa.Name);
							}
						}
					}	
				}

				// Each workspace yields exactly one working copy, in input order.
				for (int i = 0; i < workspaces.Length; i++) {
					Workspace workspace = workspaces[i];
					WorkspaceWorkingCopy workspaceWorkingCopy = new WorkspaceWorkingCopy(repository, workspace);
					WorkspaceDetailsDTO details;
					// TryGetValue leaves details null when no entry exists, which skips visibility
					// for that workspace.
					wsDetailsMap.TryGetValue(workspace.ItemId, out details);

					// Add visibility to working copy
					if (details != null) {
						ReadScopeDTO readScope = details.ReadScope;
						SourceArtifactVisibility scmVisibility = new SourceArtifactVisibility(readScope.ReadScope, readScope.DefersTo == null ? null : readScope.DefersTo.ItemId);
						if (readScope.DefersTo != null && csaMap.ContainsKey(readScope.DefersTo.ItemId)) {
							scmVisibility.OptionalDeferToProjectAreaName = csaMap[readScope.DefersTo.ItemId];
						}
						workspaceWorkingCopy.WorkspaceVisibility = scmVisibility;
					}

					workspaceWorkingCopies.Add(workspaceWorkingCopy);
				}

				return workspaceWorkingCopies;
			} finally {
				monitor.Worked(1);
				monitor.Done();
			}
		}

		/// <summary>
		/// Fetches one stream by id and wraps it for its owner. A stream owned by the project area
		/// is attached to the project area. Otherwise it is attached to the first team area of that
		/// project area whose id matches the owner. Visibility is set from the read scope, but no
		/// process-area name is looked up, unlike for workspaces.
		/// </summary>
		public StreamWorkingCopy GetStream(ProjectAreaWorkingCopy projectArea, String workspaceItemId, bool refresh, IProgressMonitor monitor) {
			monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_workspaces, 100);

			try {
				monitor.Worked(10);

				// Team areas are loaded before the stream because the owner may be any of them.
				List<TeamAreaWorkingCopy> teamAreas = ProcessClient.DefaultInstance.GetTeamAreasForProjectArea(projectArea,
																											new SubProgressMonitor(monitor, 20));

				// The project area's Parent serves as the repository for the lookup and for the
				// repository URL below.
				com.ibm.team.scm.rest.dto.WorkspaceDTO queryWorkspaceDTO = ScmClient.DefaultInstance.GetWorkspace(projectArea.Parent, workspaceItemId, new SubProgressMonitor(monitor, 30));

				if (queryWorkspaceDTO == null) {
					return null;
				}

				Workspace workspace = queryWorkspaceDTO.Workspace;

				List<QueryWorkspace> workspaces = new List<QueryWorkspace>();
				QueryWorkspace queryWorkspace = new QueryWorkspace(projectArea.Parent.ConnectionInfo.RepositoryURI, workspace.ItemId, false, false);
				workspaces.Add(queryWorkspace);


				StreamWorkingCopy streamWorkingCopy = null;

				// Fetch visibilty
				List<WorkspaceDetailsDTO> wsDetails = GetWorkspaceDetails(workspaces, refresh, new SubProgressMonitor(monitor, 5));
					
				// Ownership is checked against the project area first, and only then against its
				// team areas.
				if (workspace.Owner.ItemId.Equals(projectArea.DTO.ItemId)) {
					streamWorkingCopy = new StreamWorkingCopy(projectArea, workspace);
				} else {
					foreach (TeamAreaWorkingCopy teamArea in teamAreas) { // get stream from its team area
						if (workspace.Owner.ItemId.Equals(teamArea.ItemId)) {
							streamWorkingCopy = new StreamWorkingCopy(teamArea, workspace);
							break;
						}
					}
				}

				// A null or empty details result leaves the stream without visibility.
				if (wsDetails != null && wsDetails.Count != 0) {
					WorkspaceDetailsDTO details = wsDetails[0];
					if (details != null) {
						ReadScopeDTO readScope = details.ReadScope;
						SourceArtifactVisibility scmVisibility = new SourceArtifactVisibility(readScope.ReadScope, readScope.DefersTo == null ? null : readScope.DefersTo.ItemId);
						streamWorkingCopy.StreamVisibility = scmVisibility;
					}
				}

				return streamWorkingCopy;
			} finally {
				monitor.Worked(10);
				monitor.Done();
			}
		}

		/// <summary>
		/// Lists a project area's streams as working copies, one per stream in the order returned,
		/// or an empty list when there are none. Team areas are loaded first so that each stream
		/// can be attached to its owning project or team area. Details come from one request
		/// without refresh and are matched by item id. Only the read scope and deferred id are set;
		/// no process-area names are fetched.
		/// </summary>
		public List<StreamWorkingCopy> GetStreamsForProjectArea(ProjectAreaWorkingCopy projectArea, IProgressMonitor monitor) {
			monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_workspaces, 17);

			try {
				List<StreamWorkingCopy> streamWorkingCopies = new List<StreamWorkingCopy>();

				monitor.Worked(1);

				List <TeamAreaWorkingCopy> teamAreas = ProcessClient.DefaultInstance.GetTeamAreasForProjectArea(projectArea, 
																												new SubProgressMonitor(monitor, 20));

				Workspace[] workspaces = ScmClient.DefaultInstance.GetStreamsForProjectArea(projectArea, new SubProgressMonitor(monitor, 5));
				if (workspaces == null || workspaces.Length == 0) {
					return streamWorkingCopies;
				}

				List<QueryWorkspace> queryWorkspaces = new List<QueryWorkspace>();

				foreach (Workspace workspace in workspaces) {
					QueryWorkspace queryWorkspace = new QueryWorkspace(projectArea.Parent.ConnectionInfo.RepositoryURI, workspace.ItemId, false, false);
					queryWorkspaces.Add(queryWorkspace);
				}

				// Fetch visibilty
				List<WorkspaceDetailsDTO> wsDetails = GetWorkspaceDetails(queryWorkspaces, false, new SubProgressMonitor(monitor, 5));
				// Keying details by item id makes the lookup below independent of result order; a
				// duplicate id keeps its first entry.
				Dictionary<String, WorkspaceDetailsDTO> wsDetailsMap = new Dictionary<string, WorkspaceDetailsDTO>();
				foreach (WorkspaceDetailsDTO details in wsDetails) {
					if (details != null && !wsDetailsMap.ContainsKey(details.ItemId)) {
						wsDetailsMap.Add(details.ItemId, details);
					}
				}

				for (int i = 0; i < workspaces.Length; i++) {
					Workspace workspace = workspaces[i];

					StreamWorkingCopy streamWorkingCopy = null;

					// Same owner rule as GetStream: the project area first, then the first team
					// area whose id matches.
					if (workspace.Owner.ItemId.Equals(projectArea.DTO.ItemId)) {
						streamWorkingCopy = new StreamWorkingCopy(projectArea, workspace);
					} else {
						foreach (TeamAreaWorkingCopy teamArea in teamAreas) { // get stream from its team area
							if (workspace.Owner.ItemId.Equals(teamArea.ItemId)) {
								streamWorkingCopy = new StreamWorkingCopy(teamArea, workspace);
								break;
							}
						}
					}

					// Add visibility to working copy
					WorkspaceDetailsDTO details;
					// A stream with no details entry keeps its working copy but gets no
					// visibility.
					wsDetailsMap.TryGetValue(workspace.ItemId, out details);
					if (details != null) {
						ReadScopeDTO readScope = details.ReadScope;
						SourceArtifactVisibility scmVisibility = new SourceArtifactVisibility(readScope.ReadScope, readScope.DefersTo == null ? null : readScope.DefersTo.ItemId);
						streamWorkingCopy.StreamVisibility = scmVisibility;
					}
					
					streamWorkingCopies.Add(streamWorkingCopy);
				}

				return streamWorkingCopies;
			} finally {
				monitor.Worked(1);
				monitor.Done();
			}
		}

		#region Get workspace details

		/// <summary>
		/// Defaults refresh to true, so callers of this form always get refreshed details.
		/// </summary>
		public List<WorkspaceDetailsDTO> GetWorkspaceDetails(List<QueryWorkspace> workspaces, IProgressMonitor monitor) {
			return GetWorkspaceDetails(workspaces, true, monitor);
		}

		/// <summary>
		/// Passes the caller's refresh flag to the four-argument overload with the last argument
		/// fixed at 20.
		/// </summary>
		public List<WorkspaceDetailsDTO> GetWorkspaceDetails(List<QueryWorkspace> workspaces, bool refresh, IProgressMonitor monitor) {
			int LIMIT = 20;
			return GetWorkspaceDetails(workspaces, refresh, LIMIT, monitor);
		}

		#endregion


	}
}
