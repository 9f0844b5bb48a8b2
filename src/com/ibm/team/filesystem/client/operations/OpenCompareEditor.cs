/*
 * Opens compare and merge views for pending-change artifacts through the compare REST service.
 * ToCompare picks a compare by artifact type. It either compares a repository state with the local
 * file (OpenOnChangeAndLocal) or compares two repository states (OpenOnChangeSync,
 * OpenOnRawChange). Each operation splits ten progress units between getting the service client
 * and posting the request. Every request carries the external tool command line and the compare
 * properties taken from the shared static Options. Two-way compares then write any changed
 * properties back into Options and save them.
 */
using System;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.scm.common;
using com.ibm.team.scm.rest.dto;

namespace com.ibm.team.filesystem.client.operations
{
    /// <summary>
    /// showCompare wrapper for common compare editor API
    /// </summary>
    public class OpenCompareEditor
    {
        /// <summary>
        /// The format string quotes the executable and appends the arguments. For example,
        /// executable /opt/diff with arguments "-a -b" gives "\"/opt/diff\" -a -b".
        /// </summary>
        private static String commandLine = "\"{0}\" {1}";
        /// <summary>
        /// This is shared static state read by every request. While it is null, no external tool
        /// command line or compare properties are sent, and nothing is saved.
        /// </summary>
        public static IExternalCompareOptions Options { get; set; }

        /// <summary>
        /// Generic method. Will compare the change function with the base value.
        /// </summary>
        public static Object ToCompare(PendingChangesArtifact toOpen, IProgressMonitor monitor)
        {
            // Only patch changes, local changes and change-set changes open a compare. Any other
            // artifact is ignored, and the method returns null in every case.
            if (toOpen is PatchChangeArtifact)
            {
                PatchChangeArtifact patchChange = toOpen as PatchChangeArtifact;

                var change = patchChange.change;

                // A patch change compares the file's after state with the local file, located by
                // the change's path hint.
                String path = change.PathHint;
                OpenOnChangeAndLocal(patchChange.patchArtifact.patch.RepositoryUrl, patchChange.cfa, change.VersionableItemId, change.AfterStateId, path, monitor);
            }
            else if (toOpen is LocalChangeArtifact)
            {
                LocalChangeArtifact localChange = toOpen as LocalChangeArtifact;

                var localChangeData = localChange.localChange;

                // The local path falls back in order: ResultingPath, then Path, then OriginalPath.
                // If all three are null, null is passed on as the path.
                String path = localChangeData.ResultingPath;
                if (path == null)
                {
                    path = localChangeData.Path;
                }
                if (path == null)
                {
                    path = localChangeData.OriginalPath;
                }

                OpenOnChangeAndLocal(localChange.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl, localChange.componentArtifact.workspaceArtifact.cfa, localChangeData.TargetVersionableItemId,
                    localChangeData.TargetVersionableStateId, path, monitor);
            }
            else if (toOpen is ChangeArtifact)
            {
                ChangeArtifact change = toOpen as ChangeArtifact;

                // A local compare is chosen only when four things hold: the change set is outgoing
                // and active, its component is loaded, and the change is not a move. In that case
                // the local file still reflects this change.
                if (change.changeSetArtifact.artifactStatus == ArtifactStatus.Outgoing
                        && change.changeSetArtifact.changeSet.IsActive
                        && change.changeSetArtifact.componentArtifact.component.Loaded
                        && !change.change.MoveType)
                {
                    // The last merge state, when present, replaces the before state as the base.
                    // This way a merged file is compared against what it became after the merge.
                    string beforeStateId = null;
                    if (change.change.LastMergeState == null)
                    {
                        beforeStateId = change.change.BeforeStateId;
                    }
                    else
                    {
                        beforeStateId = change.change.LastMergeState;
                    }

                    FilesystemClient fsc = FilesystemClient.DefaultInstance;

                    string repoUrl = change.changeSetArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                    // The sandbox is asked where this item is shared as a file. A null or empty
                    // answer falls back to the change's path hint.
                    string path = fsc.FindShareableInSandbox(
                            change.cfa,
                        repoUrl,
                            change.changeSetArtifact.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId,
                            change.changeSetArtifact.componentArtifact.component.ComponentItemId,
                            change.change.VersionableItemId,
                            "file",
                            null);

                    if (String.IsNullOrEmpty(path))
                    {
                        path = change.change.PathHint;
                    }

                    OpenOnChangeAndLocal(
                            repoUrl,
                            change.cfa,
                            change.change.VersionableItemId,
                            beforeStateId,
                        path,
                            monitor);
                }
                else
                {
                    // Every other change-set change is compared between its two repository states
                    // instead of against the disk.
                    OpenOnChangeSync(change.changeSetArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl, change.changeSetArtifact.componentArtifact.workspaceArtifact.cfa,
                        change.change, monitor);
                }
            }
            return null;
        }

