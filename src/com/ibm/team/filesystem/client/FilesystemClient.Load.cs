/*
 * Loads repository workspace content into a local sandbox (the copy file area) through a
 * filesystem REST client, and answers related questions about workspaces, out-of-sync components
 * and load rules. Each public method starts progress work on its monitor, fills a parameter
 * object, gets an IFilesystemRestClient from FSServiceInterfaceManager.DefaultInstance and makes
 * its REST calls, then ends the monitor in a finally block. The folder-list based validate and
 * load methods share EvaluateLoadParms, which calls GetAllRootFoldersInWorkspace when no folders
 * are given. Both load methods activate the workspace before posting the load. Every request here
 * except the workspace-details query carries an instruction taken from a new UpdateSandboxDilemma.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.common;

using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository.client;

using com.ibm.team.filesystem.service.rest;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.rest.client.workspace;
using com.ibm.team.scm.rest.dto;

using com.ibm.team.filesystem.client.resources;
using com.ibm.team.repository.common;

using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.foundation.core.status;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.client
{
    public partial class FilesystemClient
    {
        /// <summary>
        /// Sends the workspaces to the server in batches of at most chunk per request and collects
        /// the replies into one list. For example, 5 workspaces with chunk 2 give batches of 2, 2
        /// and 1. When a batch reports errors, the results are matched back to the requested
        /// workspaces in request order. Otherwise the returned details are appended in the order
        /// the server gave them.
        /// </summary>
        public List<WorkspaceDetailsDTO> GetWorkspaceDetails(List<QueryWorkspace> workspaces, bool refresh, int chunk, IProgressMonitor monitor)
        {
            // The total of 12 units covers one tick at the start, one in the finally block, and 2
            // plus 8 for the client lookup and query of a batch.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_workspaces, 12);

            try
            {
                monitor.Worked(1);
                List<WorkspaceDetailsDTO> workspaceDetails = new List<WorkspaceDetailsDTO>();
                // idx walks the input across all batches, and remaining counts the workspaces not
                // yet placed in a batch.
                int count = workspaces.Count;
                int remaining = count;
                bool done = false;
                int idx = 0;
                // With an empty input list, no request is made and an empty list is returned.
                if (count > 0)
                {
                    while (!done)
                    {
                        // A batch takes chunk items while more than chunk remain, otherwise
                        // everything left. Trace for 5 and 2: 5 > 2 gives size 2 and remaining 3,
                        // then 3 > 2 gives size 2 and remaining 1, then 1 is not above 2 so size
                        // is 1 and remaining becomes 0.
                        int size = remaining;
                        // startIdx keeps the first input index of this batch so the error matching
                        // below can revisit exactly the workspaces that were sent.
                        int startIdx = idx;
                        if (remaining > chunk)
                        {
                            size = chunk;
                            remaining -= chunk;
                        }
                        else
                        {
                            remaining = 0;
                        }
                        ParmsGetWorkspaceDetails parmsGetWorkspaceDetails = new ParmsGetWorkspaceDetails();
                        parmsGetWorkspaceDetails.workspaces = new ParmsGetWorkspace[size];
                        // Builds one ParmsGetWorkspace per workspace in the batch, copying its
                        // repository URL, workspace ID and component and flow-target flags.
                        for (int i = 0; i < size; i++)
                        {
                            ParmsGetWorkspace parmsGetWorkspace = new ParmsGetWorkspace();
                            ParmsWorkspace workspace = new ParmsWorkspace();
                            workspace.repositoryUrl = workspaces[idx].RepositoryUrl;
                            workspace.workspaceItemId = workspaces[idx].WorkspaceId;
                            parmsGetWorkspace.workspace = workspace;
                            parmsGetWorkspace.includeComponents = workspaces[idx].IncludeComponents;
                            parmsGetWorkspace.includeFlowTargets = workspaces[idx].IncludeFlowTargets;
                            // The same refresh flag is applied to every workspace in every batch.
                            parmsGetWorkspace.refresh = refresh;
                            // idx is advanced per item, so the next batch starts where this one
                            // stopped.
                            idx++;
                            parmsGetWorkspaceDetails.workspaces[i] = parmsGetWorkspace;
                        }
                        // A client is fetched again for each batch, with its own sub monitor.
                        IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                        GetWorkspaceDetailsResultDTO getWorkspaceDetailsResult = filesystemClient.getWorkspaceDetails(parmsGetWorkspaceDetails, new SubProgressMonitor(monitor, 8));
                        // A batch whose reply has neither details nor errors adds nothing to the
                        // result list.
                        if ((getWorkspaceDetailsResult.WorkspaceDetails != null && getWorkspaceDetailsResult.WorkspaceDetails.Length > 0) || (getWorkspaceDetailsResult.Errors != null && getWorkspaceDetailsResult.Errors.Length > 0))
                        {
                            if (getWorkspaceDetailsResult.Errors != null && getWorkspaceDetailsResult.Errors.Length > 0)
                            {
                                // When any error is present, each requested workspace is resolved
                                // in order, so the output follows the input order for this batch.
                                for (int k = startIdx; k < startIdx + size; k++)
                                {
                                    QueryWorkspace workspace = workspaces[k];
                                    bool match = false;
                                    foreach (GetWorkspaceDetailsErrorDTO error in getWorkspaceDetailsResult.Errors)
                                    {
                                        // An error matches only when both the repository URL and
                                        // the workspace ID are equal to those of the requested
                                        // workspace.
                                        if (error.RepositoryUrl.Equals(workspace.RepositoryUrl) && error.WorkspaceId.Equals(workspace.WorkspaceId))
                                        {
                                            match = true;
                                            // A null entry stands for a workspace the server
                                            // reported as an error, so it keeps its slot in the
                                            // list.
                                            workspaceDetails.Add(null);
                                            break;
                                        }
                                    }
                                    if (!match)
                                    {
                                        // A workspace with no error is looked up among the
                                        // returned details by repository URL and item ID. If no
                                        // detail matches, nothing is added for it.
                                        foreach (WorkspaceDetailsDTO details in getWorkspaceDetailsResult.WorkspaceDetails)
                                        {
                                            if (details.RepositoryURL.Equals(workspace.RepositoryUrl) && details.ItemId.Equals(workspace.WorkspaceId))
                                            {
                                                workspaceDetails.Add(details);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no errors, the details are appended unchanged and in server
                                // order.
                                workspaceDetails.AddRange(getWorkspaceDetailsResult.WorkspaceDetails);
                            }
                        }
                        // The loop ends once remaining reaches 0, which is after the last, shorter
                        // or equal-sized batch.
                        if (remaining <= 0)
                        {
                            done = true;
                        }
                    }
                }
                return workspaceDetails;
            }
            finally
            {
                // The final tick and Done run even when a request throws, so the caller's monitor
                // is always closed.
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Asks the server to evaluate a load of the given folders into the copy file area without
        /// performing it, through getLoadCFA. A null foldersToLoad means every root folder of every
        /// component, as resolved by EvaluateLoadParms. The client is bound to the copy file area,
        /// unlike the one used by GetWorkspaceDetails.
        /// </summary>
        public LoadEvaluationDTO ValidateLoadWorkspace(string copyFileArea, ITeamRepository repository, String workspaceItemId, FoldersInComponent[] foldersToLoad, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_validate_load, 8);
            try
            {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));
                // Parameter building runs before the evaluation call because the folder lookup it
                // may do is a separate server round trip.
                ParmsLoad parmsLoad = EvaluateLoadParms(copyFileArea, repository, workspaceItemId, foldersToLoad, new SubProgressMonitor(monitor, 2));
                return filesystemClient.getLoadCFA(parmsLoad, new SubProgressMonitor(monitor, 2));
            }
            finally
            {
                monitor.Done();
            }
        }

        // new API for RTC 5.0 server
        public LoadEvaluationDTO ValidateLoadFromLoadRule(string copyFileArea, ITeamRepository repository, String workspaceItemId, String componentItemId, string loadRuleFileItemId, IProgressMonitor monitor)
        {
            // Evaluates a load driven by a load rule file kept in the repository and named by its
            // component and file item IDs, instead of by a folder list. No workspace activation
            // happens here.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_validate_load, 5);
            try
            {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));

                ParmsLoadRule loadRule = new ParmsLoadRule();
                loadRule.sandboxPath = copyFileArea;
                // The repository URL comes from the repository's connection info, so the rule is
                // evaluated against the workspace in the repository this client is connected to.
                loadRule.workspace = new ParmsWorkspace()
                {
                    repositoryUrl = repository.ConnectionInfo.RepositoryURI,
                    workspaceItemId = workspaceItemId
                };
                loadRule.componentItemId = componentItemId;
                loadRule.loadRuleFileItemId = loadRuleFileItemId;
                ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler = new UpdateSandboxDilemma().Instruction;
                // Only loadRule and the dilemma handler are set, so the component and versionable
                // lists of ParmsLoad are left empty for this request.
                ParmsLoad parmsLoad = new ParmsLoad() { loadRule = loadRule, sandboxUpdateDilemmaHandler = sandboxUpdateDilemmaHandler };
                return filesystemClient.getLoadCFA(parmsLoad, new SubProgressMonitor(monitor, 2));
            }
            finally
            {
                monitor.Done();
            }
        }

        //------STAGLOAD-----
        // load rule on local file system or Eclipse IFile
        public LoadEvaluationDTO ValidateLoadFromLoadRule(string copyFileArea, ITeamRepository repository, String workspaceItemId, String localLoadRuleFilePath, IProgressMonitor monitor)
        {
            // Same evaluation as the overload above, but the load rule is read from a local file
            // path. The component and rule file item IDs are not set.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_validate_load, 5);
            try
            {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));

                ParmsLoadRule loadRule = new ParmsLoadRule();
                loadRule.sandboxPath = copyFileArea;
                loadRule.workspace = new ParmsWorkspace()
                {
                    repositoryUrl = repository.ConnectionInfo.RepositoryURI,
                    workspaceItemId = workspaceItemId
                };
                // Only the path is passed, not the file contents, unlike the load-rule overload of
                // LoadWorkspace, which can also send contents.
                loadRule.loadRuleFile = localLoadRuleFilePath;
                ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler = new UpdateSandboxDilemma().Instruction;
                ParmsLoad parmsLoad = new ParmsLoad() { loadRule = loadRule, sandboxUpdateDilemmaHandler = sandboxUpdateDilemmaHandler };
                return filesystemClient.getLoadCFA(parmsLoad, new SubProgressMonitor(monitor, 2));
            }
            finally
            {
                monitor.Done();
            }
        }
        //------STAGLOAD-----


        public LoadResultDTO LoadWorkspace(string copyFileArea, ITeamRepository repository, String workspaceItemId, FoldersInComponent[] foldersToLoad, IProgressMonitor monitor)
        {
            // Loads the given folders of a workspace into the copy file area. It activates the
            // workspace first, then builds the same load parameters that ValidateLoadWorkspace
            // evaluates and posts them with postLoadCFA. Most of the 14 units, 10 in all, go to
            // the load itself.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_loading_workspace, 14);
            try
            {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));
                ParmsWorkspace workspace = new ParmsWorkspace();
                workspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                workspace.workspaceItemId = workspaceItemId;
                ParmsActivate parmsActivate = new ParmsActivate();
                parmsActivate.workspaces = new ParmsWorkspace[] { workspace };
                // Activation is posted before the load request, which depends on the workspace
                // being active for this sandbox.
                filesystemClient.postActivate(parmsActivate, new SubProgressMonitor(monitor, 1));
                // The cancel check sits between activation and load, so a cancel requested during
                // activation stops before any files are written.
                ProgressMonitorUtil.CheckCancel(monitor);

                ParmsLoad parmsLoad = EvaluateLoadParms(copyFileArea, repository, workspaceItemId, foldersToLoad, new SubProgressMonitor(monitor, 2));
                return filesystemClient.postLoadCFA(parmsLoad, new SubProgressMonitor(monitor, 10));
            }
            finally
            {
                monitor.Done();
            }
        }

        public LoadResultDTO LoadWorkspace(string copyFileArea, ITeamRepository repository, String workspaceItemId,
                bool useRemoteLoadRuleFile, string localLoadRuleFile, string loadLoadRuleFileContent, string componentItemId, string loadRuleFileItemId, IProgressMonitor monitor)
        {
            // Activates the workspace and then loads it according to a load rule, either one
            // stored in the repository or one supplied locally. The same ParmsWorkspace object is
            // shared by the activation request and the rule.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_loading_workspace, 12);
            try
            {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));
                ParmsWorkspace workspace = new ParmsWorkspace()
                {
                    repositoryUrl = repository.ConnectionInfo.RepositoryURI,
                    workspaceItemId = workspaceItemId
                };
                ParmsActivate parmsActivate = new ParmsActivate()
                {
                    workspaces = new ParmsWorkspace[] { workspace }
                };
                filesystemClient.postActivate(parmsActivate, new SubProgressMonitor(monitor, 1));
                ProgressMonitorUtil.CheckCancel(monitor);
                ParmsLoadRule loadRule = new ParmsLoadRule();
                loadRule.workspace = workspace;
                loadRule.sandboxPath = copyFileArea;
                // When useRemoteLoadRuleFile is true, only the component and rule file item IDs
                // are sent and the local path and contents are ignored. When it is false, only the
                // local path and contents are sent.
                if (useRemoteLoadRuleFile)
                {
                    loadRule.componentItemId = componentItemId;
                    loadRule.loadRuleFileItemId = loadRuleFileItemId;
                }
                else
                {
                    loadRule.loadRuleFile = localLoadRuleFile;
                    loadRule.loadRuleFileContents = loadLoadRuleFileContent;
                }
                ParmsSandboxUpdateDilemmaHandler dilemmaHandler = new UpdateSandboxDilemma().Instruction;
                ParmsLoad parmsLoad = new ParmsLoad() { loadRule = loadRule, sandboxUpdateDilemmaHandler = dilemmaHandler };
                return filesystemClient.postLoadCFA(parmsLoad, new SubProgressMonitor(monitor, 10));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Loads a single file version into the copy file area and turns each per-file result into
        /// a child Status of one MultiStatus. A null FileResults gives an empty MultiStatus. The
        /// message of the MultiStatus itself is the loading-file error text, whatever its children
        /// say.
        /// </summary>
        public MultiStatus LoadFile(string copyFileArea, ITeamRepository repository, String componentId, String fileItemId, String fileStateId, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_loading_file, 14);
            try
            {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));
                ParmsLoadFileRequest loadFileRequest = new ParmsLoadFileRequest();
                loadFileRequest.componentItemId = componentId;
                loadFileRequest.versionableItemId = fileItemId;
                loadFileRequest.versionableItemStateId = fileStateId;
                // The request always describes the item as a file, so folders cannot be loaded
                // through this method.
                loadFileRequest.versionableItemType = "file";
                ParmsSandboxUpdateDilemmaHandler dilemmaHandler = new UpdateSandboxDilemma().Instruction;
                ParmsLoadFiles parmsLoadFiles = new ParmsLoadFiles();
                parmsLoadFiles.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                parmsLoadFiles.toLoad = new ParmsLoadFileRequest[] { loadFileRequest };
                parmsLoadFiles.sandboxUpdateDilemmaHandler = dilemmaHandler;
                LoadFileOperationResultDTO loadFileOperationResult = filesystemClient.postLoadFiles(parmsLoadFiles, new SubProgressMonitor(monitor, 3));
                MultiStatus result = new MultiStatus(FilesystemClientResources.FilesystemClient_error_loading_file);
                if (loadFileOperationResult.FileResults != null)
                {
                    foreach (LoadFileResultDTO resultDTO in loadFileOperationResult.FileResults)
                    {
                        Severity severity;
                        // Maps the numeric severity to Severity: 1 is INFO, 2 is WARNING and 4 is
                        // ERROR. Any other value, such as 0 or 8, becomes OK.
                        switch (resultDTO.FailureStatus.Severity)
                        {
                            case 1: severity = Severity.INFO; break;
                            case 2: severity = Severity.WARNING; break;
                            case 4: severity = Severity.ERROR; break;
                            default: severity = Severity.OK; break;
                        }
                        result.Add(new Status(severity, resultDTO.FailureStatus.Message));
                    }
                }
                return result;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Turns a list of FoldersInComponent into a ParmsLoad by sorting each entry into one of
        /// three request lists. Folder IDs take precedence, then a single versionable, and
        /// otherwise the whole component is loaded. For example, an entry with both folder IDs and
        /// a versionable ID goes only to the component-versionables list.
        /// </summary>
        private static ParmsLoad EvaluateLoadParms(string copyFileArea, ITeamRepository repository, String workspaceItemId, FoldersInComponent[] foldersToLoad, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_validate_load, 10);
            try
            {
                monitor.Worked(1);
                if (foldersToLoad == null)
                {
                    // A null list is replaced by the root children of every component in the
                    // workspace, which uses 8 of the 10 units.
                    foldersToLoad = GetAllRootFoldersInWorkspace(repository, workspaceItemId, new SubProgressMonitor(monitor, 8));
                }
                ParmsWorkspace workspace = new ParmsWorkspace();
                workspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                workspace.workspaceItemId = workspaceItemId;
                List<ParmsLoadComponentVersionables> parmsLoadComponentVersionables = new List<ParmsLoadComponentVersionables>();
                List<ParmsWorkspaceComponent> parmsWorkspaceComponents = new List<ParmsWorkspaceComponent>();
                List<ParmsLoadVersionable> parmsLoadVersionables = new List<ParmsLoadVersionable>();
                foreach (FoldersInComponent folderInComponent in foldersToLoad)
                {
                    if (folderInComponent.FolderItemIds != null && folderInComponent.FolderItemIds.Length > 0)
                    {
                        ParmsLoadComponentVersionables parmsLCV = new ParmsLoadComponentVersionables();
                        // Entries with folder IDs load those folders of the component into the
                        // sandbox path.
                        parmsLCV.sandboxPath = copyFileArea;
                        parmsLCV.workspace = workspace;
                        parmsLCV.componentItemId = folderInComponent.ComponentItemId;
                        parmsLCV.folderItemIds = folderInComponent.FolderItemIds;
                        parmsLoadComponentVersionables.Add(parmsLCV);
                    }
                    else if (folderInComponent.VersionableItemId != null)
                    {
                        // A single versionable carries its type, a path relative to the sandbox
                        // and an alternative name, so it can be loaded under a different location
                        // or name.
                        ParmsLoadVersionable parmsLV = new ParmsLoadVersionable();
                        parmsLV.sandboxPath = copyFileArea;
                        parmsLV.workspace = workspace;
                        parmsLV.componentItemId = folderInComponent.ComponentItemId;
                        parmsLV.versionableItemId = folderInComponent.VersionableItemId;
                        parmsLV.versionableItemType = folderInComponent.VersionableItemType;
                        parmsLV.relativeLoadPath = folderInComponent.RelativePath;
                        parmsLV.alternativeName = folderInComponent.AlternativeName;
                        parmsLoadVersionables.Add(parmsLV);
                    }
                    else
                    {
                        // A whole-component request carries no sandbox path, only the workspace
                        // and the component.
                        ParmsWorkspaceComponent parmsComponent = new ParmsWorkspaceComponent();
                        parmsComponent.workspace = workspace;
                        parmsComponent.componentItemId = folderInComponent.ComponentItemId;
                        parmsWorkspaceComponents.Add(parmsComponent);
                    }
                }
                // The cancel check comes after the possibly long folder lookup and before the
                // request is assembled.
                ProgressMonitorUtil.CheckCancel(monitor);
                ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler = new UpdateSandboxDilemma().Instruction;
                // All three arrays are always present in the result, though some may be empty.
                return new ParmsLoad() { componentsToLoad = parmsWorkspaceComponents.ToArray(), componentVersionablesToLoad = parmsLoadComponentVersionables.ToArray(), versionablesToLoad = parmsLoadVersionables.ToArray(), sandboxUpdateDilemmaHandler = sandboxUpdateDilemmaHandler };
            }
            finally
            {
                monitor.Done();
            }
        }

        // Out-of-sync check
        public VerifyInSyncResultDTO GetOutOfSyncItems(string repositoryUrl, String workspaceItemId, String[] componentItemIds, bool isSingleStep, IProgressMonitor monitor)
        {
            // Asks the server which components of the workspace are out of sync with the sandbox.
            // isSingleStep also tells the server to load them. BeginWork sits inside the try, so
            // the finally block also runs if it fails.
            try
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_load_outofsync, 4);

                ParmsWorkspace workspace = new ParmsWorkspace();
                ParmsOutOfSyncInstructions outOfSyncInstructions = new ParmsOutOfSyncInstructions();
                ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler = new UpdateSandboxDilemma().Instruction;
                ParmsVerifyInSync parmsVerifyInSync = new ParmsVerifyInSync();
                workspace.repositoryUrl = repositoryUrl;
                workspace.workspaceItemId = workspaceItemId;
                // A single step sets the instruction to "load" and otherwise to "cancel". The same
                // value is used whether or not the components have pending changes.
                outOfSyncInstructions.outOfSyncNoPendingChanges = (isSingleStep) ? "load" : "cancel";
                outOfSyncInstructions.outOfSyncWithPendingChanges = outOfSyncInstructions.outOfSyncNoPendingChanges;
                // Removed shares are only marked for deletion in single-step mode. Otherwise the
                // flag keeps its default.
                if (isSingleStep)
                    outOfSyncInstructions.deleteRemovedShares = true;
                parmsVerifyInSync.workspace = workspace;
                parmsVerifyInSync.componentItemIds = componentItemIds;
                parmsVerifyInSync.outOfSyncInstructions = outOfSyncInstructions;
                parmsVerifyInSync.sandboxUpdateDilemmaHandler = sandboxUpdateDilemmaHandler;

                // This client is the default one, not the one bound to a copy file area.
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 1));
                return filesystemClient.getVerifyInSync(parmsVerifyInSync, new SubProgressMonitor(monitor, 2));
            }
            catch (Exception e)
            {
                // This rest service exception will happen when mixing old and new servers with outdated RRC client or sync bits.
                // We catch this exception here and pretend that the server had no out of sync items to load.
                RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, "Exception occured while fetching out of sync items: \n");
                // Every exception, cancellation included, is logged at warning level and turned
                // into a result whose OutOfSyncShares is null. A null OutOfSyncShares is what
                // callers receive when there is nothing to load.
                RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, e.ToString());
                return new VerifyInSyncResultDTO()
                {
                    OutOfSyncShares = null
                };
            }
            finally
            {
                // The remaining tick and Done run on success, on the caught exception and on
                // anything else.
                monitor.Worked(1);
                monitor.Done();
            }
        }


        /// <summary>
        /// Builds one FoldersInComponent per component of the workspace, listing the item IDs of
        /// the component root's direct children. A component whose root has no children gets the
        /// constructor that takes only the component ID. It tries one batch call first and falls
        /// back to one call per component if the batch call fails for any reason other than
        /// cancellation.
        /// </summary>
        private static FoldersInComponent[] GetAllRootFoldersInWorkspace(ITeamRepository repository, String workspaceItemId, IProgressMonitor monitor)
        {
            List<FoldersInComponent> foldersInComponent = new List<FoldersInComponent>();
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_eval_root_folders, 8);
            try
            {
                com.ibm.team.scm.client.ScmClient scmClient = com.ibm.team.scm.client.ScmClient.DefaultInstance;
                try
                {
                    // A single request returns the root entries of all components at once.
                    com.ibm.team.scm.dto.ComponentizedFolderEntryReport[] reports = scmClient.GetBatchChildEntriesForRoot(repository, workspaceItemId, new SubProgressMonitor(monitor, 2));
                    foreach (com.ibm.team.scm.dto.ComponentizedFolderEntryReport report in reports)
                    {
                        com.ibm.team.scm.dto.FolderEntry[] entries = report.Report.Entries;
                        if (entries != null && entries.Length > 0)
                        {
                            List<String> filesAndFolderIds = new List<string>(entries.Length);
                            foreach (com.ibm.team.scm.dto.FolderEntry entry in entries)
                            {
                                filesAndFolderIds.Add(entry.Value.ItemId);
                            }
                            foldersInComponent.Add(new FoldersInComponent(report.Component.ItemId, filesAndFolderIds.ToArray()));
                        }
                        else
                        {
                            foldersInComponent.Add(new FoldersInComponent(report.Component.ItemId));
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so that a user cancel does not trigger the slower
                    // fallback below.
                    throw;
                }
                catch (Exception)
                {
                    // could throw an exception when called against an older repository server
                    RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, "Repository server is not updated to version 1.0.1, will use slower APIs to evaluate component folders");
                    // Results already gathered from a partly processed batch reply are discarded,
                    // so no component appears twice after the fallback.
                    foldersInComponent.Clear();
                    // The fallback lists the workspace's components and then fetches the root "/"
                    // of each one separately.
                    com.ibm.team.scm.Component[] components = scmClient.GetComponentsByWorkspace(repository, workspaceItemId, new SubProgressMonitor(monitor, 1));
                    IProgressMonitor submonitor = new SubProgressMonitor(monitor, 1);
                    // The sub monitor gets one unit per component, matching the one-unit sub
                    // monitor passed to each root lookup.
                    submonitor.BeginWork(FilesystemClientResources.FilesystemClient_operation_getting_component_folders, components.Length);
                    foreach (com.ibm.team.scm.Component component in components)
                    {
                        VersionableDTO versionable = scmClient.GetVersionableForPath(repository, workspaceItemId, component.ItemId, "/", new SubProgressMonitor(submonitor, 1));
                        com.ibm.team.scm.Versionable[] entries = versionable.Children;
                        if (entries != null && entries.Length > 0)
                        {
                            List<String> filesAndFolderIds = new List<string>(entries.Length);
                            foreach (com.ibm.team.scm.Versionable entry in entries)
                            {
                                filesAndFolderIds.Add(entry.ItemId);
                            }
                            foldersInComponent.Add(new FoldersInComponent(component.ItemId, filesAndFolderIds.ToArray()));
                        }
                        else
                        {
                            foldersInComponent.Add(new FoldersInComponent(component.ItemId));
                        }
                    }
                    submonitor.Done();
                }
            }
            finally
            {
                monitor.Done();
            }
            // The array is built after the finally block has closed the monitor. Its order follows
            // the server's reports, or the component list in the fallback.
            return foldersInComponent.ToArray();
        }

        /// <param name="copyFileArea">required (i.e., cannot be workspace root)</param>
        /// <param name="workspaceItemId">optional if following API does not call server</param>
        /// <param name="repositoryUri">optional if above is null</param>
        public SandboxLoadRulesResultDTO CreateLoadRule(string copyFileArea, string workspaceItemId, string repositoryUri, IProgressMonitor monitor)
        {
            // Asks the server for the load rules that describe what the sandbox at copyFileArea
            // has loaded. BeginWork sits inside the try, so Done still runs if it fails.
            try
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.Creating_Load_Rule_Progress, 5);
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));
                ParmsSandboxLoadRules cmd = new ParmsSandboxLoadRules();
                cmd.sandboxPath = copyFileArea;
                // The dilemma instruction is attached just as it is for the load and sync
                // requests.
                cmd.sandboxUpdateDilemmaHandler = new UpdateSandboxDilemma().Instruction;
                //The following code avoids a server call for special case where client didn't include everything in Sandbox.xml
                if (workspaceItemId != null && repositoryUri != null)
                    cmd.workspace = new ParmsWorkspace() { workspaceItemId = workspaceItemId, repositoryUrl = repositoryUri };
                // The workspace is sent only when both the workspace ID and the repository URI are
                // non-null. Otherwise the request carries just the sandbox path.
                return filesystemClient.getSandboxLoadRules(cmd, new SubProgressMonitor(monitor, 3));
            }
            finally
            {
                monitor.Done();
            }
        }
    }


}
