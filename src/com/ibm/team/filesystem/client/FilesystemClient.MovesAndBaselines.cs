/*
 * Wraps filesystem REST calls that move, rename, delete and combine resources in a sandbox or in
 * the repository, and that fetch baselines and the components of a workspace. Nearly every method
 * follows one pattern: it begins a progress task with a fixed tick total, gets an
 * IFilesystemRestClient from FSServiceInterfaceManager.DefaultInstance (keyed on the sandbox path
 * when one is given), fills a Parms object, posts it under a SubProgressMonitor share, and calls
 * Done in a finally block. Several overloads only delegate: Rename goes to the array Move, the
 * path-pair Move goes to the ParmsMoveResources Move, and both component wrappers go to the bool
 * overload. Repository moves and renames build their ParmsWorkspace from sourceProperties.Share,
 * using GetRepositoryUrl on its RepositoryId and its ContextItemId as the workspace item id.
 */
using System;
using System.Collections.Generic;
using System.IO;

using com.ibm.team.repository.client;

using com.ibm.team.repository.common;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.workspace;
using com.ibm.team.scm;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.rest.client;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.foundation.core.io;
using com.ibm.team.foundation.dtos;

namespace com.ibm.team.filesystem.client {
    public partial class FilesystemClient {

        /// <summary>
        /// Deletes the listed top-level folders of the sandbox with deleteContent set to true.
        /// Progress ticks add up to the total of 7: 1 up front, 1 for getting the client, 4 for the
        /// post and 1 in finally. topLevelFoldersToDelete must not be null, because ToArray is
        /// called on it.
        /// </summary>
        public void DeleteInRepository(String copyFileArea, List<String> topLevelFoldersToDelete, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_moving_resources, 7);
            try {
                monitor.Worked(1);
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));

                ParmsDeleteFoldersInWorkspace parms = new ParmsDeleteFoldersInWorkspace();
                parms.sandboxPath = copyFileArea;
                parms.deleteContent = true;
                parms.projectsToDelete = topLevelFoldersToDelete.ToArray();
                // The sandbox update instruction comes from a new UpdateSandboxDilemma created on
                // each call, so callers cannot choose it here.
                parms.sandboxUpdateDilemmaHandler = new UpdateSandboxDilemma().Instruction;


