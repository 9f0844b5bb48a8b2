/*
 * Forwards filesystem operations from this partial client class to a filesystem REST client. The
 * operations are completing change sets, updating a workspace, accepting as patch, reading and
 * editing ignore rules, and creating workspaces and streams from seeds, component lists or
 * snapshots. Each operation opens a progress monitor with BeginWork, splits its units among
 * SubProgressMonitors for getting the client and for the REST call, and calls Done in finally.
 * Creation funnels into CreateWorkspaceDetails, which POSTs the new workspace and, when there is a
 * seed, follows with a PUT. Stream paths then resolve the owning project area and load the stream;
 * workspace paths reload the workspace.
 */
using System;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.io;
using com.ibm.team.RTC.NET.diagnostic;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.repository.common;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.scm.common;
using System.Collections.Generic;
using com.ibm.team.filesystem.rest.client.core;
using System.Diagnostics;
using com.ibm.team.process.common;
using com.ibm.team.scm;
using com.ibm.team.repository;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.scm.client;
using com.ibm.team.process.client.internalimpl;
using com.ibm.team.filesystem.rest.client.workspace;


namespace com.ibm.team.filesystem.client
{
    public partial class FilesystemClient
    {
        /// <summary>
        /// Marks change sets complete through the REST client bound to the copy file area cfa. Of
        /// the 10 monitor units, 2 go to getting the client and 8 to the post.
        /// </summary>
        public void CompleteChangeSets(string cfa, ParmsCompleteChangeSets parms, IProgressMonitor monitor)
        {
            // BeginWork returns the monitor to use from here on, so the reassignment matters. Done
            // in finally closes it even when the client lookup or the post throws.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_complete_change_sets, 10);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa, new SubProgressMonitor(monitor, 2));
                client.postCompleteChangeSets(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Sends a workspace update and returns the server's result DTO. Unlike its neighbours, it
        /// asks for a client without a copy file area argument.
        /// </summary>
        public WorkspaceUpdateResultDTO WorkspaceUpdate(ParmsWorkspaceUpdate parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_update_workspace, 10);

            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));

                return client.postWorkspaceUpdate(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }
        /// <summary>
        /// Posts an accept-as-patch request through the client for cfa and returns the server's
        /// DTO, with the same 2/8 split of 10 units.
        /// </summary>
        public AcceptAsPatchDTO AcceptAsPatch(string cfa, ParmsAcceptAsPatch parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_accept_as_patch, 10);

            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa, new SubProgressMonitor(monitor, 2));