        public static void OpenOnChangeSync(String repoUrl, String cfa, ChangeSyncDTO change, IProgressMonitor monitor)
        {
            // BeginWork allots 10 units: 2 go to obtaining the client and 8 go to the compare
            // request.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.OpenCompareEditor_progress, 10);
            try
            {
                ICompareRestClient iCompareRestClient = getCompareClient(cfa, new SubProgressMonitor(monitor, 2));

                ParmsShowItemCompare parms = new ParmsShowItemCompare();
                parms.repositoryUrl = repoUrl;
                parms.itemId = change.VersionableItemId;
                parms.versionableItemType = "file";
                // Same base rule as ToCompare: LastMergeState wins over BeforeStateId when it is
                // set.
                if (change.LastMergeState == null)
                    parms.beforeStateId = change.BeforeStateId;
                else
                    parms.beforeStateId = change.LastMergeState;
                parms.beforePathHint = change.PathHint;
                parms.afterStateId = change.AfterStateId;
                parms.afterPathHint = change.NewPathHint;

                // This is null unless Options exists and UseExternal is set, in which case the
                // built-in compare is used.
                parms.externalCompareTool = GetTwoWayRemoteCommandLine();
                parms.compareProperties = GetCompareProperties();

                //Update from the new state.   Saving here is always a good idea because the user may have cancelled in the compare editor. We don't know
                string ret = iCompareRestClient.postShowFileItemCompare(parms, new SubProgressMonitor(monitor, 8));
                // The service may return updated compare properties. These are saved only when
                // they are non-null and differ from the current ones.
                SetCompareProperties(ret);
            }
            finally
            {
                // Done runs in finally so progress completes even when the client lookup or the
                // request throws.
                monitor.Done();
            }
        }

        /// <summary>
        /// Open the compare editor on the after state and the current local contents
        /// </summary>
        /// <param name="repoUrl"></param>
        /// <param name="itemId"></param>
        /// <param name="monitor"></param>
        public static void OpenOnChangeAndLocal(String repoUrl, String cfa, String itemId, String stateId, String localPath, IProgressMonitor monitor)
        {
            // Defaults the item type to "file", so a file gets the two-way local external tool.
            OpenOnChangeAndLocal(repoUrl, cfa, itemId, stateId, localPath, "file", monitor);
        }

        public static void OpenOnChangeAndLocal(String repoUrl, String cfa, String itemId, String stateId, String localPath, String versionableItemType, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.OpenCompareEditor_progress, 10);
            try
            {
                ICompareRestClient iCompareRestClient = getCompareClient(cfa, new SubProgressMonitor(monitor, 2));

                ParmsShowLocalChangeCompare parms = new ParmsShowLocalChangeCompare();
                parms.repositoryUrl = repoUrl;
                parms.itemId = itemId;
                parms.stateId = stateId;
                // The same cfa value serves both to look up the service client and as the sandbox
                // path sent in the request.
                parms.sandboxPath = cfa;
                parms.path = localPath;
                parms.versionableItemType = versionableItemType;
                // versionableItemType must not be null, because Equals is called on it. Non-file
                // items never get an external tool.
                if (versionableItemType.Equals("file"))
                {
                    parms.externalCompareTool = GetTwoWayLocalCommandLine();
                }
                else { parms.externalCompareTool = null; }
                parms.compareProperties = GetCompareProperties();

                //Update from the new state.   Saving here is always a good idea because the user may have cancelled in the compare editor. We don't know
                string ret = iCompareRestClient.postShowLocalFileChangeCompare(parms, new SubProgressMonitor(monitor, 7));
                SetCompareProperties(ret);
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Open the compare editor on a change set
        /// </summary>
        /// <param name="repoUrl"></param>
        /// <param name="monitor"></param>
        public static void OpenOnChangeSet(String repoUrl, String cfa, ChangeDTO change, IProgressMonitor monitor)
        {
            // ChangeDTO has only one Path, so both sides of the compare use the same path hint.
            OpenOnRawChange(repoUrl, cfa, change.ItemId, change.BeforeStateId, change.Path,
                change.AfterStateId, change.Path, monitor);
        }


        /// <summary>
        /// Open the compare editor on a change set
        /// </summary>
        /// <param name="repoUrl"></param>
        /// <param name="monitor"></param>
        public static void OpenOnChangeSet(String repoUrl, String cfa, ChangeSyncDTO change, IProgressMonitor monitor)
        {
            // ChangeSyncDTO supplies separate old and new path hints, so a renamed file shows both
            // names. Unlike OpenOnChangeSync, this ignores LastMergeState.
            OpenOnRawChange(repoUrl, cfa, change.VersionableItemId, change.BeforeStateId, change.PathHint,
                change.AfterStateId, change.NewPathHint, monitor);
        }


        public static void OpenOnRawChange(String repoUrl, String cfa, String fileItemId, String beforeStateId, String beforePathHint,
            String afterStateId, String afterPathHint, IProgressMonitor monitor)
        {
            // Defaults the item type to "file".
            OpenOnRawChange(repoUrl, cfa, fileItemId, beforeStateId, beforePathHint,
                            afterStateId, afterPathHint, "file", monitor);
        }


        public static void OpenOnRawChange(String repoUrl, String cfa, String fileItemId, String beforeStateId, String beforePathHint,
            String afterStateId, String afterPathHint, String versionableItemType, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.OpenCompareEditor_progress, 10);
            try
            {
                ICompareRestClient iCompareRestClient = getCompareClient(cfa, new SubProgressMonitor(monitor, 2));

                ParmsShowItemCompare parms = new ParmsShowItemCompare();
                parms.repositoryUrl = repoUrl;
                parms.itemId = fileItemId;
                parms.versionableItemType = versionableItemType;
                parms.beforeStateId = beforeStateId;
                parms.beforePathHint = beforePathHint;
                parms.afterStateId = afterStateId;
                parms.afterPathHint = afterPathHint;
                // As with the local compare, only files get the external two-way tool. The remote
                // argument set is used here.
                if (versionableItemType.Equals("file"))
                {
                    parms.externalCompareTool = GetTwoWayRemoteCommandLine();
                }
                else { parms.externalCompareTool = null; }
                parms.compareProperties = GetCompareProperties();

                //Update from the new state.   Saving here is always a good idea because the user may have cancelled in the compare editor. We don't know
                string ret = iCompareRestClient.postShowFileItemCompare(parms, new SubProgressMonitor(monitor, 8));
                SetCompareProperties(ret);
            }
            finally
            {
                monitor.Done();
            }
        }


