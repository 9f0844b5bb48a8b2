/*
 * Conflict resolution, resource property reads and updates, remote file download and sharing for a
 * copy file area, each sent through the filesystem REST client or the SCM client. Most public
 * methods follow one pattern: begin a progress monitor with a fixed total, give slices of it to
 * SubProgressMonitors for obtaining the REST client and for the remote call, and call Done in a
 * finally block. Remote content flows from GetPreviousInRepositoryFile, which picks a base state
 * from the sync status, to the private GetRemoteFile, which reads share details, to the public
 * GetRemoteFile, which writes a read-only copy under the temp folder. ShareToNewComponent and
 * ShareToNewWorkspace first create a component or workspace, then all sharing paths end in the
 * private ShareToComponent, which builds a single share request and passes it to Share.
 */
namespace com.ibm.team.filesystem.client {
    using com.ibm.team.filesystem.rest.client.conflict;
    using com.ibm.team.filesystem.client.rest.parameters;
    using com.ibm.team.foundation.core.operationrunner;
    using com.ibm.team.filesystem.client.resources;
    using com.ibm.team.scm.rest.dto;
    using com.ibm.team.repository.common;
    using com.ibm.team.repository.client.internalimpl;
    using com.ibm.team.repository.client;
    using com.ibm.team.scm.client;
    using com.ibm.team.filesystem.rest.client.resource;
    using com.ibm.team.filesystem.rest.client.sync;
    using com.ibm.team.repository.common.exception;
    using com.ibm.team.foundation.dtos;
    using com.ibm.team.repository.service.rest.internalimpl;
    using com.ibm.team.filesystem.rest.client.share;
    using com.ibm.team.scm;
    using com.ibm.team.scm.common;
    using System;
    using com.ibm.team.filesystem.service.rest;
    using com.ibm.team.filesystem.rest.client.core;
    using com.ibm.team.filesystem.client.dilemma;

