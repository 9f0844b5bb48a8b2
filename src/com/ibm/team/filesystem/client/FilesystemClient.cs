/*
 * Maps between operating-system paths and sandbox-relative paths, and reports how resources in a
 * sandbox stand against their repository workspaces. All callers share one FilesystemClient built
 * in the static constructor. Most methods get an IFilesystemRestClient for a sandbox from
 * FSServiceInterfaceManager.DefaultInstance, send one request and read the first entry of the
 * result. Sync-status lookups read the resource's share properties, fetch a joined sync view and
 * walk its workspace, component, folder and change lists until a path or item id matches. Progress
 * monitors are begun with a work total, split among sub-monitors, and closed in finally blocks.
 */
using com.ibm.team.RTC.NET.diagnostic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.io;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.dtos;
using com.ibm.team.repository;
using com.ibm.team.scm.common.wrappers;
using com.ibm.team.filesystem.client.rest.parameters;

namespace com.ibm.team.filesystem.client {
    /// <summary>
    /// The client interface into Source Control's file system integration,
    /// which implements Jazz SCM's SCM file system component sharing
    /// functionality. 
    /// <para>
    /// The client interface allows callers to synchronously call a set
    /// of methods to perform a variety of file system-related operations,
    /// such as sharing or unsharing files, examining the sync status of
    /// a file, etc.
    /// 
    /// </para>
    /// </summary>
    public partial class FilesystemClient {

        /** Private commands */
        private const string ADD_COMPONENT = "addComponent";
        private const string REPLACE_COMPONENT = "replaceComponent";
        private const string REMOVE_COMPONENT = "removeComponent";
        /// <summary>
        /// Data type referring to Workspaces
        /// </summary>
        private const string WORKSPACE = "workspace";
        /// <summary>
        /// Data type referring to Baselines
        /// </summary>
        private const string BASELINE = "baseline";

        /// <summary>
        /// The single shared client. It is set once in the static constructor and returned by
        /// DefaultInstance, so every caller also shares the CurrentSandbox value stored on it.
        /// </summary>
        private static readonly FilesystemClient instance;

        /// <summary>
        /// The context type for project areas
        /// </summary>
        public static string PROJECT_AREA = "ProjectArea";
        /// <summary>
        /// The context type for team areas
        /// </summary>
        public static string TEAM_AREA = "TeamArea";
        /// <summary>
        /// The context type for contributors
        /// </summary>
        public static string CONTRIBUTOR = "Contributor";

        static FilesystemClient()
        {
            // A static constructor runs once, before the type is first used, so instance is
            // already assigned whenever DefaultInstance is read.
            instance = new FilesystemClient();
        }

        /// <summary>
        /// Gets the default FilesystemClient instance.
        /// </summary>
        public static FilesystemClient DefaultInstance
        {
            // Always returns the same object; the private constructor means no other instance can
            // be created from outside the class.
            get { return instance; }
        }

        /// <summary>
        /// Private constructor.
        /// </summary>
        FilesystemClient() {
            // Defeat instantiation
        }

        /// <summary>
        /// Sets the system-wide file system path.
        /// </summary>
        /// <param name="copyFileArea"> the file system path </param>
        /// <param name="monitor"> the progress monitor </param>
        public void SetSandboxPath(string copyFileArea, IProgressMonitor monitor)
        {
            // The total of 15 units is split into 1 before the work, 5 for getting the REST
            // client, 5 for the listening toggle and 1 in the finally block.
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                    string.Format(FilesystemClientResources.FilesystemClient_operation_set_file_system_path, copyFileArea), 15);
            try
            {
                monitor.Worked(1);
                // The returned client is not kept here; the call runs before sandbox listening is
                // switched on or off.
                FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, new SubProgressMonitor(monitor, 5));