                filesystemClient.postDeleteFoldersInWorkspace(parms, new SubProgressMonitor(monitor, 4));
            } finally {
                // The last tick is recorded in finally, so it is counted even when the post
                // throws, just before the monitor is closed.
                monitor.Worked(1);
                monitor.Done();
            }

        }

        /// <summary>
        /// A rename is sent as a one-element move. It therefore goes through the array overload,
        /// which converts a rooted oldName or newName with GetSandboxPath before posting.
        /// </summary>
        public void Rename(String copyFileArea, String oldName, String newName, IProgressMonitor monitor) {
            Move(copyFileArea, new String[] { oldName }, new String[] { newName }, monitor);
        }

        /// <summary>
        /// Renames one repository item, identified by sourceProperties.ItemId, inside its own
        /// component, and returns the server's move result. The signature takes newName before
        /// oldName, but the change-set comment is formatted with oldName first and newName second,
        /// so callers must keep that argument order. Ticks: 1 for the client plus 4 for the post,
        /// out of 5.
        /// </summary>
        public MoveFoldersInWorkspaceResultDTO RenameInRepository(String sandbox, ResourcePropertiesDTO sourceProperties, String newName, String oldName, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.MOVING_IN_REPOSITORY, 5);
            try {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));

                ParmsMoveFoldersInWorkspace parms = new ParmsMoveFoldersInWorkspace();

                ParmsRenameFolderRequest[] renameRequests = new ParmsRenameFolderRequest[1];
                ParmsRenameFolderRequest renameRequest = new ParmsRenameFolderRequest();
                renameRequest.newNames = new String[1];
                renameRequest.newNames[0] = newName;
                renameRequest.renameFolderItemIds = new String[1];
                renameRequest.renameFolderItemIds[0] = sourceProperties.ItemId;
                ParmsWorkspace workspace = new ParmsWorkspace();
                workspace.repositoryUrl = GetRepositoryUrl(sourceProperties.Share.RepositoryId);
                workspace.workspaceItemId = sourceProperties.Share.ContextItemId;
                renameRequest.workspace = workspace;
                renameRequest.componentItemId = sourceProperties.Share.ComponentItemId;
                // The pending-changes instruction is fixed to the string "no" here. The other
                // repository moves take this handler from the caller instead.
                parms.pendingChangesDilemmaHandler = new ParmsPendingChangesDilemmaHandler();
                parms.pendingChangesDilemmaHandler.pendingChangesInstruction = "no";
                parms.sandboxUpdateDilemmaHandler = new UpdateSandboxDilemma().Instruction;
                // RENAME_COMMENT receives oldName as argument 0 and newName as argument 1.
                renameRequest.changeSetComment = String.Format(FilesystemClientResources.RENAME_COMMENT, oldName, newName);
                renameRequests[0] = renameRequest;
                parms.renameFolderRequests = renameRequests;

                return filesystemClient.postMoveFoldersInWorkspace(parms, new SubProgressMonitor(monitor, 4));
            } finally {
                monitor.Done();
            }

        }


        /// <summary>
        /// Moves resources inside a sandbox, pairing oldNames[i] with newNames[i]. Both arrays are
        /// changed in place: after the call, the caller's arrays hold the converted paths. newNames
        /// needs at least as many entries as oldNames, or indexing at newNames[i] throws. Extra
        /// entries in newNames are converted but never sent. Ticks: 1 + 1 + 4 + 1 = 7.
        /// </summary>
        public void Move(String copyFileArea, String[] oldNames, String[] newNames, IProgressMonitor monitor) {

            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_moving_resources, 7);
            try {
                monitor.Worked(1);

                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));

                //allow for some or all to be relative
                for (int i = 0; i < oldNames.Length; i++) {
                    // A rooted entry, such as a full path under copyFileArea, is replaced by the
                    // result of GetSandboxPath. A relative entry is left exactly as given. Mixed
                    // arrays are allowed, and null is passed as the monitor, so this conversion
                    // reports no progress.
                    oldNames[i] = ResilientPath.IsPathRooted(oldNames[i]) == true ? GetSandboxPath(copyFileArea, oldNames[i], null) : oldNames[i];
                }
                for (int i = 0; i < newNames.Length; i++) {
                    newNames[i] = ResilientPath.IsPathRooted(newNames[i]) == true ? GetSandboxPath(copyFileArea, newNames[i], null) : newNames[i];
                }

                ParmsMoveResources parms = new ParmsMoveResources();
                // The moves array is sized by oldNames, so the number of moves posted always
                // equals oldNames.Length. An empty oldNames posts an empty moves array.
                ParmsMoveResource[] moves = new ParmsMoveResource[oldNames.Length];
                for (int i = 0; i < oldNames.Length; i++) {
                    ParmsMoveResource move = new ParmsMoveResource();
                    move.sandboxPath = copyFileArea;
                    move.source = oldNames[i];
                    move.dest = newNames[i];
                    moves[i] = move;
                }
                parms.moves = moves;
                filesystemClient.postMoveResources(parms, new SubProgressMonitor(monitor, 4));

            } finally {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Builds a single move and hands it to the ParmsMoveResources overload. Unlike the array
        /// overload, this one never passes the paths through GetSandboxPath, so they reach the
        /// server exactly as given.
        /// </summary>
        public void Move(String sandbox, String oldRelativePath, String newRelativePath, IProgressMonitor monitor) {
            ParmsMoveResource move = new ParmsMoveResource();
            move.sandboxPath = sandbox;
            move.source = oldRelativePath;
            move.dest = newRelativePath;
            ParmsMoveResources parms = new ParmsMoveResources();
            parms.moves = new ParmsMoveResource[] { move };
            Move(sandbox, parms, monitor);
        }

        /// <summary>
        /// Posts caller-built move parameters. The sandbox argument only selects the REST client,
        /// and nothing checks it against the sandboxPath inside each move. Ticks: 2 for the client
        /// plus 8 for the post make 10.
        /// </summary>
        public void Move(String sandbox, ParmsMoveResources parms, IProgressMonitor monitor) {

            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_move, 10);
            try {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 2));

                filesystemClient.postMoveResources(parms, new SubProgressMonitor(monitor, 8));

            } finally {
                monitor.Done();
            }
        }

        /// <summary>
        /// Moves the item in sourceProperties to the root folder of targetComponent. It always
        /// builds an across-component request, whether or not targetComponent is the source
        /// component. Both change-set comments name the moved resource: the source side gets
        /// MOVE_TO_COMMENT with the target component's name, and the target side gets
        /// MOVE_FROM_COMMENT with the source component's name. Ticks: 1 + 4 out of 5.
        /// </summary>
        public MoveFoldersInWorkspaceResultDTO MoveToplLevelFolderInRepository(String sandbox, ResourcePropertiesDTO sourceProperties, Component targetComponent, ParmsPendingChangesDilemmaHandler changeDilemmaHandler, ParmsOutOfSyncInstructions outOfSyncDilemmaHandler, ParmsSandboxUpdateDilemmaHandler updateInstruction, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.MOVING_IN_REPOSITORY, 5);
            try {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));
                ParmsMoveFoldersInWorkspace parms = new ParmsMoveFoldersInWorkspace();
                ParmsMoveAcrossComponentRequest[] moveRequests = new ParmsMoveAcrossComponentRequest[1];
                ParmsMoveAcrossComponentRequest moveRequest = new ParmsMoveAcrossComponentRequest();
                ParmsWorkspace workspace = new ParmsWorkspace();
                workspace.repositoryUrl = GetRepositoryUrl(sourceProperties.Share.RepositoryId);
                workspace.workspaceItemId = sourceProperties.Share.ContextItemId;
                moveRequest.workspace = workspace;
                moveRequest.sourceComponentItemId = sourceProperties.Share.ComponentItemId;
                moveRequest.toMoveFolderItemIds = new String[] { sourceProperties.ItemId };
                moveRequest.targetComponentItemId = targetComponent.ItemId;
                // The only parent folder sent is targetComponent.RootFolder, so the moved folder
                // lands at the top level of the target component.
                moveRequest.parentFolderItemIds = new String[] { targetComponent.RootFolder.ItemId };

                // This resource name is the value both change-set comments below are formatted
                // with.
                String resourceName = PathUtil.GetFileNameFromPath(sourceProperties.Path.RelativePath);

                moveRequest.sourceChangeSetComment = String.Format(FilesystemClientResources.MOVE_TO_COMMENT, resourceName, targetComponent.Name);
                moveRequest.targetChangeSetComment = String.Format(FilesystemClientResources.MOVE_FROM_COMMENT, resourceName, sourceProperties.Share.ComponentName);

                moveRequests[0] = moveRequest;
                parms.moveAcrossComponentRequests = moveRequests;
                parms.pendingChangesDilemmaHandler = changeDilemmaHandler;
                parms.outOfSyncInstructions = outOfSyncDilemmaHandler;
                // When updateInstruction is null, it falls back to a new UpdateSandboxDilemma's
                // Instruction, so the request always carries a sandbox update instruction.
                parms.sandboxUpdateDilemmaHandler = updateInstruction == null ? new UpdateSandboxDilemma().Instruction : updateInstruction;

                return filesystemClient.postMoveFoldersInWorkspace(parms, new SubProgressMonitor(monitor, 4));
            } finally {
                monitor.Done();
            }

        }

        /// <summary>
        /// Moves one repository item under parentFolderId. It sends an across-component request
        /// when the target component differs from the source's current component, and a
        /// within-component request otherwise. The dilemma handlers are passed through exactly as
        /// the caller gave them. Ticks: 1 + 4 out of 5.
        /// </summary>
        public MoveFoldersInWorkspaceResultDTO MoveInRepository(String sandbox, ResourcePropertiesDTO sourceProperties, String targetComponentId, String targetComponentName, String parentFolderId, ParmsPendingChangesDilemmaHandler changeDilemmaHandler, ParmsOutOfSyncInstructions outOfSyncDilemmaHandler, ParmsSandboxUpdateDilemmaHandler updateInstruction, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.MOVING_IN_REPOSITORY, 5);
            try {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));
                //figure out across component or with in component
                String currentComponentItemId = sourceProperties.Share.ComponentItemId;
                ParmsMoveFoldersInWorkspace parms = new ParmsMoveFoldersInWorkspace();
                // String.Equals compares ordinally. For example, target "A" with current "A" takes
                // the within branch, while "B" or a null target against a non-null current takes
                // the across branch.
                if (String.Equals(targetComponentId, currentComponentItemId) == false) {
                    ParmsMoveAcrossComponentRequest[] moveRequests = new ParmsMoveAcrossComponentRequest[1];
                    ParmsMoveAcrossComponentRequest moveRequest = new ParmsMoveAcrossComponentRequest();
                    ParmsWorkspace workspace = new ParmsWorkspace();
                    workspace.repositoryUrl = GetRepositoryUrl(sourceProperties.Share.RepositoryId);
                    workspace.workspaceItemId = sourceProperties.Share.ContextItemId;
                    moveRequest.workspace = workspace;
                    moveRequest.sourceComponentItemId = sourceProperties.Share.ComponentItemId;
                    moveRequest.toMoveFolderItemIds = new String[] { sourceProperties.ItemId };
                    moveRequest.targetComponentItemId = targetComponentId;
                    moveRequest.parentFolderItemIds = new String[] { parentFolderId };

                    String resourceName = PathUtil.GetFileNameFromPath(sourceProperties.Path.RelativePath);

                    // On the source side, the comment names the target component by the
                    // caller-supplied targetComponentName, not by a name looked up from
                    // targetComponentId.
                    moveRequest.sourceChangeSetComment = String.Format(FilesystemClientResources.MOVE_TO_COMMENT, resourceName, targetComponentName);
                    moveRequest.targetChangeSetComment = String.Format(FilesystemClientResources.MOVE_FROM_COMMENT, resourceName, sourceProperties.Share.ComponentName);

                    moveRequests[0] = moveRequest;
                    parms.moveAcrossComponentRequests = moveRequests;
                } else {
                    ParmsMoveWithinComponentRequest[] moveRequests = new ParmsMoveWithinComponentRequest[1];
                    ParmsMoveWithinComponentRequest moveRequest = new ParmsMoveWithinComponentRequest();
                    ParmsWorkspace workspace = new ParmsWorkspace();
                    workspace.repositoryUrl = GetRepositoryUrl(sourceProperties.Share.RepositoryId);
                    workspace.workspaceItemId = sourceProperties.Share.ContextItemId;
                    moveRequest.workspace = workspace;
                    moveRequest.componentItemId = sourceProperties.Share.ComponentItemId;
                    moveRequest.toMoveFolderItemIds = new String[] { sourceProperties.ItemId };
                    moveRequest.parentFolderItemIds = new String[] { parentFolderId };

                    String resourceName = PathUtil.GetFileNameFromPath(sourceProperties.Path.RelativePath);

                    // The within-component request carries a single change-set comment, formatted
                    // with MOVE_TO_COMMENT and targetComponentName, as in the across case.
                    moveRequest.changeSetComment = String.Format(FilesystemClientResources.MOVE_TO_COMMENT, resourceName, targetComponentName);

                    moveRequests[0] = moveRequest;
                    parms.moveWithinComponentRequests = moveRequests;
                }
                parms.pendingChangesDilemmaHandler = changeDilemmaHandler;
                parms.outOfSyncInstructions = outOfSyncDilemmaHandler;
                // updateInstruction is assigned as-is, null included.
                // MoveToplLevelFolderInRepository instead substitutes a default when it is null.
                parms.sandboxUpdateDilemmaHandler = updateInstruction;



                return filesystemClient.postMoveFoldersInWorkspace(parms, new SubProgressMonitor(monitor, 4));

            } finally {
                monitor.Done();
            }

        }

        /// <summary>
        /// Records in the sandbox that the deletion of oldName and the addition of newName form one
        /// combined change. Each name is converted with GetSandboxPath only when rooted. Ticks: 1
        /// for the client, 1 per name and 2 for the post make 5.
        /// </summary>
        public void CombineDeleteAdd(String copyFileArea, String oldName, String newName, IProgressMonitor monitor) {

            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_moving_resources, 5);
            try {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 1));


                if (ResilientPath.IsPathRooted(oldName) == true) {
                    oldName = GetSandboxPath(copyFileArea, oldName, new SubProgressMonitor(monitor, 1));
                } else {
                    // When oldName is relative, the tick that GetSandboxPath would have consumed
                    // is spent here, so the total stays at 5 whichever branch runs. The same holds
                    // for newName below.
                    monitor.Worked(1);
                }
                if (ResilientPath.IsPathRooted(newName) == true) {
                    newName = GetSandboxPath(copyFileArea, newName, new SubProgressMonitor(monitor, 1));
                } else {
                    monitor.Worked(1);
                }


                ParmsCombineDeleteAdd parms = new ParmsCombineDeleteAdd();
                parms.sandboxPath = copyFileArea;
                parms.deletion = oldName;
                parms.addition = newName;

                filesystemClient.postCombineDeleteAdd(parms, new SubProgressMonitor(monitor, 2));
            } finally {
                monitor.Done();
            }

        }

        /// <summary>
        /// Fetches baselines with caller-built parameters. The client is requested without a
        /// sandbox path. Ticks: 1 + 2 + 8 + 1 = 12.
        /// </summary>
        public GetBaselinesDTO GetBaselines(ParmsGetBaselines parms, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_baselines, 12);
            try {
                monitor.Worked(1);
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                return filesystemClient.getBaselines(parms, new SubProgressMonitor(monitor, 8));
            } finally {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Looks up specific baselines by item id in the given repository. baselineIds must not be
        /// null, because ToArray is called on it.
        /// </summary>
        public GetBaselinesDTO GetBaselines(ITeamRepository repository, List<String> baselineIds, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_baselines, 12);
            try {
                monitor.Worked(1);
                ParmsGetBaselines parms = new ParmsGetBaselines();
                parms.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                parms.baselineItemIds = baselineIds.ToArray();
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                return filesystemClient.getBaselines(parms, new SubProgressMonitor(monitor, 8));
            } finally {
                monitor.Worked(1);
                monitor.Done();
            }

        }

        /// <summary>
        /// Queries baselines for a component, scoped to a workspace when workspaceID is given.
        /// </summary>
        public GetBaselinesDTO GetBaselines(ITeamRepository repository, String workspaceID, String componentID, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_baselines, 12);
            try {
                monitor.Worked(1);
                ParmsGetBaselines parms = new ParmsGetBaselines();
                parms.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                parms.componentItemId = componentID;
                parms.workspaceItemId = workspaceID;
                // With a workspace, the query is capped at one result. With a null workspaceID,
                // max is left at the ParmsGetBaselines default.
                if (workspaceID != null) {
                    parms.max = 1;
                }
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                return filesystemClient.getBaselines(parms, new SubProgressMonitor(monitor, 8));
            } finally {
                monitor.Worked(1);
                monitor.Done();
            }

        }

        /// <summary>
        /// Returns the baseline with the latest delivery into the workspace. If the server reports
        /// no workspace history, it falls back to a single repository-wide baseline of the
        /// component. The total of 20 ticks allows for both queries: 1 + 2 + 8 + 1 = 12 when only
        /// the first runs, and 20 when the fallback runs too.
        /// </summary>
        public BaselineDTO GetLatestBaselineInWorkspace(ITeamRepository repository, String workspaceID, String componentID, String cfa, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_baselines, 20);
            try {
                monitor.Worked(1);
                ParmsGetBaselines parms = new ParmsGetBaselines();
                parms.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                parms.componentItemId = componentID;
                parms.workspaceItemId = workspaceID;
                parms.max = 1;

                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa, new SubProgressMonitor(monitor, 2));
                GetBaselinesDTO result = filesystemClient.getBaselines(parms, new SubProgressMonitor(monitor, 8));
                BaselineHistoryEntryDTO[] history = result.BaselineHistoryEntriesInWorkspace;
                // A null history means no workspace entries were returned, which sends the lookup
                // to the fallback branch below. An empty, non-null array instead returns null
                // straight away.
                if (history != null) {
                    long latestDate = 0;
                    BaselineDTO latestBaseline = null;
                    foreach (BaselineHistoryEntryDTO entry in history) {
                        long thisDate = entry.DeliveryDate;
                        // The comparison is strict and starts from 0. An entry with a DeliveryDate
                        // of 0 or less is never chosen, and on ties the first one seen is kept.
                        // For example, dates 5, 9, 9 select the first entry dated 9.
                        if (thisDate > latestDate) {
                            latestBaseline = entry.Baseline;
                            latestDate = thisDate;
                        }
                    }
                    return latestBaseline;
                } else {
                    ParmsGetBaselines parmsIgnoreWorkspace = new ParmsGetBaselines();
                    parmsIgnoreWorkspace.repositoryUrl = repository.ConnectionInfo.RepositoryURI;
                    parmsIgnoreWorkspace.componentItemId = componentID;
                    // The workspace id is cleared on purpose, so this second query asks for the
                    // component's baselines across the repository, capped at 1.
                    parmsIgnoreWorkspace.workspaceItemId = null;
                    parmsIgnoreWorkspace.max = 1;
                    result = filesystemClient.getBaselines(parmsIgnoreWorkspace, new SubProgressMonitor(monitor, 8));
                    BaselineDTO[] baselines = result.BaselinesInRepository;
                    // A baseline is returned only when exactly one comes back. A null array or any
                    // other count yields null.
                    if (baselines != null && baselines.Length == 1) {
                        return baselines[0];
                    }
                    return null;
                }

            } finally {
                monitor.Worked(1);
                monitor.Done();
            }

        }

        /// <summary>
        /// Delegates with refresh set to true. The only difference from GetComponentsForWorkspace
        /// is that flag.
        /// </summary>
        public List<WorkspaceComponentDTO> RefreshComponentsForWorkspace(ITeamRepository repository, string workspaceID, IProgressMonitor monitor) {
            return GetComponentsForWorkspace(repository, workspaceID, true, monitor);
        }

        public List<WorkspaceComponentDTO> GetComponentsForWorkspace(ITeamRepository repository, string workspaceID, IProgressMonitor monitor) {
            return GetComponentsForWorkspace(repository, workspaceID, false, monitor);
        }

        /// <summary>
        /// Reads the workspace through GetWorkspaceDetails, with the two flags fixed to true and
        /// false, and copies its Components into a new list.
        /// </summary>
        public List<WorkspaceComponentDTO> GetComponentsForWorkspace(ITeamRepository repository, string workspaceID, bool refresh, IProgressMonitor monitor) {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_fetching_components, 12);
            try {
                monitor.Worked(1);

                // Most of the progress, 8 of the 12 ticks, is handed to the workspace details
                // fetch.
                WorkspaceDetailsDTO details = GetWorkspaceDetails(repository, workspaceID, true, false, new SubProgressMonitor(monitor, 8));

                if (details != null) {
                    WorkspaceComponentDTO[] components = details.Components;
                    if (components != null && components.Length > 0) {
                        List<WorkspaceComponentDTO> results = new List<WorkspaceComponentDTO>();
                        results.AddRange(components);
                        return results;
                    }
                }
                // Never returns null. A null details object, a null components array and an empty
                // one all yield a new empty list, so callers can iterate the result directly.
                return new List<WorkspaceComponentDTO>();

            } finally {
                monitor.Worked(1);
                monitor.Done();
            }

        }

    }


}