    public partial class FilesystemClient {
        /// <summary>
        /// Of the 10 units of work, 2 go to obtaining the REST client for the copy file area and 8
        /// to the post call; Done runs in finally, so the monitor is finished even when either step
        /// throws.
        /// </summary>
        public ResolveWithProposedResultDTO ResolveWithProposed(string cfa, ParmsResolveWithProposed parms, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_resolve_with_proposed, 10);
            try {
                IFilesystemRestClient fsRestClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa, new SubProgressMonitor(monitor, 2));
                return fsRestClient.postResolveWithProposed(parms, new SubProgressMonitor(monitor, 8));
            }
            finally {
                monitor.Done();
            }
        }

        /// <summary>
        /// Same shape as ResolveWithProposed, but it posts a merged resolution and reports under
        /// the resolve conflicts task name.
        /// </summary>
        public ResolveAsMergedResultDTO ResolveAsMerged(string cfa, ParmsResolveAsMerged parms, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_resolve_conflicts, 10);
            try {
                IFilesystemRestClient fsRestClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa, new SubProgressMonitor(monitor, 2));
                return fsRestClient.postResolveAsMerged(parms, new SubProgressMonitor(monitor, 8));
            }
            finally {
                monitor.Done();
            }
        }

        /// <summary>
        /// Returns null without contacting the server when any required string is empty or the
        /// repository is null; targetWsItemId and targetRepositoryUri are exempt because they can
        /// be looked up below.
        /// </summary>
        public VersionableDTO GetRemoteItemInfo(ITeamRepository repository, string resourcePath, string sandboxPath, string wsItemId, string targetWsItemId, string targetRepositoryUri, string compItemId, string remotePath, IProgressMonitor monitor) {
            if (string.IsNullOrEmpty(resourcePath) || string.IsNullOrEmpty(sandboxPath) || string.IsNullOrEmpty(wsItemId) || string.IsNullOrEmpty(compItemId) || string.IsNullOrEmpty(remotePath) || repository == null) {
                return null;
            }
            // 20 units in total: 10 for the flow target lookup, when it is needed, and 10 for the
            // versionable query.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.GET_LATEST_STATUS, 20);

            bool isTargetRepositoryLoggedIn;
            // If either target value is missing, both are replaced by the out values of
            // GetFlowTargetInfo. For example, a supplied targetWsItemId paired with an empty URI
            // is discarded and both are recomputed.
            if (string.IsNullOrEmpty(targetWsItemId) || string.IsNullOrEmpty(targetRepositoryUri)) {
                string targetWorkspaceName = null;
                isTargetRepositoryLoggedIn = false;
                // A false result means no flow target could be resolved, so the method returns
                // null.
                if (!GetFlowTargetInfo(repository, resourcePath, sandboxPath, wsItemId, compItemId, out targetRepositoryUri, out isTargetRepositoryLoggedIn, out targetWsItemId, out targetWorkspaceName, new SubProgressMonitor(monitor, 10))) {
                    return null;
                }
            }

            VersionableDTO remoteVersionInfo = null;
            try {
                // The target repository is looked up by URI; when none is found the result stays
                // null.
                ITeamRepository targetRepository = TeamRepositoryClient.DefaultInstance.GetTeamRepository(targetRepositoryUri);
                if (targetRepository != null) {
                    remoteVersionInfo = ScmClient.DefaultInstance.GetVersionableForPath(targetRepository, targetWsItemId, compItemId, remotePath, new SubProgressMonitor(monitor, 10));
                }
            } catch (Exception ex) {
                com.ibm.team.RTC.NET.diagnostic.RTCTrace.Exception(ex);
            }
            monitor.Done();
            return remoteVersionInfo;
        }

        /// <summary>
        /// Returns the path of a local copy of the version the file is compared against: the before
        /// state for an outgoing change, the common ancestor for a conflict, and otherwise the
        /// current state. The resource must be shared (it must have a StateId) or an exception is
        /// thrown.
        /// </summary>
        public string GetPreviousInRepositoryFile(string copyFileArea, string resourcePath) {
            ResourcePropertiesDTO resourceProperties = this.GetResourceProperties(copyFileArea, resourcePath, null);
            if (string.IsNullOrEmpty(resourceProperties.StateId)) {
                throw new Exception(String.Format(FilesystemClientResources.FilesystemClient_error_resource_not_shared, resourcePath));
            }
            string baseStateId = null;
            object sync;
            // The status is nullable; null, like any status other than Outgoing or Conflict, falls
            // to the default branch.
            FilesystemClient.SyncStatus? syncStatus = this.GetSyncStatus(copyFileArea, resourcePath, out sync, null);
            switch (syncStatus) {
                case FilesystemClient.SyncStatus.Outgoing:
                    ChangeSyncDTO changeSync = sync as ChangeSyncDTO;
                    baseStateId = changeSync.BeforeStateId;
                    break;
                case FilesystemClient.SyncStatus.Conflict:
                    ConflictSyncDTO conflictSync = sync as ConflictSyncDTO;
                    baseStateId = conflictSync.CommonAncestorVersionableStateId;
                    break;
                default:
                    baseStateId = resourceProperties.StateId;
                    break;
            }
            // A null monitor is passed, so progress for the download is not reported to any
            // caller.
            return this.GetRemoteFile(copyFileArea, resourcePath, baseStateId, null);
        }

        /// <summary>
        /// Resolves the repository, workspace (the share's ContextItemId), component and item from
        /// the resource's share, and takes the file name from the last segment of FullPath. It
        /// throws when the resource is not shared or its repository is not registered with the
        /// client. Only 4 of its 5 units are handed to sub monitors; Done completes the rest.
        /// </summary>
        private string GetRemoteFile(string copyFileArea, string resourcePath, string stateId, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_merge_output, 5);
            try {
                ResourcePropertiesDTO resourceProperties = this.GetResourceProperties(copyFileArea, resourcePath, new SubProgressMonitor(monitor, 2));
                if (resourceProperties.Shared) {
                    ShareDTO shareable = resourceProperties.Share;
                    ITeamRepositoryClient repositoryClient = TeamRepositoryClient.DefaultInstance;
                    ITeamRepository repository = repositoryClient.GetTeamRepositoryById(shareable.RepositoryId);
                    if (repository == null) {
                        // The exception carries the missing repository id together with the list
                        // of repositories currently known to the platform.
                        throw new UnknownRepositoryException(shareable.RepositoryId, TeamPlatform.GetTeamRepositoryClient().GetTeamRepositories());
                    }
                    string fileName = PathUtil.GetFileNameFromPath(resourceProperties.FullPath);
                    return this.GetRemoteFile(repository, shareable.ContextItemId, shareable.ComponentItemId, resourceProperties.ItemId, stateId, fileName, new SubProgressMonitor(monitor, 2));
                }
                throw new Exception(FilesystemClientResources.FilesystemClient_error_file_not_shared);
            }
            finally {
                monitor.Done();
            }
        }

        /// <summary>
        /// Writes the content of one item state to %TEMP%/.jazz/{itemId}{stateId}/{fileName} and
        /// returns that path. The file name must be non-null and must not contain the platform
        /// directory separator, so the file always lands directly inside the per-state folder.
        /// </summary>
        public string GetRemoteFile(ITeamRepository repository, string workspaceId, string componentId, string itemId, string stateId, string fileName, IProgressMonitor monitor) {
            if (fileName == null || fileName.Contains(System.IO.Path.DirectorySeparatorChar.ToString())) {
                throw new ArgumentException(String.Format(FilesystemClientResources.FilesystemClient_error_invalid_file_name, fileName));
            }
            // 4 units: 1 for the .jazz folder, 1 for the per-state folder and 2 for the content
            // download.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_load_remote_file, 4);
            string filePath;
            try {
                monitor.Subtask = FilesystemClientResources.FilesystemClient_operation_create_temp_folder;
                string repoFolder =com.ibm.team.foundation.core.io.ResilientPath.Combine(System.IO.Path.GetTempPath(), ".jazz");
                if (!System.IO.Directory.Exists(repoFolder)) {
                    System.IO.Directory.CreateDirectory(repoFolder);
                }
                monitor.Worked(1);

                // The item id and state id are concatenated without a separator, giving each item
                // and state pair its own folder; a repeated request for the same pair reuses that
                // folder and path.
                string folderForFileState =com.ibm.team.foundation.core.io.ResilientPath.Combine(repoFolder, itemId + stateId);
                if (!System.IO.Directory.Exists(folderForFileState)) {
                    System.IO.Directory.CreateDirectory(folderForFileState);
                }
                monitor.Worked(1);

                filePath = com.ibm.team.foundation.core.io.ResilientPath.Combine(folderForFileState, fileName);

                // delete previous file, if it exists
                System.IO.FileInfo repoFileInfo = new System.IO.FileInfo(filePath);
                // A copy left by an earlier call is read-only, because it is marked so at the end
                // of this method, so the flag is cleared before Delete.
                if (repoFileInfo.Exists) {
                    if ((repoFileInfo.Attributes & System.IO.FileAttributes.ReadOnly) != 0) {
                        repoFileInfo.Attributes &= ~System.IO.FileAttributes.ReadOnly;
                    }
                    try {
                        repoFileInfo.Delete();
                    } catch (Exception ex) {
                        com.ibm.team.RTC.NET.diagnostic.RTCTrace.Msg(System.Diagnostics.TraceLevel.Info, "Failed to delete file at path: " + filePath + ": " + ex);
                        return filePath;
                    }
                }

                // With no state id nothing is fetched: a new empty file from GetTempFileName is
                // returned instead of the per-state path.
                if (string.IsNullOrEmpty(stateId)) {
                    return System.IO.Path.GetTempFileName();
                }
                // The content service is resolved through the service interface manager of the
                // given repository, not through the copy file area's REST client.
                com.ibm.team.repository.service.rest.ServiceInterfaceManager manager = RepositoryRestServiceProxy.DefaultInstance.GetServiceInterfaceManagerForRepository(repository);
                com.ibm.team.filesystem.service.@internal.rest.IFilesystemContentService contentService = manager.GetRemoteContentRestServiceInterface<com.ibm.team.filesystem.service.@internal.rest.IFilesystemContentService>();
                com.ibm.team.filesystem.service.@internal.rest.ParmsGetContentForFileState parms = new com.ibm.team.filesystem.service.@internal.rest.ParmsGetContentForFileState();
                parms.itemId = itemId;
                parms.stateId = stateId;

                byte[] content = null;
                bool isContentDeleted = false;
                // Only VersionedContentDeletedException is caught here, and it sets a flag; any
                // other failure propagates to the caller after Done.
                try {
                    content = contentService.getContent(parms,workspaceId,componentId, new SubProgressMonitor(monitor, 2));
                } catch (VersionedContentDeletedException) {
                    isContentDeleted = true;
                }
                // File.Create creates or truncates the target. Deleted content is written as the
                // resource message text through a StreamWriter in place of the bytes, so callers
                // still receive a readable file.
                using (System.IO.FileStream fileStream = System.IO.File.Create(filePath)) {
                    if (!isContentDeleted) {
                        // Disposing the writer also closes the file stream; the outer using then
                        // disposes a stream that is already closed, which has no effect.
                        using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(fileStream)) {
                            writer.Write(content);
                        }
                    } else {
                        using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fileStream)) {
                            writer.Write(FilesystemClientResources.VersionedContentDeletedMessage);
                        }
                    }
                }
                // Refresh is needed because repoFileInfo cached the file's state before it was
                // created; setting ReadOnly afterwards is why the delete step above clears the
                // flag first.
                repoFileInfo.Refresh();
                repoFileInfo.Attributes |= System.IO.FileAttributes.ReadOnly;
            }
            finally {
                monitor.Done();
            }
            return filePath;
        }

        /// <summary>
        /// Both convenience overloads pass computeFully as false to the overload that takes it.
        /// </summary>
        public ResourcePropertiesDTO GetResourceProperties(string copyFileArea, string resourcePath, IProgressMonitor monitor) {
            return this.GetResourceProperties(copyFileArea, resourcePath, false, monitor);
        }

        public ResourcePropertiesDTO[] GetResourceProperties(string copyFileArea, string[] resourcePaths, IProgressMonitor monitor) {
            return this.GetResourceProperties(copyFileArea, resourcePaths, false, monitor);
        }

        /// <summary>
        /// Wraps the single path in a one-element array and returns the first result, or null when
        /// the server returns null or an empty array.
        /// </summary>
        public ResourcePropertiesDTO GetResourceProperties(string copyFileArea, string resourcePath, bool computeFully, IProgressMonitor monitor) {
            ResourcePropertiesDTO[] resourcesProperties = this.GetResourceProperties(copyFileArea, new string[] { resourcePath }, computeFully, monitor);
            if (resourcesProperties != null && resourcesProperties.Length > 0) {
                return resourcesProperties[0];
            }
            return null;
        }

        /// <summary>
        /// 5 units: 1 to obtain the REST client for the copy file area and 4 for the properties
        /// request. The server's ResourceProperties array is returned directly.
        /// </summary>
        public ResourcePropertiesDTO[] GetResourceProperties(string copyFileArea, string[] resourcePaths, bool computeFully, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_get_resource_properties, 5);
            try {
                IFilesystemRestClient fsRestClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));
                ParmsResourceProperties parms = new ParmsResourceProperties();
                parms.fullResourcePaths = resourcePaths;
                parms.computeFully = computeFully;

                ResourcesDTO resourcesDTO = fsRestClient.getResourceProperties(parms, new SubProgressMonitor(monitor, 4));

                return resourcesDTO.ResourceProperties;
            }
            finally {
                monitor.Done();
            }
        }

        /// <summary>
        /// Uses the REST client overload that takes no copy file area, and always sends
        /// computeFully as false.
        /// </summary>
        public ResourcePropertiesDTO[] GetResourcePropertiesFromOSPaths(string[] resourcePaths, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_get_resource_properties, 5);
            try {
                IFilesystemRestClient fsRestClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 1));
                ParmsResourceProperties parms = new ParmsResourceProperties();
                parms.fullResourcePaths = resourcePaths;
                parms.computeFully = false;

                ResourcesDTO resourcesDTO = fsRestClient.getResourceProperties(parms, new SubProgressMonitor(monitor, 4));

                return resourcesDTO.ResourceProperties;
            }
            finally {
                monitor.Done();
            }
        }

        /// <summary>
        /// Same request as the array overload of GetResourceProperties, but begun with 8 units; the
        /// sub monitors take 5 and Done completes the remaining 3.
        /// </summary>
        public ResourcePropertiesDTO[] GetResourcePropertiesFromOSPaths(string copyFileArea, string[] osPaths, bool computeFully, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_get_resource_properties, 8);
            try {
                IFilesystemRestClient fsRestClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));
                ParmsResourceProperties parms = new ParmsResourceProperties();
                parms.fullResourcePaths = osPaths;
                parms.computeFully = computeFully;

                ResourcesDTO resourcesDTO = fsRestClient.getResourceProperties(parms, new SubProgressMonitor(monitor, 4));

                return resourcesDTO.ResourceProperties;
            }
            finally {
                monitor.Done();
            }
        }

        /// <summary>
        /// Sends exactly one property change. A null change is replaced by an empty one, so the
        /// request still names the sandbox and file. The caller's change object has its sandboxPath
        /// and filePath overwritten, and dilemma must not be null because its Instruction is read.
        /// </summary>
        public ResourcePropertyChangeResultDTO SetResourceProperties(string sandbox, string resourcePath, ParmsResourcePropertyChange change, InvalidMimeTypeDilemma dilemma, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_update_properties, 5);
            try {
                IFilesystemRestClient fsRestClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));
                ParmsResourcePropertyUpdates updates = new ParmsResourcePropertyUpdates();
                if (change == null) change = new ParmsResourcePropertyChange();
                change.sandboxPath = sandbox;
                change.filePath = resourcePath;
                ParmsResourcePropertyChange[] propertyChanges = { change };
                updates.resourcePropertyChanges = propertyChanges;
                updates.invalidMimeTypeDilemmaHandler = dilemma.Instruction;

                return fsRestClient.postResourceProperties(updates, new SubProgressMonitor(monitor, 4));
            }
            finally {
                monitor.Done();
            }
        }
		
        /// <summary>
        /// 100 units: 30 to create the component in the workspace, 20 to fetch it as a full
        /// Component by the id in compDTO, and 30 for sharing. Sharing needs the fetched component
        /// because ShareToComponent reads its ItemId and RootFolder.
        /// </summary>
        public ShareResultDTO ShareToNewComponent(string copyFileArea, ITeamRepository repository, Workspace workspace, string componentName, SourceArtifactVisibility componentScope, bool checkInNewShareChildren, string[] shareRoots, ParmsJazzIgnoreRule[] ignoreRules, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_sharing, 100);
            try {
                ComponentDTO compDTO;
                CreateNewComponentForWorkspace(repository, workspace, componentName, componentScope, out compDTO, new SubProgressMonitor(monitor, 30));
                Component component = ScmClient.DefaultInstance.GetComponentByIdFromWorkspace(repository, workspace.ItemId, compDTO.ItemId, new SubProgressMonitor(monitor, 20));
                return ShareToComponent(copyFileArea, repository, workspace.ItemId, component, checkInNewShareChildren, shareRoots, ignoreRules, new SubProgressMonitor(monitor, 30));
            }
            finally {
                monitor.Done();
            }
        }
		
        /**
             * Share one or more projects to an existing workspace/component pair.
             * @param copyFileArea The path to the root folder where the sharing process should take place.
             * @param repository The repository instance of the registered in which the sharing process should take place.
             * @param workspace The workspace to share the project to.
             * @param component The component to share the project to.
             * @param checkInNewShareChildren If set to true, the sharing process will be considered complete and will check-in children.  Use this if
             * 								  the projects being shared to workspace/component pair have no conflicts.
             * @param shareRoots The project directories to be shared.
             * @param ignoreRules The ignore rules to persist in the share mappings. 
             * @param monitor
             * @return Returns a ShareResult containing the report from the server on the sharing state.
             */
        public ShareResultDTO ShareToComponent(string copyFileArea, ITeamRepository repository, Workspace workspace, Component component, bool checkInNewShareChildren, string[] shareRoots, ParmsJazzIgnoreRule[] ignoreRules,  IProgressMonitor monitor) {
            // we don't monitor here since we are delegating all this out to "public" sharing
            return ShareToComponent(copyFileArea, repository, workspace.ItemId, component, checkInNewShareChildren, shareRoots, ignoreRules, monitor);
        }
		
        /// <summary>
        /// Builds one share request for the given workspace and component. Every exception is
        /// logged at warning level and rethrown with throw, which keeps the original stack trace.
        /// </summary>
        private ShareResultDTO ShareToComponent(string copyFileArea, ITeamRepository repository, string workspaceItemId, Component component, bool checkInNewShareChildren, string[] shareRoots, ParmsJazzIgnoreRule[] ignoreRules, IProgressMonitor monitor) {
            try {
                ParmsShareRequest shareRequest = new ParmsShareRequest();
                shareRequest.workspace = new ParmsWorkspace();
                shareRequest.workspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                shareRequest.workspace.workspaceItemId = workspaceItemId;

                // An ItemId of "new" marks a component that does not yet exist, so only its name
                // is sent. Otherwise the id and root folder id are sent, which requires RootFolder
                // to be set.
                if (component.ItemId.Equals("new")) {
                    shareRequest.componentName = component.Name;
                } else {
                    shareRequest.componentItemId = component.ItemId;
                    shareRequest.parentFolderItemId = component.RootFolder.ItemId;
                }

                // Rooted share roots are made relative to copyFileArea by GetRelativePath; roots
                // that are already relative are passed through unchanged. The output array keeps
                // the input order and length.
                string[] relShareRoots = new string[shareRoots.Length];
                for (int index = 0; index < shareRoots.Length; index++) {
                    string currentRoot = shareRoots[index];
                    relShareRoots[index] = (com.ibm.team.foundation.core.io.ResilientPath.IsPathRooted(currentRoot) == true) ? this.GetRelativePath(currentRoot, copyFileArea) : currentRoot;
                }

                shareRequest.itemsToShare = relShareRoots;
                shareRequest.sandboxPath = copyFileArea;
                shareRequest.ignoreRules = ignoreRules;

                // The request is wrapped in a one-element array because Share accepts several
                // requests at once; the caller's monitor is passed straight through.
                ParmsShareRequest[] parmsShareRequest = { shareRequest };

                // Share to the new WS/Component
                return this.Share(copyFileArea, checkInNewShareChildren, parmsShareRequest, monitor);
            }
            catch (Exception ex) {
                com.ibm.team.RTC.NET.diagnostic.RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, ex.ToString());
                throw;
            }
        }

        /**
             * Create a new workspace/component pair and share to it.
             * @param copyFileArea The path to the root folder where the sharing process should take place.
             * @param repository The repository instance of the registered in which the sharing process should take place.
             * @param checkInNewShareChildren If set to true, the sharing process will be considered complete and will check-in children.  Use this if
             * 								  the projects being shared to workspace/component pair have no conflicts.
             * @param shareRoots The project directories to be shared.
             * @param seedWorkspace The workspace to use as the seed workspace.
             * @param monitor
             * @return Returns a ShareResult containing the report from the server on the sharing state.
             */
		
        public ShareResultDTO ShareToNewWorkspace(ref string workspace, string copyFileArea, ITeamRepository repository, string newWorkspaceName, Workspace seedWorkspace, Component component, bool checkInNewShareChildren, string[] shareRoots, ParmsJazzIgnoreRule[] ignoreRules, IProgressMonitor monitor) {
            // Delegates with a null component scope, which the other overload uses only when it
            // creates a new component.
            return ShareToNewWorkspace(ref workspace, copyFileArea, repository, newWorkspaceName, seedWorkspace, component, null, checkInNewShareChildren, shareRoots, ignoreRules, monitor);	
        }
		
        /// <summary>
        /// Handles the component before the workspace: a component marked "new" is created in the
        /// seed workspace, then a workspace is created from the seed and its id is written to the
        /// workspace ref parameter. A supplied component gets its root folder from the new
        /// workspace's component list, while a null component causes a new one, named after the
        /// workspace, to be created in the new workspace. Everything then ends in ShareToComponent.
        /// </summary>
        public ShareResultDTO ShareToNewWorkspace(ref string workspace, string copyFileArea, ITeamRepository repository, string newWorkspaceName, Workspace seedWorkspace, Component component, SourceArtifactVisibility componentScope, bool checkInNewShareChildren, string[] shareRoots, ParmsJazzIgnoreRule[] ignoreRules, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_sharing, 100);
            try {
                bool createNewComponent = false;
                // Get access to the REST service interfaces
                IFilesystemRestClient fsRestClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));

                // component check before workspace checking...
                if (component == null) {
                    // With no component given, creation is deferred until the new workspace
                    // exists, since the component is created in that workspace rather than in the
                    // seed.
                    createNewComponent = true;
                } else {
                    // For a "new" component, the created id replaces "new" so the root folder
                    // lookup below can match it. If compDTO comes back null, ItemId stays "new"
                    // and ShareToComponent sends only the name.
                    if (component.ItemId == "new") {
                        // Create a new component
                        ComponentDTO compDTO;
                        CreateNewComponentForWorkspace(repository, seedWorkspace, component.Name, null, out compDTO, new SubProgressMonitor(monitor, 6));
                        if (compDTO != null) {
                            component.ItemId = compDTO.ItemId;
                        }
                    } else {
                        // An existing component skips creation; its work is credited here as 9
                        // units.
                        monitor.Worked(9);
                    }
                }

                // Create a new workspace
                WorkspaceDetailsDTO result = CreateWorkspaceDetails(repository, newWorkspaceName, null, false, null, null, null, seedWorkspace, true, null, new SubProgressMonitor(monitor, 5));
                // The ref parameter is updated as soon as the workspace exists, so the caller gets
                // the new workspace id even if a later step throws.
                workspace = result.ItemId;

                // Components are matched by item id; the first match sets RootFolder, and if none
                // matches RootFolder is left as it was.
                if (!createNewComponent && result.Components != null) {
                    for (int index = 0; index < result.Components.Length; index++) {
                        WorkspaceComponentDTO currentComponentDTO = result.Components[index];
                        if (currentComponentDTO.ItemId == component.ItemId) {
                            FolderHandle folderHandle = new FolderHandle();
                            folderHandle.ItemId = currentComponentDTO.RootFolder;
                            component.RootFolder = folderHandle;
                            break;
                        }
                    }
                }

                // Create new component if necessary after finding the workspace UUID
                if (createNewComponent) {
                    // Find the new workspace
                    WorkspaceDTO newWorkspace = ScmClient.DefaultInstance.GetWorkspace(repository, workspace, new SubProgressMonitor(monitor, 3));
                    // When the workspace or the new component cannot be found or created,
                    // component keeps its earlier null value.
                    if (newWorkspace != null) {
                        ComponentDTO newComponentDTO;
                        // The new component is named after the new workspace and uses the given
                        // componentScope, which is null when called through the shorter overload.
                        CreateNewComponentForWorkspace(repository, newWorkspace.Workspace, newWorkspaceName, componentScope, out newComponentDTO, new SubProgressMonitor(monitor, 5));
                        if (newComponentDTO != null) {
                            component = ScmClient.DefaultInstance.GetComponentByIdFromWorkspace(repository, result.ItemId, newComponentDTO.ItemId, new SubProgressMonitor(monitor, 10));
                        }
                    }
                }

                // result.ItemId is the same id already stored in the workspace ref parameter;
                // sharing receives 80 units of the total.
                return ShareToComponent(copyFileArea, repository, result.ItemId, component, checkInNewShareChildren, shareRoots, ignoreRules, new SubProgressMonitor(monitor, 80));
            }
            finally {
                monitor.Done();
            }
        }
    }
}