        /// <summary>
        /// Opens the merge view for a conflict.
        /// </summary>
        /// <param name="toOpen"></param>
        /// <param name="monitor"></param>
        public static String ToMerge(PendingChangesArtifact toOpen, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.OpenCompareEditor_progress, 10);
            try
            {
                // A non-conflict artifact returns null straight away, while finally still
                // completes the monitor.
                ConflictArtifact conflict = toOpen as ConflictArtifact;
                if (conflict == null)
                {
                    return null;
                }

                ICompareRestClient compareRestCLient = getCompareClient(conflict.componentArtifact.workspaceArtifact.cfa, new SubProgressMonitor(monitor, 2));

                ParmsSyncDescription parms = new ParmsSyncDescription();
                parms.id = conflict.conflict.Id;
                // The three-way tool also requires SupportsMerge, not just UseExternal.
                parms.externalCompareTool = GetThreeWayCommandLine();
                // The response is discarded, so a merge view never updates the saved compare
                // properties.
                compareRestCLient.postShowConflictCompare(parms, new SubProgressMonitor(monitor, 8));


                return null;
            }
            finally
            {
                monitor.Done();
            }
        }

        private static ICompareRestClient getCompareClient(String cfa, IProgressMonitor monitor)
        {
            // The service interface is resolved per sandbox, keyed by the cfa value.
            return FSServiceInterfaceManager.DefaultInstance.GetServiceInterface<ICompareRestClient>(cfa, monitor);
        }

        private static String GetTwoWayLocalCommandLine()
        {
            if (Options == null)
            {
                return null;
            }
            // Uses the TwoWayLocalArguments set for a local-versus-repository compare.
            return GetTwoWayCommandLine(Options.TwoWayLocalArguments);
        }

        private static String GetCompareProperties()
        {
            if (Options == null)
            {
                return null;
            }

            return Options.CompareProperties;
        }

        private static void SetCompareProperties(String newCompareProperties)
        {
            // The save happens only when something changed. For example, current "x=1" with
            // returned "x=1" skips the save, while returned "x=2" sets and saves it. A null return
            // never clears the stored value.
            if (Options != null && newCompareProperties != null && !newCompareProperties.Equals(GetCompareProperties()))
            {
                Options.CompareProperties = newCompareProperties;
                Options.Save();
            }
        }

        private static String GetTwoWayRemoteCommandLine()
        {
            if (Options == null)
            {
                return null;
            }
            // Uses the TwoWayRemoteArguments set for a compare of two repository states.
            return GetTwoWayCommandLine(Options.TwoWayRemoteArguments);
        }

        /// <summary>
        /// This returns null when Options is null or UseExternal is false. Otherwise both values
        /// are formatted into commandLine.
        /// </summary>
        private static String GetTwoWayCommandLine(string arguments)
        {
            if (Options != null)
            {
                if (!Options.UseExternal)
                {
                    return null;
                }
                else
                {
                    return String.Format(commandLine, Options.TwoWayExecutable, arguments);
                }
            }
            return null;
        }


        private static String GetThreeWayCommandLine()
        {
            if (Options != null)
            {
                if (!Options.UseExternal || !Options.SupportsMerge)
                {
                    return null;
                }
                else
                {
                    // The three-way tool has its own executable and arguments, separate from the
                    // two-way tool.
                    return String.Format(commandLine, Options.ThreeWayExecutable, Options.ThreeWayArguments);
                }
            }
            return null;
        }
    }
}
