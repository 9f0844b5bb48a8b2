/*
 * Releases the locks on files in the streams that their workspaces flow to. Each Run overload
 * turns its input into an array of ParmsUnlock entries and sends all of them in one
 * FilesystemClient.UnlockResources call. The inputs are file item wrappers, resource DTOs crossed
 * with given streams, or local full paths. Each entry names a repository and stream, a component,
 * the file item and the current logged-in contributor. For wrappers and paths the stream is found
 * in two steps: GetFlowTargetId reads the workspace's current flow entry, then the string overload
 * of GetFlowTargetStreamId keeps that target only if it is a stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.common.wrappers;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.locks;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.repository;
using com.ibm.team.repository.client.internalimpl;
using com.ibm.team.repository.common;
using com.ibm.team.RTC.NET.diagnostic;
using com.ibm.team.scm.common.wrappers;

namespace com.ibm.team.filesystem.client.operations
{
	/// <summary>
	/// An operation whose Run(IProgressMonitor) unlocks the wrappers given to the constructor; the
	/// path overload uses the same dispatcher, and the static overload works without an instance.
	/// </summary>
	public class UnlockResourcesOperation : AbstractOperation
    {
        /// <summary>
        /// Files unlocked by Run(IProgressMonitor); the list reference is stored as given, so
        /// caller changes made before Run are seen.
        /// </summary>
        private readonly List<FileItemWrapper> fileItemWrappers;

        /// <summary>
        /// Passed through to FilesystemClient.UnlockResources by the instance overloads; the static
        /// overload takes its own dispatcher.
        /// </summary>
        private Dispatcher dispatcher;

	    /// <summary>
	    /// Set only by Run(IProgressMonitor) and only once a request was sent; it stays unset when
	    /// no wrapper had a target stream.
	    /// </summary>
	    public UnlockResourcesResultDTO Result { get; private set; }

        public UnlockResourcesOperation(Dispatcher dispatcher, List<FileItemWrapper> fileItemWrappers)
        {
            this.dispatcher = dispatcher;
            this.fileItemWrappers = fileItemWrappers;
        }

		public override Boolean Run(IProgressMonitor monitor)
        {
			// 100 units in all: 5 now, 50 for building entries, 40 for the server call and 5 in
			// the finally block.
			monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_UnlockingResources, 100);
			monitor.Worked(5);

			try
			{
				SubProgressMonitor prepareMonitor = new SubProgressMonitor(monitor, 50);
				// One slot per wrapper; slots for wrappers without a target stream stay empty and
				// are trimmed after the loop.
				ParmsUnlock[] locksAll = new ParmsUnlock[fileItemWrappers.Count];
				int locksAllIndex = 0;
				try
				{
					// Each wrapper is given 10 ticks, 8 for finding its stream and 2 once its
					// entry is built, so 3 wrappers make 30 ticks; a skipped wrapper uses only its
					// 8.
					prepareMonitor.BeginWork(FilesystemClientResources.FilesystemClient_Operation_UnlockingResources, 10*fileItemWrappers.Count);
					foreach (FileItemWrapper fileItemWrapper in fileItemWrappers)
					{
						String targetStreamItemId = GetFlowTargetStreamId(fileItemWrapper,
							new SubProgressMonitor(prepareMonitor, 8));

						// A wrapper with no stream gets no entry and no per-item cancel check.
						if (!string.IsNullOrEmpty(targetStreamItemId))
						{
							ParmsUnlock unlock = new ParmsUnlock();
							unlock.workspace = new ParmsWorkspace();

							// A sync component DTO carries the target's repository URL, which may
							// differ from the wrapper's own; the same choice is made when finding
							// the target id, so the URL and stream id match.
							if (fileItemWrapper.ComponentWrapper != null &&
								fileItemWrapper.ComponentWrapper.DescribingDTO != null &&
								fileItemWrapper.ComponentWrapper.DescribingDTO is ComponentSyncDTO)
							{
								ComponentSyncDTO component = fileItemWrapper.ComponentWrapper.DescribingDTO as ComponentSyncDTO;
								unlock.workspace.repositoryUrl = component.TargetRepositoryUrl;
							}
							else
							{
								unlock.workspace.repositoryUrl = fileItemWrapper.RepositoryURL;
							}
							unlock.workspace.workspaceItemId = targetStreamItemId;
							unlock.componentItemId = fileItemWrapper.ComponentId;
							unlock.versionable = new ParmsVersionable();
							unlock.versionable.itemId = fileItemWrapper.FileItemId;
							unlock.versionable.versionableItemType = "file";

							// The contributor is resolved through the wrapper's RepositoryURL, not
							// through the target URL chosen above.
							ITeamRepository teamRepository =
								TeamRepositoryClient.DefaultInstance.GetTeamRepository(fileItemWrapper.RepositoryURL);
							Contributor currentLoggedInContributor =
								TeamRepositoryClient.DefaultInstance.GetCurrentLoggedInContributor(teamRepository);
							unlock.contributorItemId = currentLoggedInContributor.ItemId;

							// locksAllIndex counts filled slots and is the length used for
							// trimming.
							locksAll[locksAllIndex++] = unlock;

							prepareMonitor.Worked(2);

							// Throws FilesystemOperationCancelledException if the user cancelled,
							// so no partial request is sent.
							ProgressMonitorUtil.CheckCancel(prepareMonitor);
						}
					}
				}
				finally
				{
					prepareMonitor.Done();
				}

				// Trims unfilled trailing slots; for example 5 wrappers with 3 target streams
				// leave an array of 3.
				Array.Resize(ref locksAll, locksAllIndex);

                if (locksAll.Length == 0)
                {
					// Nothing to unlock, so false is returned without a server call.
					return false;
                }

				ProgressMonitorUtil.CheckCancel(monitor);

				ParmsUnlockResources parms = new ParmsUnlockResources();
				parms.locks = locksAll;
				parms.lockDilemmaHandler = new ParmsLockDilemmaHandler();
				// Passes "no" for the case where the current user does not own a lock; the path
				// overload passes "continue" here.
				parms.lockDilemmaHandler.currentUserDoesntOwnLock = "no";
				Result = FilesystemClient.DefaultInstance.UnlockResources(dispatcher, parms, new SubProgressMonitor(monitor, 40));

				// True unless the server's result reports cancellation.
				return !Result.Cancelled;
			}
			finally
			{
				// Runs on every exit, including the early return and exceptions, so the monitor is
				// always finished.
				monitor.Worked(5);
				monitor.Done();
			}
        }

		/// <summary>
		/// Unlock resources
		/// </summary>
		/// <param name="dispatcher">the dispatcher</param>
		/// <param name="resources">resources</param>
		/// <param name="streams">streams where resources are shared</param>
		/// <param name="monitor">a monitor to track the progress</param>
		/// <returns>operation result</returns>
		/// <exception cref="FilesystemOperationCancelledException">if user canceled</exception>
		public static UnlockResourcesResultDTO Run(Dispatcher dispatcher, ResourcePropertiesDTO[] resources, WorkspaceWrapper[] streams, IProgressMonitor monitor)
		{
			// Returns before the monitor is begun, so a null input leaves the monitor untouched.
			if (resources == null || streams == null)
			{
				return null;
			}

			monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_UnlockingResources, 100);
			monitor.Worked(5);

			try
			{
				// One entry per stream and resource pair; 2 streams and 3 resources give 6
				// entries, and every slot is filled, so no trimming is needed.
				ParmsUnlock[] locksAll = new ParmsUnlock[resources.Length*streams.Length];
				int locksAllIndex = 0;
				// This overload uses 5 + 30 + 50 + 5 = 90 of its 100 units.
				SubProgressMonitor prepareMonitor = new SubProgressMonitor(monitor, 30);
				try
				{
					prepareMonitor.BeginWork(FilesystemClientResources.FilesystemClient_Operation_UnlockingResources, resources.Length * streams.Length);

					foreach (WorkspaceWrapper stream in streams)
					{
						foreach (ResourcePropertiesDTO resourceProperties in resources)
						{
							ParmsUnlock unlock = new ParmsUnlock();
							unlock.workspace = new ParmsWorkspace();
							// The stream is taken as given; no flow target lookup is made here.
							unlock.workspace.repositoryUrl = stream.RepositoryURL;
							unlock.workspace.workspaceItemId = stream.ItemId;
							unlock.componentItemId = resourceProperties.Share.ComponentItemId;
							unlock.versionable = new ParmsVersionable();
							unlock.versionable.itemId = resourceProperties.ItemId;
							unlock.versionable.versionableItemType = "file";

							// Looked up by the share's repository id; when no repository is found,
							// contributorItemId is left unset.
							ITeamRepository teamRepository = TeamRepositoryClient.DefaultInstance.GetTeamRepositoryById(resourceProperties.Share.RepositoryId);
							if (teamRepository != null)
							{
								Contributor currentLoggedInContributor = TeamRepositoryClient.DefaultInstance.GetCurrentLoggedInContributor(teamRepository);
								unlock.contributorItemId = currentLoggedInContributor.ItemId;
							}

							locksAll[locksAllIndex++] = unlock;

							// One tick per pair, matching the total begun above.
							prepareMonitor.Worked(1);
						}
					}
				}
				finally
				{
					prepareMonitor.Done();
				}

                // Zero length happens only when resources or streams is empty.
                if (locksAll.Length == 0)
                {
                    return null;
                }

				// The loop has no per-item cancel check; cancellation is tested only here, before
				// the server call.
				ProgressMonitorUtil.CheckCancel(monitor);

				ParmsUnlockResources parms = new ParmsUnlockResources();
				parms.locks = locksAll;
				parms.lockDilemmaHandler = new ParmsLockDilemmaHandler();
				parms.lockDilemmaHandler.currentUserDoesntOwnLock = "no";

				// The result is returned to the caller and not stored in Result.
				return FilesystemClient.DefaultInstance.UnlockResources(dispatcher, parms, new SubProgressMonitor(monitor, 50));
			}
			finally
			{
				monitor.Worked(5);
				monitor.Done();
			}
		}

		/// <summary>
		/// Unlock resources
		/// </summary>
		/// <param name="resourcesFullPath">resources to unlock</param>
		/// <param name="monitor">a monitor to track the progress</param>
		/// <returns>operation result</returns>
		/// <exception cref="FilesystemOperationCancelledException">if user canceled</exception>
		public UnlockResourcesResultDTO Run(List<string> resourcesFullPath, IProgressMonitor monitor)
		{
			// 100 units: 5 now, 20 for resolving paths, 30 for building entries, 40 for the server
			// call and 5 in finally.
			monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_UnlockingResources, 100);
			monitor.Worked(5);

			try
			{
				// convert resources full paths to resources dtos containing repository id and component interchange id
				ResourcesDTO resourcesDTO = GetResourcesDTO(resourcesFullPath,	new SubProgressMonitor(monitor, 20));

                // Returns null when the paths resolve to no resource properties.
                if(resourcesDTO == null || resourcesDTO.ResourceProperties == null || resourcesDTO.ResourceProperties.Length == 0)
				{
					return null;
                }

				SubProgressMonitor prepareMonitor = new SubProgressMonitor(monitor, 30);
                // One slot per resolved resource; resources without a target stream are trimmed
                // later.
                ParmsUnlock[] locksAll = new ParmsUnlock[resourcesDTO.ResourceProperties.Length];
				int locksAllIndex = 0;
                try
                {
					// 10 ticks per resource: 8 for finding its stream and 2 once its entry is
					// built.
					prepareMonitor.BeginWork(FilesystemClientResources.FilesystemClient_Operation_UnlockingResources,
						10 * resourcesDTO.ResourceProperties.Length);
                    foreach (ResourcePropertiesDTO resourceProperties in resourcesDTO.ResourceProperties)
                    {
                        // set target for each resource
                        String targetStreamItemId = GetFlowTargetStreamId(resourceProperties,
                            new SubProgressMonitor(prepareMonitor, 8));

                        if (!string.IsNullOrEmpty(targetStreamItemId))
                        {
                            ParmsUnlock unlock = new ParmsUnlock();
                            unlock.workspace = new ParmsWorkspace();
                            // The URL is derived from the share's repository id, the same way the
                            // stream lookup derived it.
                            unlock.workspace.repositoryUrl = FilesystemClient.DefaultInstance.GetRepositoryUrl(resourceProperties.Share.RepositoryId);
							unlock.workspace.workspaceItemId = targetStreamItemId;
							unlock.componentItemId = resourceProperties.Share.ComponentItemId;
                            unlock.versionable = new ParmsVersionable();
                            unlock.versionable.itemId = resourceProperties.ItemId;
                            unlock.versionable.versionableItemType = "file";

							ITeamRepository teamRepository =
								TeamRepositoryClient.DefaultInstance.GetTeamRepositoryById(resourceProperties.Share.RepositoryId);
							// When the repository id is not known locally, contributorItemId stays
							// unset.
							if (teamRepository != null)
							{
								Contributor currentLoggedInContributor =
									TeamRepositoryClient.DefaultInstance.GetCurrentLoggedInContributor(teamRepository);
								unlock.contributorItemId = currentLoggedInContributor.ItemId;
							}

							locksAll[locksAllIndex++] = unlock;

							prepareMonitor.Worked(2);

                            ProgressMonitorUtil.CheckCancel(prepareMonitor);
                        }
                    }
                }
                finally
                {
                    prepareMonitor.Done();
                }

				// Drops slots left empty by resources whose workspace had no stream target.
				Array.Resize(ref locksAll, locksAllIndex);

                if (locksAll.Length == 0)
                {
					return null;
                }

				ProgressMonitorUtil.CheckCancel(monitor);

				ParmsUnlockResources parms = new ParmsUnlockResources();
				parms.locks = locksAll;
				parms.lockDilemmaHandler = new ParmsLockDilemmaHandler();
				// Passes "continue" for locks the current user does not own, unlike the "no" of
				// the other two overloads.
				parms.lockDilemmaHandler.currentUserDoesntOwnLock = "continue";

				// Returns the result directly; Result is not set by this overload.
				return FilesystemClient.DefaultInstance.UnlockResources(dispatcher, parms, new SubProgressMonitor(monitor, 40));
			}
			finally
			{
				monitor.Worked(5);
				monitor.Done();
			}
		}

		/// <summary>
		/// Get resources properties dto
		/// </summary>
		/// <param name="resourcesFullPaths">full paths of resources</param>
		/// <param name="monitor">a monitor to track the progress</param>
		/// <returns>resources dto</returns>
		/// <exception cref="FilesystemOperationCancelledException">if user canceled the operation</exception>
		private static ResourcesDTO GetResourcesDTO(List<string> resourcesFullPaths, IProgressMonitor monitor)
		{
			// 10 units: 2 for getting the REST client and 8 for the properties request.
			monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_UnlockingResources, 10);

			try
			{
				IFilesystemRestClient client =
					FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));

				ParmsResourceProperties parms = new ParmsResourceProperties();
				// All paths go in one request, so a single call resolves every resource.
				parms.fullResourcePaths = resourcesFullPaths.ToArray();
				parms.computeFully = false;

				return client.getResourceProperties(parms, new SubProgressMonitor(monitor, 8));
			}
			finally
			{
				monitor.Done();
			}
		}

		/// <summary>
		/// Gets the target stream id for file item
		/// </summary>
		/// <param name="wrapper">file item</param>
		/// <param name="monitor">a monitor to track the progress</param>
		/// <returns>the target stream id if successful and could determine otherwise null</returns>
		/// <exception cref="FilesystemOperationCancelledException">if user canceled the operation</exception>
		private static String GetFlowTargetStreamId(FileItemWrapper wrapper, IProgressMonitor monitor)
		{
			// A null wrapper yields null before its monitor is begun.
			if (wrapper == null)
			{
				return null;
			}

			monitor = ProgressMonitorUtil.BeginWork(monitor, string.Format(FilesystemClientResources.FilesystemClient_Operation_UnlockingFile, wrapper.Name), 10);

			try
			{
				String targetId = null;
				String targetRepositoryUrl = null;

				// A sync DTO already names the target workspace, so the workspace details lookup
				// is skipped and its 4 ticks are counted directly.
				if (wrapper.ComponentWrapper != null &&
					wrapper.ComponentWrapper.DescribingDTO != null &&
					wrapper.ComponentWrapper.DescribingDTO is ComponentSyncDTO)
				{
					ComponentSyncDTO component = wrapper.ComponentWrapper.DescribingDTO as ComponentSyncDTO;
					targetId = component.TargetWorkspaceItemId;
					targetRepositoryUrl = component.TargetRepositoryUrl;

					monitor.Worked(4);
				}
				else
				{
					targetRepositoryUrl = wrapper.RepositoryURL;
					// Otherwise the target comes from the current flow entry of the wrapper's own
					// workspace.
					targetId = GetFlowTargetId(wrapper.Name, wrapper.RepositoryURL, wrapper.WorkspaceId, new SubProgressMonitor(monitor, 4));
				}

                // The target id may not be a stream; the second lookup returns a stream id or
                // null.
                if (!string.IsNullOrEmpty(targetId))
                {
					return GetFlowTargetStreamId(wrapper.Name, targetRepositoryUrl, targetId, new SubProgressMonitor(monitor, 6));
                }

				return null;
			}
			finally
			{
				monitor.Done();
			}
		}

		/// <summary>
		/// Gets the target stream id for resource
		/// </summary>
		/// <param name="propertiesDTO">resource</param>
		/// <param name="monitor">a monitor to track the progress</param>
		/// <returns>the target stream id</returns>
		/// <exception cref="FilesystemOperationCancelledException">if user canceled the operation</exception>
		private static String GetFlowTargetStreamId(ResourcePropertiesDTO propertiesDTO, IProgressMonitor monitor)
		{
			// The file name is used only in progress text and trace messages.
			String fileName = Path.GetFileName(propertiesDTO.FullPath);
			monitor = ProgressMonitorUtil.BeginWork(monitor, string.Format(FilesystemClientResources.FilesystemClient_Operation_UnlockingFile, fileName), 10);

			try
			{
				// A resource with no share, or a repository id with no known URL, yields null.
				if (propertiesDTO.Share != null)
				{
					String repositoryUrl = FilesystemClient.DefaultInstance.GetRepositoryUrl(propertiesDTO.Share.RepositoryId);
					if (repositoryUrl != null)
					{
						// The share's ContextItemId is used as the workspace whose flow target is
						// read.
						String targetId = GetFlowTargetId(fileName, repositoryUrl, propertiesDTO.Share.ContextItemId,
							new SubProgressMonitor(monitor, 4));

						if (!string.IsNullOrEmpty(targetId))
						{
							return GetFlowTargetStreamId(fileName, repositoryUrl, targetId, new SubProgressMonitor(monitor, 6));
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
		/// Gets the flow target for workspace as string.
		/// This can be a component id or a stream id.
		/// </summary>
		/// <param name="fileName">file name</param>
		/// <param name="repositoryUrl">repository</param>
		/// <param name="workspaceId">workspace id</param>
		/// <param name="monitor">a monitor to track the progress</param>
		/// <returns>the target id if successful otherwise null</returns>
		/// <exception cref="FilesystemOperationCancelledException">if user canceled the operation</exception>
		private static String GetFlowTargetId(String fileName, String repositoryUrl, String workspaceId, IProgressMonitor monitor)
		{
			monitor = ProgressMonitorUtil.BeginWork(monitor, string.Format(FilesystemClientResources.FilesystemClient_Operation_UnlockingFile, fileName), 10);

			try
			{
				String targetId = null;
				// 8 of this monitor's 10 ticks go to the details request.
				WorkspaceDetailsDTO workspaceDetailsDTO = FilesystemClient.DefaultInstance.GetWorkspaceDetails(repositoryUrl,
					workspaceId, false, true, new SubProgressMonitor(monitor, 8));

				if (workspaceDetailsDTO != null && workspaceDetailsDTO.FlowEntries != null)
				{
					// The first entry marked CurrentFlow wins; later entries are not read.
					foreach (WorkspaceFlowEntryDTO workspaceFlowEntryDTO in workspaceDetailsDTO.FlowEntries)
					{
						if (workspaceFlowEntryDTO.CurrentFlow)
						{
							targetId = workspaceFlowEntryDTO.WorkspaceItemId;
							break;
						}
					}
				}

				// With no details, no flow entries or no current flow, a warning is traced and
				// null is returned.
				if (string.IsNullOrEmpty(targetId))
				{
					RTCTrace
						.Msg(TraceLevel.Warning,
							 string.Format(
								 "UnockResourcesOperation.GetFlowTargetId(): Cound not found flow target for resource {0}.",
								 fileName));
				}

				return targetId;
			}
			finally
			{
				monitor.Done();
			}
		}

		/// <summary>
		/// Get the flow target for workspace as stream id.
		/// Note: this function assumes that the workspace has got a flow target.
		/// </summary>
		/// <param name="fileName">file name</param>
		/// <param name="repositoryUrl">repository</param>
		/// <param name="flowTargetId">the id of the flow target of workspace</param>
		/// <param name="monitor">a monitor to track the progress</param>
		/// <returns>the id of flow target stream if successful otherwise null</returns>
		/// <exception cref="FilesystemOperationCancelledException">if user canceled the operation</exception>
		private static String GetFlowTargetStreamId(String fileName, String repositoryUrl, String flowTargetId, IProgressMonitor monitor)
		{
			monitor = ProgressMonitorUtil.BeginWork(monitor, string.Format(FilesystemClientResources.FilesystemClient_Operation_LockingFile, fileName), 10);

			try
			{
				// The flow target is looked up again to learn whether it is a stream.
				WorkspaceDetailsDTO targetWorkspaceDetailsDTO = FilesystemClient.DefaultInstance.GetWorkspaceDetails(repositoryUrl,
					flowTargetId, false, true, new SubProgressMonitor(monitor, 8));

				if (targetWorkspaceDetailsDTO != null)
				{
					// Only a target whose Stream flag is set yields an id; any other target is
					// traced as a warning and null is returned.
					if (targetWorkspaceDetailsDTO.Stream)
					{
						return targetWorkspaceDetailsDTO.ItemId;
					}

					RTCTrace.Msg(TraceLevel.Warning,
						 string.Format(
							 "UnlockResourcesOperation.GetFlowTargetStreamId(): Flow target {0} for resource {1} is not a stream.",
							 targetWorkspaceDetailsDTO.Name,
							 fileName));
				}

				return null;
			}
			finally
			{
				monitor.Done();
			}
		}
    }
}