                return client.postAcceptAsPatch(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Returns inherited ignore patterns for the given set of paths.
        /// </summary>
        /// <param name="paths">
        /// A set of paths for which inherited ignore patterns should be be determined.
        /// The paths may specify either directories or files.
        /// </param>
        public IgnoreRuleDTO[] GetIgnorePatterns(string copyFileArea, string[] paths, IProgressMonitor monitor)
        {
            // Delegates with recursion turned off, so only the listed paths themselves are
            // queried.
            return GetIgnorePatterns(copyFileArea, paths, false, monitor);
        }

        /// <summary>
        /// Returns inherited ignore patterns for the given set of paths optionally including subdirectories.
        /// </summary>
        /// <param name="paths">
        /// A set of paths for which inherited ignore patterns should be be determined.
        /// The paths may specify either directories or files.
        /// </param>
        /// <param name="recurseIntoSubdirectories">
        /// Specifies that inherited ignore patterns should be retrieved recursively in subdirectories.
        /// </param>
        public IgnoreRuleDTO[] GetIgnorePatterns(string copyFileArea, string[] paths, bool recurseIntoSubdirectories, IProgressMonitor monitor)
        {
            // Of the 10 units, 5 are for obtaining the client and 5 for the ignore-pattern query.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_get_ignore_pattern, 10);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 5));
                ParmsIgnoreLocationList parms = new ParmsIgnoreLocationList();
                // Rewrites the caller's array in place: each rooted path is replaced by the result
                // of GetRelativePath against copyFileArea, and non-rooted paths are kept as given.
                // A null paths array throws here at paths.Length.
                for (int i = 0; i < paths.Length; ++i)
                {
                    paths[i] = ResilientPath.IsPathRooted(paths[i]) == true ? GetRelativePath(paths[i], copyFileArea) : paths[i];
                }
                parms.paths = paths;
                parms.recurseIntoSubdirectories = recurseIntoSubdirectories;
                // The sandbox root sent along is the same copy file area that the rooted paths
                // were made relative to.
                parms.sandboxRoot = copyFileArea;
                IgnoreRulesDTO rulesWrapper = client.getIgnorePatterns(parms, new SubProgressMonitor(monitor, 5));
                // Unwraps the rules array from the DTO and returns it as is.
                return rulesWrapper.Rules;
            }
            catch (TeamRepositoryException e)
            {
                // Only TeamRepositoryException is traced here; other exception types pass through
                // without a trace. The bare throw keeps the original stack trace.
                RTCTrace.Msg(TraceLevel.Warning, "Exception occured while ignoring patterns: \n");
                RTCTrace.Msg(TraceLevel.Warning, e.ToString());
                throw;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Resolves the repository URI and the workspace item id from the objects, then delegates
        /// to the string overload.
        /// </summary>
        public void AddIgnorePatterns(string copyFileArea, ITeamRepository repository, Workspace workspace, ParmsJazzIgnoreRule[] rules, IProgressMonitor monitor)
        {
            AddIgnorePatterns(copyFileArea, repository.ConnectionInfo.RepositoryURI, workspace.ItemId, rules, monitor);
        }

        /// <summary>
        /// Builds a rule list for the workspace identified by URL and item id and posts it as
        /// additions. The 10 units are split 5/5 between client lookup and post.
        /// </summary>
        public void AddIgnorePatterns(string copyFileArea, String repositoryUrl, string workspaceItemId, ParmsJazzIgnoreRule[] rules, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_add_ignore_pattern, 10);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 5));
                ParmsIgnoreRuleList parms = CreateIgnoreRuleList(repositoryUrl, workspaceItemId, rules);
                client.postAddIgnorePatterns(parms, new SubProgressMonitor(monitor, 5));
            }
            catch (Exception e)
            {
                // Every exception type is traced as a warning and rethrown unchanged, so callers
                // still see the failure.
                RTCTrace.Msg(TraceLevel.Warning, e.ToString());
                throw;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Resolves URI and item id the same way as the add overload, then delegates.
        /// </summary>
        public void RemoveIgnorePatterns(string copyFileArea, ITeamRepository repository, Workspace workspace, ParmsJazzIgnoreRule[] rules, IProgressMonitor monitor)
        {
            RemoveIgnorePatterns(copyFileArea, repository.ConnectionInfo.RepositoryURI, workspace.ItemId, rules, monitor);
        }

        /// <summary>
        /// Mirrors AddIgnorePatterns, but posts the same payload to the removal endpoint instead.
        /// </summary>
        public void RemoveIgnorePatterns(string copyFileArea, String repositoryUrl, string workspaceItemId, ParmsJazzIgnoreRule[] rules, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_remove_ignore_pattern, 10);
            try
            {
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 5));
                ParmsIgnoreRuleList parms = CreateIgnoreRuleList(repositoryUrl, workspaceItemId, rules);
                client.postRemoveIgnorePatterns(parms, new SubProgressMonitor(monitor, 5));
            }
            catch (Exception e)
            {
                RTCTrace.Msg(TraceLevel.Warning, e.ToString());
                throw;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Shared payload builder for both add and remove. The workspace reference carries the URL
        /// and item id. The rules array reference is assigned directly, so later changes to the
        /// caller's array are visible in the payload.
        /// </summary>
        private ParmsIgnoreRuleList CreateIgnoreRuleList(string repositoryUrl, string workspaceItemId, ParmsJazzIgnoreRule[] rules)
        {
            ParmsIgnoreRuleList parms = new ParmsIgnoreRuleList();
            parms.workspace = new ParmsWorkspace();
            parms.workspace.repositoryUrl = repositoryUrl;
            parms.workspace.workspaceItemId = workspaceItemId;
            parms.rules = rules;
            return parms;
        }

        /// <summary>
        /// Passes repository twice, so the seed and its components are taken from the same
        /// repository the new workspace is created in.
        /// </summary>
        public WorkspaceWorkingCopy CreateWorkspace(
            ITeamRepository repository,            
            string workspaceName,
            string workspaceDescription,
            Workspace seedWorkspace,
            List<Component> components,
            IProgressMonitor monitor
            )
        {
            return CreateWorkspace(repository,                                    
                                    workspaceName,
                                    workspaceDescription,                                    
                                    seedWorkspace,
                                    repository,
                                    components,
                                    monitor);
        }

        /// <summary>
        /// Flattens components to item ids and creates a plain workspace: not a stream, no owner,
        /// not a duplicate. With a seed, each component is then added on its own, seeded from
        /// seedWorkspace in sourceRepository.
        /// </summary>
        public WorkspaceWorkingCopy CreateWorkspace(
            ITeamRepository repository,            
            string workspaceName,
            string workspaceDescription,
            Workspace seedWorkspace,
            ITeamRepository sourceRepository,
            List<Component> components,
            IProgressMonitor monitor
            )
        {
            // A null components list throws here at the foreach.
            List<String> componentIds = new List<String>();
            foreach (var component in components)
            {
                componentIds.Add(component.ItemId);
            }

            return CreateWorkspace(repository,                
                            workspaceName,
                            workspaceDescription, 
                            false,
                            null,
                            null,
                            seedWorkspace,
                            sourceRepository,
                            componentIds,
                            false,
                            monitor
                            );
        }

        public WorkspaceWorkingCopy DuplicateWorkspace(
            ITeamRepository repository,            
            string workspaceName,
            string workspaceDescription,
            Workspace seedWorkspace,
            IProgressMonitor monitor
            )
        {
            
            // Duplication passes an empty component list and duplicateFlag true. The seed
            // therefore goes onto the create POST itself, and the per-component add step in
            // CreateWorkspaceDetails is skipped.
            return CreateWorkspace(repository,                
                            workspaceName,
                            workspaceDescription,
                            false,
                            null,
                            null,
                            seedWorkspace,
                            repository,
                            new List<String>(),
                            true,
                            monitor
                            );
        }

        /// <summary>
        /// Creates a stream owned by ownerId of kind ownerType, with component ids from the given
        /// list and the same repository as component source.
        /// </summary>
        public StreamWorkingCopy CreateStream(
            ITeamRepository repository,            
            string workspaceName,
            string workspaceDescription,
            string ownerId,
            string ownerType,
            Workspace seedWorkspace,
            List<Component> components,
            IProgressMonitor monitor
            )
        {

            List<String> componentIds = new List<String>();
            foreach (var component in components)
            {
                componentIds.Add(component.ItemId);
            }
            return CreateStream(repository,
                            workspaceName,
                            workspaceDescription,
                            true,
                            ownerId,
                            ownerType,
                            seedWorkspace,
                            componentIds,
                            repository,
                            false,
                            monitor
                            );
        }

        /// <summary>
        /// Copies a seed's component set from sourceRepo into a new stream in repository. It does
        /// not use duplicate mode: it first lists the seed's components and passes their ids with
        /// duplicateFlag false. Each component is then added separately, with sourceRepo as the
        /// seed repository.
        /// </summary>
        public StreamWorkingCopy DuplicateStream(
            ITeamRepository sourceRepo,
            ITeamRepository repository,            
            string workspaceName,
            string workspaceDescription,
            string ownerId,
            string ownerType,
            Workspace seedWorkspace,
            IProgressMonitor monitor
            )
        {

            var taskName = String.Format(FilesystemClientResources.FilesystemClient_operation_create_stream, workspaceName);

            // The 120 units are spent as 10 up front, 50 to list components, 50 to creation and 10
            // in finally.
            monitor = ProgressMonitorUtil.BeginWork(monitor, taskName, 120);
            try
            {

                monitor.Worked(10);

                // The component listing is read from sourceRepo, where the seed lives, not from
                // the target repository.
                List<WorkspaceComponentDTO> components = GetComponentsForWorkspace(sourceRepo, seedWorkspace.ItemId,
                    new SubProgressMonitor(monitor, 50));

                List<string> componentIds = new List<string>();
                foreach (var c in components)
                {
                    componentIds.Add(c.ItemId);
                }

                return CreateStream(repository,
                                workspaceName,
                                workspaceDescription,
                                true,
                                ownerId,
                                ownerType,
                                seedWorkspace,
                                componentIds,
                                sourceRepo,
                                false,
                                new SubProgressMonitor(monitor, 50)
                                );

            }
            finally
            {
                // Runs on failure too, so the last 10 units are always reported before Done.
                monitor.Worked(10);
                monitor.Done();
            }

        }

        /// <summary>
        /// Core workspace creation. It builds the workspace through CreateWorkspaceDetails with no
        /// visibility, then loads it by item id through GetWorkspace to return a working copy. The
        /// units add up as 10 + 50 + 30 + 10 = 100.
        /// </summary>
        private WorkspaceWorkingCopy CreateWorkspace(
            ITeamRepository repository,
            string workspaceName,
            string workspaceDescription,
            bool isStream,
            string ownerId,
            string ownerType,
            Workspace seedWorkspace,
            ITeamRepository sourceRepository,
            List<String> componentIds,
            bool duplicateFlag,
            IProgressMonitor monitor)
        {
            var taskName = String.Format(FilesystemClientResources.FilesystemClient_operation_create_workspace, workspaceName);
            monitor = ProgressMonitorUtil.BeginWork(monitor, taskName, 100);
            try
            {

                monitor.Worked(10);
                WorkspaceDetailsDTO workspaceDTO = CreateWorkspaceDetails(
                                                repository,
                                                workspaceName,
                                                workspaceDescription,
                                                isStream,
                                                ownerId,
                                                ownerType,
                                                null,
                                                seedWorkspace,
                                                duplicateFlag,
                                                componentIds,
                                                sourceRepository,
                                                new SubProgressMonitor(monitor, 50));

                // Uses the item id from the DTO of the last creation call, which is the PUT result
                // when there is a seed and the POST result otherwise.
                return GetWorkspace(repository, workspaceDTO.ItemId, true, new SubProgressMonitor(monitor, 30));


            }
            finally
            {
                monitor.Worked(10);
                monitor.Done();
            }
        }

        /// <summary>
        /// Stream counterpart of the workspace path. After CreateWorkspaceDetails,
        /// AddStreamVisibilityAndOwner resolves the owning project area and loads the stream
        /// through it. All shown callers pass isStream true and duplicateFlag false.
        /// </summary>
        private StreamWorkingCopy CreateStream(
            ITeamRepository repository,
            string workspaceName,
            string workspaceDescription,
            bool isStream,
            string ownerId,
            string ownerType,
            Workspace seedWorkspace,
            List<String> componentIds,
            ITeamRepository componentSourceRepo,
            bool duplicateFlag,
            IProgressMonitor monitor)
        {

            var taskName = String.Format(FilesystemClientResources.FilesystemClient_operation_create_stream, workspaceName);
            monitor = ProgressMonitorUtil.BeginWork(monitor, taskName, 100);
            try
            {
                monitor.Worked(10);

                WorkspaceDetailsDTO workspaceDTO = CreateWorkspaceDetails(
                                                repository,
                                                workspaceName,
                                                workspaceDescription,
                                                isStream,
                                                ownerId,
                                                ownerType,
                                                null,
                                                seedWorkspace,
                                                duplicateFlag,
                                                componentIds,
                                                componentSourceRepo,
                                                new SubProgressMonitor(monitor, 40));

                return AddStreamVisibilityAndOwner(repository, workspaceDTO, ownerId, ownerType,
                    new SubProgressMonitor(monitor, 30));



            }
            finally
            {

                monitor.Worked(10);
                monitor.Done();
            }
        }

        /// <summary>
        /// Finds the project area that owns the new stream and loads the stream as a working copy
        /// within it. Nothing on the stream is changed here; ownerId and ownerType serve only to
        /// locate the project area.
        /// </summary>
        private StreamWorkingCopy AddStreamVisibilityAndOwner(ITeamRepository repository, WorkspaceDetailsDTO newWorkspaceDTO, string ownerId,
            string ownerType, IProgressMonitor monitor)
        {

            // The task name is formatted with an empty string because no stream name reaches this
            // method.
            var taskName = String.Format(FilesystemClientResources.FilesystemClient_operation_create_stream, string.Empty);
            monitor = ProgressMonitorUtil.BeginWork(monitor, taskName, 100);
            try
            {
                monitor.Worked(10);

                string projectAreaId = null;
                // ownerType must not be null, or Equals throws NullReferenceException. When it
                // equals the project-area constant, ownerId is itself the project area id, and no
                // lookup is made.
                if (ownerType.Equals(ScmClient.PROJECT_AREA))
                {
                    projectAreaId = ownerId;

                }
                else
                {
                    // The owner is a team area

                    List<string> areaItemIds = new List<string>();
                    areaItemIds.Add(ownerId);
                    // Asks for the details of one team area and takes the first returned area's
                    // ProjectAreaId as the owner. If the reply has no process areas, projectAreaId
                    // stays null, and that null is passed on to GetProjectAreaByUUID.
                    var processAreaReply = ScmClient.DefaultInstance.GetTeamAreaDetails(repository, areaItemIds, new SubProgressMonitor(monitor, 10));
                    if ((processAreaReply.ProcessAreas != null) && (processAreaReply.ProcessAreas.Length != 0))
                    {
                        projectAreaId = processAreaReply.ProcessAreas[0].ProjectAreaId;
                    }

                }


                ProjectAreaWorkingCopy projectArea = ProcessClient.DefaultInstance.GetProjectAreaByUUID(repository,
                    projectAreaId,
                    new SubProgressMonitor(monitor, 20));
                // Looks up the new stream by the item id from the creation DTO, within the
                // resolved project area.
                return GetStream(projectArea, newWorkspaceDTO.ItemId, true,
                    new SubProgressMonitor(monitor, 10));

            }
            finally
            {

                monitor.Worked(10);
                monitor.Done();
            }

        }

        /// <summary>
        /// Overload for seeds that live in the target repository: passes repository as the source
        /// repository too.
        /// </summary>
        private WorkspaceDetailsDTO CreateWorkspaceDetails(
            ITeamRepository repository,
            string workspaceName,
            string workspaceDescription,
            bool isStream,
            string ownerId,
            string ownerType,
            string visibility,
            Workspace seedWorkspace,
            bool duplicateFlag,
            List<String> componentIds,
            IProgressMonitor monitor)
        {
            return CreateWorkspaceDetails(
                repository,
                workspaceName,
                workspaceDescription,
                isStream,
                ownerId,
                ownerType,
                visibility,
                seedWorkspace,
                duplicateFlag,
                componentIds,
                repository,
                monitor);
        }

        /// <summary>
        /// Creates the workspace or stream with a POST and, when a seed is given, configures it
        /// with a PUT. It returns the DTO of whichever call ran last. Example: seed S in repository
        /// R, components [A, B], not a stream, not a duplicate. The POST creates workspace W
        /// without a seed. The PUT on W then sets the default flow target, current flow target and
        /// flow target list to S, and adds A and B, each seeded from S in R.
        /// </summary>
        private WorkspaceDetailsDTO CreateWorkspaceDetails(
            ITeamRepository repository,
            string workspaceName,
            string workspaceDescription,
            bool isStream,
            string ownerId,
            string ownerType,
            string visibility,
            Workspace seedWorkspace,
            bool duplicateFlag,
            List<String> componentIds,
            ITeamRepository sourceRepository,
            IProgressMonitor monitor)
        {
            var taskName = String.Format(FilesystemClientResources.FilesystemClient_operation_create_workspace, workspaceName);
            // Streams and workspaces differ here only in the progress task name.
            if (isStream)
            {
                taskName = String.Format(FilesystemClientResources.FilesystemClient_operation_create_stream, workspaceName);
            }

            monitor = ProgressMonitorUtil.BeginWork(monitor, taskName, 100);
            try
            {

                // Of the 100 units, 10 are for the client, 40 for the POST and 20 for the PUT. The
                // PUT share is not spent when there is no seed, and Done in finally closes
                // whatever remains.
                IFilesystemRestClient client = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 10));

                ParmsPostWorkspace post = new ParmsPostWorkspace();
                post.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                post.name = workspaceName;
                // A null description is left unset on the request rather than sent as null.
                if (workspaceDescription != null)
                {
                    post.description = workspaceDescription;
                }
                post.isStream = isStream;
                // Owner and read scope are sent only for streams; for workspaces, ownerId,
                // ownerType and visibility are ignored. A null or empty visibility leaves
                // readScope unset.
                if (isStream)
                {
                    post.processAreaId = ownerId;
                    post.processAreaType = ownerType;
                    if (!String.IsNullOrEmpty(visibility))
                    {
                        post.readScope = new ParmsReadScope();
                        post.readScope.scope = visibility;
                    }
                }

                // The seed reference uses sourceRepository's URI, so the seed may sit in a
                // different repository than the new workspace.
                ParmsWorkspace seedParms = null;
                if (seedWorkspace != null)
                {
                    seedParms = new ParmsWorkspace();
                    seedParms.repositoryUrl = sourceRepository.ConnectionInfo.RepositoryURI;
                    seedParms.workspaceItemId = seedWorkspace.ItemId;
                }

                // In duplicate mode the seed rides on the POST. If duplicateFlag is true but
                // seedWorkspace is null, seed is assigned null.
                if (duplicateFlag)
                {
                    post.seed = seedParms;
                }

                WorkspaceDetailsDTO ws = client.postWorkspace(post, new SubProgressMonitor(monitor, 40));


                // Without a seed no PUT is made, so componentIds are ignored and no flow target is
                // set.
                if (seedWorkspace != null)
                {
                    ParmsPutWorkspace put = new ParmsPutWorkspace();
                    ParmsWorkspace target = new ParmsWorkspace();
                    target.workspaceItemId = ws.ItemId;
                    // The PUT targets the new workspace in repository, not in sourceRepository.
                    target.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                    put.workspace = target;


                    // Streams get no flow targets. A workspace gets the seed as its default flow
                    // target, its current flow target and the only entry of its flow target list.
                    if (!isStream)
                    {
                        put.defaultFlowTarget = seedParms;
                        put.currentFlowTarget = seedParms;

                        ParmsFlowTargetChange ptarget = new ParmsFlowTargetChange();
                        ptarget.workspace = seedParms;
                        put.flowTargets = new ParmsFlowTargetChange[] { ptarget };
                    }

                    // Components are added only when not duplicating and the list is non-empty. In
                    // duplicate mode this step is skipped, and the seed on the POST is the only
                    // component information sent.
                    if (!duplicateFlag && (componentIds != null) && (componentIds.Count != 0))
                    {
                        ParmsConfigurationChanges configs = new ParmsConfigurationChanges();

                        List<ParmsComponentChange> addChanges = new List<ParmsComponentChange>();
                        foreach (String componentId in componentIds)
                        {
                            // Adds one ADD_COMPONENT change per id, each seeded from the seed
                            // workspace, with item type WORKSPACE, in sourceRepository. A repeated
                            // id yields a repeated change.
                            ParmsComponentChange componentChange = new ParmsComponentChange();
                            componentChange.cmd = ADD_COMPONENT;
                            componentChange.componentItemId = componentId;

                            ParmsComponentSeed componentSeed = new ParmsComponentSeed();
                            componentSeed.itemId = seedWorkspace.ItemId;
                            componentSeed.itemTypeId = WORKSPACE;
                            componentSeed.repositoryUrl = sourceRepository.ConnectionInfo.RepositoryURI;
                            componentChange.seed = componentSeed;

                            addChanges.Add(componentChange);
                        }

                        configs.components = addChanges.ToArray();
                        put.configurationChanges = configs;
                    }

                    PutWorkspaceResultDTO result = client.postPutWorkspace(put, new SubProgressMonitor(monitor, 20));
                    // The PUT result replaces the POST result, so callers get the workspace DTO
                    // returned after configuration.
                    ws = result.Workspace;
                }

                return ws;
            }
            finally
            {
                monitor.Done();

            }




        }

        /// <summary>
        /// Collects the item ids of the snapshot's baselines in order and creates a stream from
        /// them. A snapshot with no baselines yields an empty list, which is passed on unchanged.
        /// </summary>
        public StreamWorkingCopy CreateStreamFromSnapshot(
            ITeamRepository repository,
            string workspaceName,
            string workspaceDescription,
            string ownerId,
            string ownerType,
            BaselineSet baselineSet,
            IProgressMonitor monitor
            )
        {

            IBaselineHandle[] baselines = baselineSet.Baselines;
            List<String> baselineIds = new List<String>();
            foreach (var baseline in baselines)
            {
                baselineIds.Add(baseline.ItemId);
            }

            return CreateStreamFromSnapshot(repository,
                            workspaceName,
                            workspaceDescription,
                            true,
                            ownerId,
                            ownerType,
                            baselineIds,
                            monitor
                            );
        }

       

        /// <summary>
        /// Same as the BaselineSet overload, for callers that already hold baseline ids.
        /// </summary>
        public StreamWorkingCopy CreateStreamFromSnapshot(
            ITeamRepository repository,
            string workspaceName,
            string workspaceDescription,
            string ownerId,
            string ownerType,
            List<String> baselineIds,
            IProgressMonitor monitor
            )
        {

            return CreateStreamFromSnapshot(repository,
                            workspaceName,
                            workspaceDescription,
                            true,
                            ownerId,
                            ownerType,
                            baselineIds,
                            monitor
                            );
        }

        /// <summary>
        /// Builds the stream from baseline ids through CreateWorkspaceDetailsFomSnapshot. It then
        /// resolves the owner's project area and loads the stream, as CreateStream does.
        /// </summary>
        private StreamWorkingCopy CreateStreamFromSnapshot(
            ITeamRepository repository,
            string workspaceName,
            string workspaceDescription,
            bool isStream,
            string ownerId,
            string ownerType,
            List<String> baselineIds,
            IProgressMonitor monitor
            )
        {

            var taskName = String.Format(FilesystemClientResources.FilesystemClient_operation_create_stream, workspaceName);
            monitor = ProgressMonitorUtil.BeginWork(monitor, taskName, 100);
            try
            {
                monitor.Worked(10);
                // This step receives this method's monitor itself rather than a
                // SubProgressMonitor, so any work it reports counts directly against the 100 units
                // begun here.
                WorkspaceDetailsDTO workspaceDTO =
                   CreateWorkspaceDetailsFomSnapshot(
                        repository,
                        isStream,
                        workspaceName,
                        workspaceDescription,
                        ownerId,
                        ownerType,
                        baselineIds,
                        monitor);


                return AddStreamVisibilityAndOwner(repository, workspaceDTO, ownerId, ownerType,
                    new SubProgressMonitor(monitor, 10));

            }
            finally
            {

                // Runs even when creation throws, and Done then closes the monitor.
                monitor.Worked(10);
                monitor.Done();
            }
        }

        /// <summary>
        /// Workspace counterpart of CreateStreamFromSnapshot: baseline ids come from the snapshot,
        /// isStream is false and no owner is given.
        /// </summary>
        public WorkspaceWorkingCopy CreateWorkspaceFromSnapshot(
            ITeamRepository repository,
            string workspaceName,
            string workspaceDescription,
            BaselineSet baselineSet,
            IProgressMonitor monitor
            )
        {
            IBaselineHandle[] baselines = baselineSet.Baselines;
            List<String> baselineIds = new List<String>();
            foreach (var baseline in baselines)
            {
                baselineIds.Add(baseline.ItemId);
            }

            return CreateWorkspaceFromSnapshot(repository,
                            workspaceName,
                            workspaceDescription,
                            false,
                            null,
                            null,
                            baselineIds,
                            monitor
                            );
        }

        /// <summary>
        /// Takes baseline ids directly, with the same fixed arguments as the BaselineSet overload.
        /// </summary>
        public WorkspaceWorkingCopy CreateWorkspaceFromSnapshot(
            ITeamRepository repository,
            string workspaceName,
            string workspaceDescription,            
            List<String> baselineIds,
            IProgressMonitor monitor
            )
        {            

            return CreateWorkspaceFromSnapshot(repository,
                            workspaceName,
                            workspaceDescription,
                            false,
                            null,
                            null,
                            baselineIds,
                            monitor
                            );
        }
    }
}
