using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.ibm.team.filesystem.client.registry;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.common;
using com.ibm.team.filesystem.common.wrappers;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.foundation.core;
using com.ibm.team.foundation.core.io;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.dtos;
using com.ibm.team.repository.client;
using com.ibm.team.repository.common;
using System.Diagnostics;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.client
{
    /// <summary>
    /// Static path and sandbox helpers, most of which work against FilesystemClient's current
    /// sandbox.
    /// </summary>
    public class SandboxUtil
    {
        private const String VERSIONABLE_TYPE_SYMLINK_VALUE = "symbolic_link";
        private const String JAZZ_DIR_PREFIX = ".jazz";
        private const String METADATA_DIR_PREFIX = ".metadata";

        public static void CloseFileAreas(IProgressMonitor monitor, String dialogTitle)
        {
            // Two units are begun, but only one is handed to the sub-monitor. Done in finally
            // completes the monitor even when unsetting throws, and the exception still
            // propagates.
            monitor = ProgressMonitorUtil.BeginWork(monitor, dialogTitle, 2);

            try
            {
                SyncCache.Instance.UnsetCurrentCopyFileArea(new SubProgressMonitor(monitor, 1));
            }
            finally
            {
                monitor.Done();
            }

            return;
        }  // End of CloseFileAreas

        public static void UnsetSandbox(IProgressMonitor monitor, String dialogTitle)
        {
            // Same steps as CloseFileAreas: the current copy file area is unset and the monitor is
            // always completed.
            monitor = ProgressMonitorUtil.BeginWork(monitor, dialogTitle, 2);

            try
            {
                SyncCache.Instance.UnsetCurrentCopyFileArea(new SubProgressMonitor(monitor, 1));
            }
            finally
            {
                monitor.Done();
            }

            return;
        } // End of Unset Sandbox

        /// <summary>
        /// Method to scan the directory first in a recursive manner looking for .sln(solution) files
        /// </summary>
        /// <param name="path">String</param>
        /// <param name="monitor">IProgressMonitor</param>
        /// <returns>List<FileInfo></returns>
        public static List<FileInfo> EvaluateSolutions(String path, IProgressMonitor monitor)
        {
            // Searches path and every folder below it, depth-first. An unreadable directory throws
            // out of here, so no partial list is returned, though the monitor is still completed.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.Operation_searching_solutions, 1);
            try
            {
                List<FileInfo> result = new List<FileInfo>();
                TraverseDirectory(new DirectoryInfo(path), monitor, result);
                return result;
            }
            finally
            {
                monitor.Done();
            }
        }

        public static void TraverseDirectory(DirectoryInfo info, IProgressMonitor monitor, List<FileInfo> result)
        {
            // The subtask shows the directory being scanned, which makes progress visible during a
            // deep search.
            monitor.Subtask = info.FullName;
            FileInfo[] solutions = info.GetFiles("*.sln");
            result.AddRange(solutions);

            DirectoryInfo[] children = info.GetDirectories();

            foreach (DirectoryInfo child in children)
            {
                TraverseDirectory(child, monitor, result);
            }
        }

        /// <summary>
        /// This function determines if the resourcePath parameter is a file that is a child of a top-level folder, meaning it is a file
        /// that is in a folder that would be sized (since we do folder-granularity sizing, I mean) as a single entity when we loaded
        /// the top-level folder
        /// 
        /// This function doesn't check if the top-level folder is loaded or not
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static bool IsTopLevelFile(String fullPath)
        {
            String sandbox = FilesystemClient.DefaultInstance.CurrentSandbox;

            String shareRoot = GetShareRoot(sandbox, fullPath);
            // Inside a share, only the share root itself counts as top level. Outside any share, a
            // direct child of the sandbox root does.
            if (shareRoot != null)
            {
                return ResilientPath.Equals(fullPath, shareRoot);
            }

            // If the fullPath is not inside a share (ie, shareRoot == null), then see if it is a direct child of the sandbox root

            return ResilientPath.IsDirectChildOf(fullPath, sandbox);
        }

        /// <summary>
        /// Determines if the given path is a top-level folder
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static bool IsTopLevelFolder(String fullPath)
        {
            bool loadedAsAnotherName = false;
            return IsTopLevelFolder(fullPath, out loadedAsAnotherName);
        }

        public static bool IsTopLevelFolder(String fullPath, out bool loadedAsAnotherName)
        {
            loadedAsAnotherName = false;
            String sandbox = FilesystemClient.DefaultInstance.CurrentSandbox;


            // The path's needs to point to a valid directory.
            bool pathValidated = ResilientPath.ValidateDirectoryPath(fullPath);
            // A path that is not a valid directory is never a top-level folder, and
            // loadedAsAnotherName stays false.
            if (!pathValidated)
            {
                return false;
            }

            String resolvedPath = ResilientPath.GetResilientPath(fullPath);


            // Server queries use the resolved path, while the unshared fallback below compares
            // fullPath as given.
            ResourcePropertiesDTO resourceDTO = FilesystemClient.DefaultInstance.GetResourceProperties(sandbox, resolvedPath,
                new NullProgressMonitor());
            FilesystemClient.DefaultInstance.GetRootVersionableIds(sandbox, new NullProgressMonitor());

            // if the path is shared, determine if path is a top level folder by checking the root versionable ids
            if (resourceDTO.Shared)
            {
                // loadedAsAnotherName is only ever set by this branch. Every other return leaves
                // it false.
                return FilesystemClient.DefaultInstance.IsTopLevelFolder(sandbox, resolvedPath, out loadedAsAnotherName, new NullProgressMonitor());
            }

            // we got here because the path is not shared, base our result off of whether the path is a child of the sandbox
            return ResilientPath.IsDirectChildOf(fullPath, sandbox);
        }


        /// <summary>
        /// Determines if the given path is a top-level folder, optionally returning a flag as to whether or not
        /// the path is known under the same name the path is being loaded in
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static bool IsTopLevelFolder(FileSystemInfo info)
        {
            return IsTopLevelFolder(info.FullName);
        }

        public static bool IsTopLevelFolder(FileSystemInfo info, out bool loadedAsAnotherName)
        {
            return IsTopLevelFolder(info.FullName, out loadedAsAnotherName);
        }

        public static String GetShareRoot(String sandbox, String path, IProgressMonitor monitor)
        {
            try
            {
                // Share properties are only queried for the current sandbox. Any other sandbox, or
                // an unshared path, falls back to the first folder under the sandbox.
                if (IsCurrentSandbox(sandbox))
                {
                    ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_get_share_root, 10);

                    ResourcePropertiesDTO resourceDTO = FilesystemClient.DefaultInstance.GetResourceProperties(sandbox, path, false,
                        new SubProgressMonitor(monitor, 5)); //$NON-NLS-1$

                    if (resourceDTO.Shared)
                    {
                        // The share path is joined onto the sandbox root to give a full path.
                        return ResilientPath.Combine(sandbox, ResilientPath.GetResilientPath(PathUtil.GetResourcePath(resourceDTO.Share.Path)));
                    }
                }

                return GetTopLevelShareFolder(sandbox, path);
            }
            catch (Exception)
            {
                // Any error gives null, the same result as a path outside the sandbox, so callers
                // cannot tell the two apart.
                return null;
            }
            finally
            {
                monitor.Done();
            }


        }

        /// <summary>
        /// this version doesn't fall back to "get top level share root if you can't find one"
        /// </summary>
        /// <param name="sandbox"></param>
        /// <param name="path"></param>
        /// <param name="monitor"></param>
        /// <returns></returns>
        public static String GetShareRoot2(String sandbox, String path, IProgressMonitor monitor)
        {
            try
            {
                if (IsCurrentSandbox(sandbox))
                {
                    ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_operation_get_share_root, 10);

                    ResourcePropertiesDTO resourceDTO = FilesystemClient.DefaultInstance.GetResourceProperties(sandbox, path, false,
                        new SubProgressMonitor(monitor, 5)); //$NON-NLS-1$

                    if (resourceDTO.Shared)
                    {
                        return ResilientPath.Combine(sandbox, ResilientPath.GetResilientPath(PathUtil.GetResourcePath(resourceDTO.Share.Path)));
                    }
                }

                // No first-folder fallback here. A sandbox that is not current, or an unshared
                // path, gives null.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                monitor.Done();
            }


        }

        public static String GetShareRoot(String sandbox, String path)
        {
            return GetShareRoot(sandbox, path, new NullProgressMonitor());
        }

        public static String GetShareRoot(String resourcePath)
        {
            String sandbox = FilesystemClient.DefaultInstance.CurrentSandbox;
            // Returns null when there is no current sandbox or when the path is not under it.
            if (sandbox == null || !ResilientPath.IsChildOf(resourcePath, sandbox))
            {
                return null;
            }

            return GetShareRoot(sandbox, resourcePath);
        }

        public static bool IsCurrentSandbox(String fullPath)
        {
            String sandbox = FilesystemClient.DefaultInstance.CurrentSandbox;
            if (sandbox == null)
            {
                return false;
            }

            return ResilientPath.Equals(fullPath, sandbox);
        }

        /// <summary>
        /// Returns the fullpath of the sandbox whose .jazz* folder was found anywhere in the path hierarchy or null
        /// if in the directory that was passed in or any of its parents there in no .jazz* subfolder starting from that directory
        /// either /sandbox/.jazz* or /create.jazz
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static String FindExistingSandboxInParentHieracrchy(String path)
        {
            try
            {
                // Walks from path itself up to the root. Missing directories are skipped, so path
                // need not exist yet.
                for (DirectoryInfo dirInfo = new DirectoryInfo(path); dirInfo != null; dirInfo = dirInfo.Parent)
                {
                    // if the folder doesn't exist it doesn't contain the .jazz folder, so keep on going.
                    if (!dirInfo.Exists)
                    {
                        continue;
                    }

                    // The wildcard is broader than the names accepted; IsDotJazzFolder narrows the
                    // result to its exact names.
                    DirectoryInfo[] subDirs = dirInfo.GetDirectories(".jazz*", SearchOption.TopDirectoryOnly);
                    if (subDirs != null)
                    {
                        foreach (DirectoryInfo subDir in subDirs)
                        {
                            if (IsDotJazzFolder(subDir.FullName))
                            {
                                // Returns the folder that contains the .jazz folder, not the .jazz
                                // folder itself.
                                return dirInfo.FullName;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                RTCTrace.Msg(TraceLevel.Warning, "FindExistingSandboxInParentHieracrchy: Exception looking for sandboxes in parent " + ex);
                return null;
            }
        }

        /// <summary>
        /// A path is considered valid if the .jazz* folders aren't already created in a sandbox in any
        /// of its parent folders
        /// 
        /// so if the path is c:\obj\aWork\play ball  and c:\obj\aWork\play ball does not already exist it
        /// could be created as long as
        /// c:\on\create.jazz or c:\obj\create\.jazz don't exist 
        /// 
        /// when a sandbox is loaded it creates flock files in order to assure that whatever the user does to it the data isn't
        /// lost.  Among the files that are created is a sandbox.load file at either /create.jazz or /ownerfolder/create.jazz
        /// the user wants to make sure those files don't exist because they cause clobbering when you try to create a sandbox
        /// in a given folder
        /// </summary>
        /// <param name="newSandboxPath"></param>
        /// <param name="existingSandbox"></param>
        /// <returns></returns>
        public static bool CanCreateAValidSandbox(String newSandboxPath, out String existingSandbox)
        {
            {
                existingSandbox = null;
                try
                {
                    // Checking starts at the parent, so newSandboxPath itself is never examined.
                    // For example, c:\a\b checks c:\a and then c:\.
                    for (DirectoryInfo dirInfo = new DirectoryInfo(newSandboxPath); dirInfo != null; dirInfo = dirInfo.Parent)
                    {
                        DirectoryInfo parentDir = dirInfo.Parent;

                        // stop looking when there are no more parent folders
                        if (parentDir == null)
                        {
                            break;
                        }

                        // if the parent doesn't exists it doesn't already contain the .jazz folder, so keep on going.
                        if (parentDir.Exists)
                        {
                            DirectoryInfo[] subDirs = parentDir.GetDirectories(".jazz*", SearchOption.TopDirectoryOnly);
                            if (subDirs != null)
                            {
                                foreach (DirectoryInfo subDir in subDirs)
                                {
                                    if (IsDotJazzFolder(subDir.Name))
                                    {
                                        existingSandbox = parentDir.FullName;
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    RTCTrace.Msg(TraceLevel.Warning, "Cannot create sandbox at " + newSandboxPath + " " + ex);
                    // On error this returns false with existingSandbox still null. A false result
                    // with null therefore means the check failed, not that a sandbox was found.
                    return false;
                }
            }
        }

        public static bool IsDotJazzFolder(String path)
        {
            // Only the last path segment counts, and it must equal one of the names exactly,
            // including case.
            String dir = Path.GetFileName(path);

            if (dir.Equals(".jazz5") ||
                dir.Equals(".jazz4") ||
                dir.Equals(".jazz3") ||
                dir.Equals(".jazzShed"))
            {
                return true;
            }

            return false;
        }

        public static bool IsAnExistingSandbox(String path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    return false;
                }

                DirectoryInfo theDir = new DirectoryInfo(path);

                // be on the lookout for .jazz5, .jazz4, .jazz3, etc ...
                DirectoryInfo[] subDirs = theDir.GetDirectories(".jazz*", SearchOption.TopDirectoryOnly);

                // Only direct children are checked, unlike FindExistingSandboxInParentHieracrchy,
                // which also walks the parents.
                if (subDirs != null && subDirs.Length > 0)
                {
                    foreach (DirectoryInfo subDir in subDirs)
                    {
                        if (IsDotJazzFolder(subDir.Name))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                RTCTrace.Msg(TraceLevel.Warning, "HasADotJazzFolderAsADirectChild: Exception checking for .jazz folders " + ex);
                return false;
            }
        }


        /// <summary>
        /// Return if the the top level folder or toplevel file (described by the ContextItemWrapper) is in the Current Sandbox
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsCurrentSandbox(SandboxItemWrapper wrapper)
        {
            return IsCurrentSandbox(wrapper.Handle.FullName);
        }

        public static void FillInShareDetails(SandboxItemWrapper handle, ResourcePropertiesDTO resourceDTO)
        {
            handle.IsShared = resourceDTO.Shared;
            handle.IsIgnored = resourceDTO.Ignored;

            if (resourceDTO.Shared)
            {
                String repoUri = resourceDTO.Share.RepositoryId;
                // Repository is left unchanged when the share has no repository id or the id is
                // unknown to the client.
                if (repoUri != null)
                {
                    ITeamRepository repository = TeamPlatform.GetTeamRepositoryClient().GetTeamRepositoryById(repoUri);
                    if (repository != null)
                    {
                        handle.Repository = repository;
                    }
                }

                handle.ComponentItemId = resourceDTO.Share.ComponentItemId;
                handle.ContextItemId = resourceDTO.Share.ContextItemId;
                handle.IsWorkspaceContext = resourceDTO.Share.IsWorkspaceContext;

                handle.ContextName = resourceDTO.Share.ContextName;
                handle.ComponentName = resourceDTO.Share.ComponentName;

                // Lock state comes from LockedResourcesCache, not from resourceDTO.
                handle.IsLocked = IsLocked(handle.Handle.FullName);
                handle.ShareRoot = resourceDTO.Share.Path.ToString();
            }

            handle.FileId = resourceDTO.ItemId;
            handle.StateId = resourceDTO.StateId;

            // IsSymLink is only ever set to true here, so a reused handle keeps an earlier true.
            if (resourceDTO.VersionableItemType != null && resourceDTO.VersionableItemType.Equals(VERSIONABLE_TYPE_SYMLINK_VALUE))
            {
                handle.IsSymLink = true;
            }
        }

        /**
        * Answer whether this resource is locked (talk to the lock manager.
        * 
        * NOTE that even if it is not locked, it might still be RO.
        * 
        * @param fullPath
        * @return
        */
        public static bool IsLocked(String resourceFullPath)
        {
            String lockDecoration = LockedResourcesCache.Instance.GetLockDecoration(resourceFullPath);
            // Any non-empty lock decoration counts as locked.
            if (!string.IsNullOrEmpty(lockDecoration))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the full path of the top-level share folder that the resourcePath resource is a part of - if the resourcePath
        /// parameter is not under the sandbox, returns null
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <returns></returns>
        public static String GetTopLevelShareFolder(String sandbox, String resourcePath)
        {
            if (!ResilientPath.IsSameOrChildOf(resourcePath, sandbox))
            {
                return null;
            }

            // For sandbox c:\sb and resource c:\sb\proj\src\a.cs, the relative part is
            // \proj\src\a.cs. Its components are proj, src and a.cs, so the result is c:\sb\proj.
            int index = resourcePath.IndexOf(sandbox, StringComparison.OrdinalIgnoreCase);
            String relativePath = resourcePath.Substring(index + sandbox.Length);
            // Only backslash separators are split; a path using forward slashes stays a single
            // component.
            String[] components = relativePath.Split(new String[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);

            String resultPath = sandbox;

            if (components.Length > 0)
            {
                resultPath = ResilientPath.Combine(resultPath, components[0]);
            }
            else
            {
                return null; // the "topLevel" directory is the sandbox root
            }

            return resultPath;
        }


        public static String GetTopLevelShareFolder(String resourcePath)
        {
            String sandbox = FilesystemClient.DefaultInstance.CurrentSandbox;

            return GetTopLevelShareFolder(sandbox, resourcePath);
        }

        public static String GetATopLevelFolderInTheSandbox(String sandbox)
        {
            // The path is resolved first, so both the existence check and the returned path use
            // the resilient form.
            sandbox = ResilientPath.GetResilientPath(sandbox);
            if (Directory.Exists(sandbox))
            {
                // look for a first level folder in this sandbox, if any

                DirectoryInfo sandboxDirInfo = new DirectoryInfo(sandbox);

                DirectoryInfo[] subdirs = sandboxDirInfo.GetDirectories();

                if (subdirs != null && subdirs.Length != 0)
                {
                    foreach (DirectoryInfo di in subdirs)
                    {
                        // look for a folder that isn't a .jazz* or .metadata folder
                        if (!di.Name.StartsWith(JAZZ_DIR_PREFIX) && !di.Name.Equals(METADATA_DIR_PREFIX))
                        {
                            return ResilientPath.GetResilientPath(di.FullName);
                        }
                    }
                }
            }

            return null;
        }
    }
}