                // The current SCM preference picks the branch, so exactly one of
                // EnableSandboxListening or DisableSandboxListening runs on each call. Calling
                // again after the preference changes applies the new setting.
                if (FilesystemClientEnvironment.CurrentScmPreferences.ShouldEnableSandboxListening())
                {
                    EnableSandboxListening(new SubProgressMonitor(monitor, 5));
                }
                else
                {
                    DisableSandboxListening(new SubProgressMonitor(monitor, 5));
                }
            }
            finally
            {
                // Runs even if a call above throws, so Done is always reached and the monitor is
                // closed.
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Gets the file system path in which copied files are stored.
        /// </summary>
        /// <param name="copyFileArea"> the file system path </param>
        /// <param name="osPath"> the os path of the workspace </param>
        /// <param name="monitor"> the progress monitor </param>
        /// <returns> the corresponding SCM file system path, or <code>null</code> if there
        ///         is no corresponding SCM file system path </returns>
        public string GetSandboxPath(string copyFileArea, string osPath, IProgressMonitor monitor)
        {
            String[] segments;
            // The segments from the private overload are discarded; callers get only the joined
            // path string, or null.
            return GetSandboxPath(copyFileArea, osPath, out segments, monitor);
        }

        /// <summary>
        /// Gets the file system path in which copied files are stored.
        /// </summary>
        /// <param name="copyFileArea"> the file system path </param>
        /// <param name="osPath"> the os path of the workspace </param>
        /// <param name="segments"> the segments of the SCM path in the FS </param>
        /// <param name="monitor"> the progress monitor </param>
        /// <returns> relative path for the given file path </returns>
        private string GetSandboxPath(string copyFileArea, string osPath, out String[] segments, IProgressMonitor monitor)
        {
            // get the right paths
            segments = null;
            // The 10 units are split into 1 before the work, 5 for getting the client, 3 for the
            // path request and 1 in the finally block, which adds up to the full total.
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                    FilesystemClientResources.FilesystemClient_operation_eval_relative_path, 10);
            try
            {
                monitor.Worked(1);

                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea,
                        new SubProgressMonitor(monitor, 5));

                ParmsSandboxPaths parms = new ParmsSandboxPaths();
                // Only one path is resolved per call, which is why only Paths[0] is read below.
                parms.pathsToResolve = new String[] { osPath };

                com.ibm.team.filesystem.rest.client.resource.SandboxPathsResultDTO result = filesystemClient.getSandboxPaths(parms, new SubProgressMonitor(monitor, 3));

                // Every level of the result may be null. Any gap, including an empty Paths array
                // or a missing RelativePath, falls through to return null.
                if (result != null &&
                    result.Paths != null &&
                    result.Paths.Length > 0 &&
                    result.Paths[0] != null &&
                    result.Paths[0].RelativePath != null)
                {
                    com.ibm.team.filesystem.rest.client.core.PathDTO pathDTO = result.Paths[0].RelativePath;
                    // segments is set only on this success branch; on the null branch it keeps the
                    // null assigned at the top of the method.
                    segments = pathDTO.Segments;
                    // The returned string is built from the DTO by PathUtil.GetResourcePath.
                    return PathUtil.GetResourcePath(pathDTO);
                }

                return null;
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Gets the file system path in which copied files are stored.
        /// </summary>
        /// <param name="copyFileArea"> the file system path </param>
        /// <param name="workspacePath"> the SCM workspace path </param>
        /// <param name="monitor"> the progress monitor </param>
        /// <returns> the corresponding OS file system path, or <code>null</code> if there
        ///         is no corresponding OS file system path </returns>
        public String GetOSPath(String copyFileArea, String workspacePath, IProgressMonitor monitor)
        {
            // One unit in total; the work below is string handling only, with no service call.
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                    FilesystemClientResources.FilesystemClient_operation_eval_file_system_path, 1);
            try
            {
                // On Windows this turns forward slashes into backslashes before the join, e.g.
                // proj/src/a.cs becomes proj\src\a.cs and is then combined with the sandbox root.
                // Where both separator characters are '/', the string is unchanged.
                workspacePath = workspacePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                return ResilientPath.Combine(copyFileArea, workspacePath);
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Plain storage with no validation. None of the methods in this class read it, so setting
        /// it does not change how they resolve paths.
        /// </summary>
        private string currentSandbox;
        /// <summary>
        /// Gets and sets the currently open sandbox/copyFileArea. Currently used for operations which 
        /// are invoked without an Eclipse wizard.
        /// </summary>
        public string CurrentSandbox
        {
            set { this.currentSandbox = value; }
            get { return this.currentSandbox; }
        }

        /// <summary>
        /// Gets the file system path in which copied files are stored corresponding
        /// to the specified file system path.
        /// </summary>
        /// <param name="filePath"> the file system path </param>
        /// <returns> the corresponding file system path, or <code>null</code> if there
        ///         is no corresponding file system path </returns>
        public string GetCopyFileArea(string filePath)
        {
            try
            {
                // No sandbox path is passed to get the client, because the sandbox is the thing
                // being looked up for filePath.
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                        new NullProgressMonitor());

                ParmsSandboxPaths parms = new ParmsSandboxPaths();
                parms.pathsToResolve = new String[] { filePath };
                // Also allows sandboxes that are not registered to be reported, so a file inside
                // such a sandbox can still be resolved by the service.
                parms.includeNonRegisteredSandboxes = true;

                com.ibm.team.filesystem.rest.client.resource.SandboxPathsResultDTO result = filesystemClient.getSandboxPaths(parms, new NullProgressMonitor());

                // A null anywhere in the chain means the service named no sandbox, and the disk
                // scan is used instead.
                if (result != null &&
                    result.Paths != null &&
                    result.Paths.Length > 0 &&
                    result.Paths[0] != null &&
                    result.Paths[0].SandboxPath != null)
                {
                    // The service's answer is used as is; the disk scan is not run when the
                    // service names a sandbox.
                    return result.Paths[0].SandboxPath;
                }
                else                
                    return GetCopyFileAreaLocally(filePath);
            }
            catch (Exception) { }

            // Reached only when the service call threw. Every exception is swallowed, so this
            // method never fails because of the service and always ends with the disk scan.
            return GetCopyFileAreaLocally(filePath);
        }

        /// <summary>
        /// Walks up through the ancestors given by ResilientPath.GetDirectoryName and returns the
        /// first one that has a .jazz3, .jazz4 or .jazz5 subfolder, or null. For C:\sb\proj\a.cs,
        /// assuming one level is removed per call, it checks C:\sb\proj and then C:\sb; if C:\sb
        /// holds .jazz5, the result is C:\sb.
        /// </summary>
        public String GetCopyFileAreaLocally(string filePath)
        {
            try
            {
                string p = filePath;
                // The loop ends either with a break on a match, leaving p non-null, or when
                // GetDirectoryName yields null above the top level; the check below tells the two
                // cases apart.
                while ((p = ResilientPath.GetDirectoryName(p)) != null)
                {
                    // Directory.GetDirectories with a name as the search pattern lists only
                    // matching immediate children. It throws for a directory that does not exist
                    // or cannot be read, and that exception lands in the catch.
                    if ((Directory.GetDirectories(p, ".jazz3").Length > 0) ||
                        (Directory.GetDirectories(p, ".jazz4").Length > 0) ||
                        (Directory.GetDirectories(p, ".jazz5").Length > 0))
                        break;
                }
                if (p != null)
                    return p;
            }
            catch (Exception e)
            {
                // Failures are logged as warnings and not rethrown; the caller receives null.
                RTCTrace.Msg(TraceLevel.Warning, "Path is invalid, there is no opened solution under Jazz Source Control.");
                RTCTrace.Msg(TraceLevel.Warning, e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Gets the path of the specified file system path relative to the
        /// given file system path in which copied files are stored.
        /// </summary>
        /// <param name="path"> the file system path </param>
        /// <param name="assumedCFA"> the file system path in which copied files are stored </param>
        /// <returns> the corresponding relative path </returns> 
        public string GetRelativePath(string path, string assumedCFA)
        {
            // ResilientPath computes the path relative to assumedCFA, and the separators are then
            // turned into forward slashes. GetSyncStatus compares this slash form against Path and
            // PathHint values in the sync view.
            string relative = ResilientPath.GetRelativePath(path, assumedCFA);
            return relative.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Gets the path of the specified file system path relative to the
        /// file system path in which copied files are stored.
        /// </summary>
        /// <param name="path"> the file system path </param>
        /// <returns> the corresponding relative path </returns>
        public string GetRelativePath(string path)
        {
            // Resolves the sandbox first through GetCopyFileArea, which may ask the service and
            // then scan the disk. If neither finds a sandbox, null is passed as the base.
            return GetRelativePath(path, GetCopyFileArea(path));
        }

        /// <summary>
        /// Gets the sync status for the specified resource contained in the file
        /// system sandbox identified by the given copy file area.
        /// </summary>
        /// <param name="copyFileArea"> the copy file area </param>
        /// <param name="resourcePath"> the path to the resource </param>
        /// <returns> the SyncStatus, or <code>null</code> if the resource is not shared </returns>
        public SyncStatus? GetSyncStatus(string copyFileArea, string resourcePath, IProgressMonitor monitor)
        {
            // The 10 units are split into 1 before the work, 8 for the detailed lookup and 1 after
            // it.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.GET_LATEST_STATUS, 10);
            try
            {
                monitor.Worked(1);
                Object syncDTO;
                // Delegates to the overload with an out DTO, then drops the DTO and returns only
                // the status.
                return GetSyncStatus(copyFileArea, resourcePath, out syncDTO, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Gets the sync status for the specified resource contained in the file
        /// system sandbox identified by the given copy file area.
        /// </summary>
        /// <param name="copyFileArea"> the copy file area </param>
        /// <param name="resourcePath"> the path to the resource </param>
        /// <param name="syncDTO"> out param of the SyncDTO for the resource </param>
        /// <returns> the SyncStatus, or <code>null</code> if the resource is not shared </returns>
        public SyncStatus? GetSyncStatus(string copyFileArea, string resourcePath, out Object syncDTO, IProgressMonitor monitor)
        {
            // The 10 units go 5 to resource properties and 5 to the sync view. When the resource
            // is not shared, the second 5 are reported directly.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.GET_LATEST_STATUS, 10);
            syncDTO = null;
            try
            {
                // Relative paths are anchored at the sandbox root and rooted ones are normalized,
                // so both reach the properties lookup as full paths.
                if (ResilientPath.IsPathRooted(resourcePath) == false)
                {
                    resourcePath = ResilientPath.Combine(copyFileArea, resourcePath);
                }
                else
                {
                    resourcePath = ResilientPath.GetResilientPath(resourcePath);
                }
                // Exceptions from this call are not caught in this method; they reach the caller
                // after the finally block closes the monitor.
                com.ibm.team.filesystem.rest.client.resource.ResourcePropertiesDTO resourceProperties =
                        GetResourceProperties(copyFileArea, resourcePath, new SubProgressMonitor(monitor, 5));

                // Unshared resources skip the sync view entirely and end with a null result.
                if (resourceProperties.Shared)
                {
                    com.ibm.team.filesystem.rest.client.sync.SyncViewDTO view;
                    try
                    {
                        // The matches below compare against this string, so a rooted path is made
                        // relative to the sandbox with forward slashes. For example,
                        // C:\sb\proj\a.cs with sandbox C:\sb is meant to become proj/a.cs.
                        String path = ResilientPath.IsPathRooted(resourcePath) == true ? GetRelativePath(resourcePath, copyFileArea) : resourcePath;

                        // Fetches the joined view for the whole sandbox; the loops below narrow it
                        // to the resource's share.
                        view = GetJoinSyncView(copyFileArea, new SubProgressMonitor(monitor, 5));

                        if (view.Workspaces != null)
                        {
                            // All listed workspaces are scanned, but only those whose id equals
                            // the share's context id are searched further. Their components are
                            // then filtered by the share's component id.
                            foreach (com.ibm.team.filesystem.rest.client.sync.WorkspaceSyncDTO wsSync in view.Workspaces)
                            {
                                if (wsSync.WorkspaceItemId == resourceProperties.Share.ContextItemId &&
                                        wsSync.Components != null)
                                {
                                    foreach (com.ibm.team.filesystem.rest.client.sync.ComponentSyncDTO comp in wsSync.Components)
                                    {
                                        if (comp.ComponentItemId == resourceProperties.Share.ComponentItemId)
                                        {
                                            // First match wins, in this order: unresolved local
                                            // change, then conflict, then outgoing, then incoming.
                                            // Local changes and conflicts are checked folder by
                                            // folder, so a conflict in an earlier unresolved
                                            // folder wins over a local change in a later one.
                                            if (comp.Unresolved != null)
                                            {
                                                foreach (com.ibm.team.filesystem.rest.client.sync.UnresolvedFolderSyncDTO unresolved in comp.Unresolved)
                                                {
                                                    if (unresolved.LocalChanges != null)
                                                    {
                                                        foreach (com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO unresolvedChange in unresolved.LocalChanges)
                                                        {
                                                            // Local changes match on Path, while conflicts and
                                                            // change-set entries match on PathHint. String == is
                                                            // an exact, case-sensitive comparison.
                                                            if (unresolvedChange.Path == path)
                                                            {
                                                                syncDTO = unresolvedChange;
                                                                return SyncStatus.Unresolved;
                                                            }
                                                        }
                                                    }
                                                    if (unresolved.Conflicts != null)
                                                    {
                                                        foreach (com.ibm.team.filesystem.rest.client.sync.ConflictSyncDTO conflict in unresolved.Conflicts)
                                                        {
                                                            if (conflict.PathHint == path)
                                                            {
                                                                syncDTO = conflict;
                                                                return SyncStatus.Conflict;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Outgoing change sets are checked before incoming
                                            // ones, so a path that appears in both reports
                                            // Outgoing.
                                            if (comp.OutgoingChangeSetsAfterBasis != null)
                                            {
                                                foreach (com.ibm.team.filesystem.rest.client.sync.ChangeSetSyncDTO changeSet in comp.OutgoingChangeSetsAfterBasis)
                                                {
                                                    if (changeSet.Changes != null)
                                                    {
                                                        foreach (com.ibm.team.filesystem.rest.client.sync.ChangeFolderSyncDTO changeFolder in changeSet.Changes)
                                                        {
                                                            if (changeFolder.Changes != null)
                                                            {
                                                                foreach (com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO change in changeFolder.Changes)
                                                                {
                                                                    if (change.PathHint == path)
                                                                    {
                                                                        syncDTO = change;
                                                                        return SyncStatus.Outgoing;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Incoming is checked last. A path with no entry in
                                            // any of the four lists falls out of all the loops and
                                            // reaches the final return null.
                                            if (comp.IncomingChangeSetsAfterBasis != null)
                                            {
                                                foreach (com.ibm.team.filesystem.rest.client.sync.ChangeSetSyncDTO changeSet in comp.IncomingChangeSetsAfterBasis)
                                                {
                                                    if (changeSet.Changes != null)
                                                    {
                                                        foreach (com.ibm.team.filesystem.rest.client.sync.ChangeFolderSyncDTO changeFolder in changeSet.Changes)
                                                        {
                                                            if (changeFolder.Changes != null)
                                                            {
                                                                foreach (com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO change in changeFolder.Changes)
                                                                {
                                                                    if (change.PathHint == path)
                                                                    {
                                                                        syncDTO = change;
                                                                        return SyncStatus.Incoming;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (TeamRepositoryException e)
                    {
                        // Only a TeamRepositoryException from the sync-view step is absorbed here.
                        // It is logged, and the method then returns null as if nothing matched.
                        RTCTrace.Msg(TraceLevel.Warning, "Exception occured while getting syncview: \n");
                        RTCTrace.Msg(TraceLevel.Warning, e.ToString());
                    }
                }
                else
                {
                    // Accounts for the 5 units the skipped sync-view lookup would have used, so
                    // the monitor still reaches its total of 10.
                    monitor.Worked(5);
                }
            }
            finally
            {
                monitor.Done();
            }

            // Null covers three cases: the resource is not shared, no entry matched, or a
            // repository error occurred while reading the sync view.
            return null;
        }

        /// <summary>
        /// Gets the sync status for the specified resource contained in the file
        /// system sandbox identified by the given copy file area.
        /// </summary>
        /// <param name="copyFileArea"> the copy file area </param>
        /// <param name="resourcePath"> the path to the resource </param>
        /// <param name="syncDTO"> out param of the SyncDTO for the resource </param>
        /// <returns> the SyncStatus, or <code>null</code> if the resource is not shared </returns>
        public SyncStatus? GetSyncStatus(string copyFileArea, string resourcePath, out Object syncDTO, out Object folderSyncDTO, out Object changeSetSyncDTO, out Object componentSyncDTO, out Object workspaceSyncDTO, IProgressMonitor monitor)
        {
            // Runs the same search as the overload above, but also returns the DTOs that enclose
            // the match. All the out values start as null, so every return path leaves them
            // assigned.
            syncDTO = folderSyncDTO = changeSetSyncDTO = componentSyncDTO = workspaceSyncDTO = null;
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.GET_LATEST_STATUS, 10);
            try
            {
                if (ResilientPath.IsPathRooted(resourcePath) == false)
                {
                    resourcePath = ResilientPath.Combine(copyFileArea, resourcePath);
                }
                else
                {
                    resourcePath = ResilientPath.GetResilientPath(resourcePath);
                }
                com.ibm.team.filesystem.rest.client.resource.ResourcePropertiesDTO resourceProperties =
                        GetResourceProperties(copyFileArea, resourcePath, new SubProgressMonitor(monitor, 5));

                if (resourceProperties.Shared)
                {
                    com.ibm.team.filesystem.rest.client.sync.SyncViewDTO view;
                    try
                    {
                        String path = ResilientPath.IsPathRooted(resourcePath) == true ? GetRelativePath(resourcePath, copyFileArea) : resourcePath;

                        view = GetJoinSyncView(copyFileArea, new SubProgressMonitor(monitor, 5));

                        // Filtering and matching are the same as in the overload above: the
                        // workspace must match the share's context id and the component must match
                        // the share's component id.
                        if (view.Workspaces != null)
                        {
                            foreach (com.ibm.team.filesystem.rest.client.sync.WorkspaceSyncDTO wsSync in view.Workspaces)
                            {
                                if (wsSync.WorkspaceItemId == resourceProperties.Share.ContextItemId &&
                                        wsSync.Components != null)
                                {
                                    foreach (com.ibm.team.filesystem.rest.client.sync.ComponentSyncDTO comp in wsSync.Components)
                                    {
                                        if (comp.ComponentItemId == resourceProperties.Share.ComponentItemId)
                                        {
                                            if (comp.Unresolved != null)
                                            {
                                                foreach (com.ibm.team.filesystem.rest.client.sync.UnresolvedFolderSyncDTO unresolved in comp.Unresolved)
                                                {
                                                    if (unresolved.LocalChanges != null)
                                                    {
                                                        foreach (com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO unresolvedChange in unresolved.LocalChanges)
                                                        {
                                                            if (unresolvedChange.Path == path)
                                                            {
                                                                syncDTO = unresolvedChange;
                                                                folderSyncDTO = unresolved;
                                                                // Unresolved entries are not inside a change set, so
                                                                // changeSetSyncDTO stays null for Unresolved and
                                                                // Conflict results.
                                                                changeSetSyncDTO = null;
                                                                componentSyncDTO = comp;
                                                                workspaceSyncDTO = wsSync;
                                                                return SyncStatus.Unresolved;
                                                            }
                                                        }
                                                    }
                                                    if (unresolved.Conflicts != null)
                                                    {
                                                        foreach (com.ibm.team.filesystem.rest.client.sync.ConflictSyncDTO conflict in unresolved.Conflicts)
                                                        {
                                                            if (conflict.PathHint == path)
                                                            {
                                                                syncDTO = conflict;
                                                                folderSyncDTO = unresolved;
                                                                changeSetSyncDTO = null;
                                                                componentSyncDTO = comp;
                                                                workspaceSyncDTO = wsSync;
                                                                return SyncStatus.Conflict;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // The order of precedence is unchanged: unresolved,
                                            // conflict, outgoing, incoming.
                                            if (comp.OutgoingChangeSetsAfterBasis != null)
                                            {
                                                foreach (com.ibm.team.filesystem.rest.client.sync.ChangeSetSyncDTO changeSet in comp.OutgoingChangeSetsAfterBasis)
                                                {
                                                    if (changeSet.Changes != null)
                                                    {
                                                        foreach (com.ibm.team.filesystem.rest.client.sync.ChangeFolderSyncDTO changeFolder in changeSet.Changes)
                                                        {
                                                            if (changeFolder.Changes != null)
                                                            {
                                                                foreach (com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO change in changeFolder.Changes)
                                                                {
                                                                    if (change.PathHint == path)
                                                                    {
                                                                        syncDTO = change;
                                                                        // For a change-set match, every level is returned:
                                                                        // the change, its folder, its change set, its
                                                                        // component and its workspace.
                                                                        folderSyncDTO = changeFolder;
                                                                        changeSetSyncDTO = changeSet;
                                                                        componentSyncDTO = comp;
                                                                        workspaceSyncDTO = wsSync;
                                                                        return SyncStatus.Outgoing;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            if (comp.IncomingChangeSetsAfterBasis != null)
                                            {
                                                foreach (com.ibm.team.filesystem.rest.client.sync.ChangeSetSyncDTO changeSet in comp.IncomingChangeSetsAfterBasis)
                                                {
                                                    if (changeSet.Changes != null)
                                                    {
                                                        foreach (com.ibm.team.filesystem.rest.client.sync.ChangeFolderSyncDTO changeFolder in changeSet.Changes)
                                                        {
                                                            if (changeFolder.Changes != null)
                                                            {
                                                                foreach (com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO change in changeFolder.Changes)
                                                                {
                                                                    if (change.PathHint == path)
                                                                    {
                                                                        syncDTO = change;
                                                                        folderSyncDTO = changeFolder;
                                                                        changeSetSyncDTO = changeSet;
                                                                        componentSyncDTO = comp;
                                                                        workspaceSyncDTO = wsSync;
                                                                        return SyncStatus.Incoming;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (TeamRepositoryException e)
                    {
                        RTCTrace.Msg(TraceLevel.Warning, "Exception occured while getting syncview: \n");
                        RTCTrace.Msg(TraceLevel.Warning, e.ToString());
                    }
                }
                else
                {
                    monitor.Worked(5);
                }
            }
            finally
            {
                monitor.Done();
            }

            return null;
        }

        /// <summary>
        /// Gets the file system sync status for the specified file system sandbox.
        /// </summary>
        /// <param name="copyFileArea"> the file system sandbox </param>
        /// <returns> the sync status. </returns>
        public com.ibm.team.filesystem.rest.client.sync.SyncStatusDTO GetSyncStatusForSandbox(string copyFileArea)
        {
            // Null is passed as the monitor to both calls, and this method has no local fallback;
            // errors from the service reach the caller.
            IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance
                    .GetFilesystemRestClient(copyFileArea, null);

            return filesystemClient.getSyncStatus(null);
        }

        /// <summary>
        /// Checks every workspace that SyncCache reports as loaded and collects the component names
        /// of its out-of-sync shares. It does not stop at the first hit, so the list covers all
        /// workspaces, and a name can appear twice if two workspaces report the same component
        /// name. Returns true if any workspace had at least one out-of-sync share.
        /// </summary>
        public bool AreThereOutofSyncWorkspaces(out List<String> outOfSyncComponentNames, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                    FilesystemClientResources.FilesystemClient_operation_checking_outofsync_workspaces, 15);

            try
            {
                outOfSyncComponentNames = new List<String>();
                List<WorkspaceWrapper> workspaceWrappers = SyncCache.Instance.GetLoadedWorkspaces();
                monitor.Worked(2);
                // Claims one unit of the parent for each loaded workspace, and each
                // GetOutOfSyncItems call uses one of them. With 3 workspaces, the units reported
                // are 2, then 3, then 1.
                IProgressMonitor subMonitor = new SubProgressMonitor(monitor, workspaceWrappers.Count);
                bool outOfSync = false;
                foreach (WorkspaceWrapper w in workspaceWrappers)
                {
                    // Each workspace is queried by its repository URL and item id; the remaining
                    // two arguments are passed as null and false.
                    com.ibm.team.filesystem.rest.client.sync.VerifyInSyncResultDTO result = DefaultInstance.GetOutOfSyncItems(w.RepositoryURL, w.ItemId, null, false, new SubProgressMonitor(subMonitor, 1));
                    // A null or empty OutOfSyncShares means this workspace adds nothing to the
                    // list and does not set the result to true.
                    if (result.OutOfSyncShares != null && result.OutOfSyncShares.Length > 0)
                    {
                        foreach (com.ibm.team.filesystem.rest.client.core.ShareDTO share in result.OutOfSyncShares)
                        {
                            outOfSyncComponentNames.Add(share.ComponentName);
                        }
                        outOfSync = true;
                    }
                }
                return outOfSync;
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Examine the sync view and resolve an items previous state id.  
        /// This is useful for getting a handle on the local state of a 
        /// conflict. If the item is not found, returns <code>false</code>.
        /// </summary>
        /// <param name="itemId"> the item id of a compare handler input </param>
        /// <param name="stateId"> the state id of the content to be compared or deleted </param>
        /// <returns> whether the item was found </returns>
        public bool GetPreviousStateId(string itemId, out String stateId)
        {
            // Reads only the cached sync view and makes no service call, so the answer is only as
            // current as SyncCache.
            stateId = null;

            com.ibm.team.filesystem.rest.client.sync.SyncViewDTO view = SyncCache.Instance.GetSyncView();

            // A cache with no workspaces cannot match any item.
            if (view.Workspaces == null)
                return false;

            foreach (com.ibm.team.filesystem.rest.client.sync.WorkspaceSyncDTO wsSync in view.Workspaces)
            {
                if (wsSync.Components == null)
                    continue;

                foreach (com.ibm.team.filesystem.rest.client.sync.ComponentSyncDTO comp in wsSync.Components)
                {
                    // Components that are not loaded are skipped, in this pass and in the second
                    // pass.
                    if (!comp.Loaded)
                        continue;

                    if (comp.Unresolved != null)
                    {
                        foreach (com.ibm.team.filesystem.rest.client.sync.UnresolvedFolderSyncDTO unresolved in comp.Unresolved)
                        {
                            if (unresolved.LocalChanges != null)
                            {
                                foreach (com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO unresolvedChange in unresolved.LocalChanges)
                                {
                                    // First pass: unresolved local changes, matched on the target
                                    // item id. The state id returned comes from the same entry.
                                    if (unresolvedChange.TargetVersionableItemId == itemId)
                                    {
                                        stateId = unresolvedChange.TargetVersionableStateId;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The second pass runs only if the first found nothing in any workspace, so a local
            // change wins over an outgoing change to the same item.
            if (view.Workspaces == null)
                return false;

            foreach (com.ibm.team.filesystem.rest.client.sync.WorkspaceSyncDTO wsSync in view.Workspaces)
            {
                if (wsSync.Components == null)
                    continue;

                foreach (com.ibm.team.filesystem.rest.client.sync.ComponentSyncDTO comp in wsSync.Components)
                {
                    if (!comp.Loaded)
                        continue;

                    if (comp.OutgoingChangeSetsAfterBasis != null)
                    {
                        foreach (com.ibm.team.filesystem.rest.client.sync.ChangeSetSyncDTO changeSet in comp.OutgoingChangeSetsAfterBasis)
                        {
                            if (changeSet.Changes != null)
                            {
                                foreach (com.ibm.team.filesystem.rest.client.sync.ChangeFolderSyncDTO changeFolder in changeSet.Changes)
                                {
                                    if (changeFolder.Changes != null)
                                    {
                                        foreach (com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO change in changeFolder.Changes)
                                        {
                                            if (change.VersionableItemId == itemId)
                                            {
                                                // Uses the last merge state when it is set and the
                                                // before state otherwise, e.g. a change with
                                                // LastMergeState null and BeforeStateId s1 yields
                                                // s1. Incoming change sets are not searched.
                                                stateId = change.LastMergeState ?? change.BeforeStateId;
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached when neither pass matched; stateId keeps the null assigned at the start.
            return false;
        }

        /// <summary>
        /// Uses an exact type match via GetType, so only these three DTO types are recognized;
        /// subclasses and other objects, such as an UnresolvedFolderSyncDTO, give false. The
        /// argument must not be null, because GetType is called on it. String.Equals is ordinal and
        /// case-sensitive, and a null item type yields false.
        /// </summary>
        public static bool IsFile(Object syncDTO)
        {
            if (syncDTO.GetType() == typeof(com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO))
            {
                com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO change = syncDTO as com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO;
                return String.Equals(change.VersionableItemType, "file");
            }
            else if (syncDTO.GetType() == typeof(com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO))
            {
                com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO localChange = syncDTO as com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO;
                return String.Equals(localChange.VersionableItemType, "file");
            }
            else if (syncDTO.GetType() == typeof(com.ibm.team.filesystem.rest.client.sync.ConflictSyncDTO))
            {
                com.ibm.team.filesystem.rest.client.sync.ConflictSyncDTO conflict = syncDTO as com.ibm.team.filesystem.rest.client.sync.ConflictSyncDTO;
                return String.Equals(conflict.VersionableItemType, "file");
            }
            return false;
        }

        /// <summary>
        /// Same dispatch as IsFile, but checks for the symbolic_link item type.
        /// </summary>
        public static bool IsSymLink(Object syncDTO)
        {
            if (syncDTO.GetType() == typeof(com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO))
            {
                com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO change = syncDTO as com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO;
                return String.Equals(change.VersionableItemType, "symbolic_link");
            }
            else if (syncDTO.GetType() == typeof(com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO))
            {
                com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO localChange = syncDTO as com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO;
                return String.Equals(localChange.VersionableItemType, "symbolic_link");
            }
            else if (syncDTO.GetType() == typeof(com.ibm.team.filesystem.rest.client.sync.ConflictSyncDTO))
            {
                com.ibm.team.filesystem.rest.client.sync.ConflictSyncDTO conflict = syncDTO as com.ibm.team.filesystem.rest.client.sync.ConflictSyncDTO;
                return String.Equals(conflict.VersionableItemType, "symbolic_link");
            }
            return false;
        }

        /// <summary>
        /// Same dispatch as IsFile, but checks for the folder item type.
        /// </summary>
        public static bool IsFolder(Object syncDTO)
        {
            if (syncDTO.GetType() == typeof(com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO))
            {
                com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO change = syncDTO as com.ibm.team.filesystem.rest.client.sync.ChangeSyncDTO;
                return String.Equals(change.VersionableItemType, "folder");
            }
            else if (syncDTO.GetType() == typeof(com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO))
            {
                com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO localChange = syncDTO as com.ibm.team.filesystem.rest.client.sync.LocalChangeSyncDTO;
                return String.Equals(localChange.VersionableItemType, "folder");
            }
            else if (syncDTO.GetType() == typeof(com.ibm.team.filesystem.rest.client.sync.ConflictSyncDTO))
            {
                com.ibm.team.filesystem.rest.client.sync.ConflictSyncDTO conflict = syncDTO as com.ibm.team.filesystem.rest.client.sync.ConflictSyncDTO;
                return String.Equals(conflict.VersionableItemType, "folder");
            }
            return false;
        }

        public static bool IsFileOrFolder(Object syncDTO)
        {
            // A symbolic link counts as neither a file nor a folder, so it yields false here.
            return IsFile(syncDTO) || IsFolder(syncDTO);
        }

        /// <summary>
        /// Sends the auto-merge parameters to the service for sandbox cfa and returns its result.
        /// Of the 10 units, 2 cover getting the client and 8 cover the request. Exceptions reach
        /// the caller after Done runs.
        /// </summary>
        public com.ibm.team.filesystem.rest.client.conflict.ResolveAutoMergeResultDTO AutoResolve(String cfa, ParmsAutoMerge parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                    FilesystemClientResources.FilesystemClient_operation_auto_resolve, 10);

            try
            {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance
                        .GetFilesystemRestClient(
                                cfa, new SubProgressMonitor(monitor, 2));

                return filesystemClient.postAutoResolve(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Same shape as AutoResolve: it gets the client for cfa with 2 units, then spends 8 on a
        /// get request built from the resolve-with-proposed parameters and returns the evaluation
        /// DTO.
        /// </summary>
        public com.ibm.team.filesystem.rest.client.conflict.ResolveWithProposedEvaluationDTO EvaluateResolveWithProposed(String cfa, ParmsResolveWithProposed parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                    FilesystemClientResources.FilesystemClient_operation_resolve_with_proposed, 10);

            try
            {
                IFilesystemRestClient filesystemClient = FSServiceInterfaceManager.DefaultInstance
                        .GetFilesystemRestClient(
                                cfa, new SubProgressMonitor(monitor, 2));

                return filesystemClient.getResolveWithProposed(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
