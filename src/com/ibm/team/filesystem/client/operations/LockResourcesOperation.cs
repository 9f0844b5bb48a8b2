/*
 * Builds lock requests for files and sends them to the server in a single LockResources call.
 * There are three entry points: an instance Run over file item wrappers, a static Run that locks
 * every resource in every given stream, and a static Run that first turns local paths into
 * resource properties. The wrapper and path entry points find each file's lock target in two
 * steps. First they read the current flow entry of the file's workspace, then they read the
 * details of that flow target, which must be a stream. Files without a target are skipped, and no
 * call is made when no lock remains.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.common.wrappers;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.RTC.NET.diagnostic;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.client.resources;

namespace com.ibm.team.filesystem.client.operations
{
    /// <summary>
    /// Locks a fixed list of file wrappers when run; the static overloads work without an instance.
    /// </summary>
    public class LockResourcesOperation : AbstractOperation
    {
        /// <summary>
        /// Files to lock, held as passed to the constructor; Run walks them in list order.
        /// </summary>
        private readonly List<FileItemWrapper> fileItemWrappers;

        public LockResourcesOperation(List<FileItemWrapper> fileItemWrappers)
        {
            this.fileItemWrappers = fileItemWrappers;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            // The progress budget of 100 splits as 5 at the start, 50 to build the locks, 40 for
            // the server call and 5 in the finally block, which adds up to 100.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_LockingResources, 100);
            monitor.Worked(5);

            try
            {
                IProgressMonitor subMonitor;
                ParmsLock[] parmLockArray;
                int nParmLockCount;
                
                subMonitor = new SubProgressMonitor(monitor, 50);
                // Sized to the wrapper count as an upper bound, because skipped files leave null
                // slots at the end; the Array.Resize after the loop trims them, so 3 wrappers with
                // one lacking a target give an array of length 2.
                parmLockArray = new ParmsLock[fileItemWrappers.Count];
                nParmLockCount = 0;
                 
                try
                {    
                    // Each wrapper is given 10 units: 8 for the target lookup and 2 once its lock
                    // is built, so a skipped file consumes only its 8.
                    subMonitor.BeginWork(FilesystemClientResources.FilesystemClient_Operation_LockingResources, 10 * fileItemWrappers.Count);
                    foreach (FileItemWrapper fileItemWrapper in fileItemWrappers)
                    {
                        // Get the workspace id to lock the file.  This for a version node will 
                        // be the flow's target workspace.  For local files, its just the local workspace id.
                        string workspaceId = GetFlowTargetStreamId(fileItemWrapper, new SubProgressMonitor(subMonitor, 8));

                        // A null or empty id means the file has no stream target, and it gets no
                        // lock entry.
                        if (!string.IsNullOrEmpty(workspaceId))
                        {
                            ParmsLock parmLock = new ParmsLock();
                            parmLock.workspace = new ParmsWorkspace();
                            
                            // A ComponentSyncDTO marks a remote file; its lock uses the sync
                            // target's repository URL, the same URL GetFlowTargetStreamId used to
                            // find the stream id.
                            if (fileItemWrapper.ComponentWrapper != null && fileItemWrapper.ComponentWrapper.DescribingDTO != null && fileItemWrapper.ComponentWrapper.DescribingDTO is ComponentSyncDTO)//if is not null its a remote file 
                            {
                                ComponentSyncDTO syncDTO = fileItemWrapper.ComponentWrapper.DescribingDTO as ComponentSyncDTO;
                                parmLock.workspace.repositoryUrl = syncDTO.TargetRepositoryUrl;
                            }
                            else//local file
                            {
                                parmLock.workspace.repositoryUrl = fileItemWrapper.RepositoryURL;
                            }

                            parmLock.workspace.workspaceItemId = workspaceId;
                            parmLock.componentItemId = fileItemWrapper.ComponentId;
                            parmLock.versionable = new ParmsVersionable();
                            parmLock.versionable.itemId = fileItemWrapper.FileItemId;
                            // Every lock built in this class uses the "file" versionable type.
                            parmLock.versionable.versionableItemType = "file";

                            parmLockArray[nParmLockCount++] = parmLock;

                            subMonitor.Worked(2);

                            // Cancellation is checked after each added lock, so a cancel request
                            // is seen between files and not only before the server call.
                            ProgressMonitorUtil.CheckCancel(subMonitor);
                        }
                   }
                }
                finally
                {
                    // Done runs in finally so the sub-monitor is closed even when a lookup throws,
                    // for example FlowTargetIsNotStreamException.
                    subMonitor.Done();
                }

                Array.Resize(ref parmLockArray, nParmLockCount);

                // With no usable target for any file, Run returns false without contacting the
                // server; true is returned only after LockResources returns.
                if (parmLockArray.Length == 0)
                {
                    return false;
                }

                ProgressMonitorUtil.CheckCancel(monitor);

                ParmsLockResources parmsLockResources = new ParmsLockResources();
                parmsLockResources.locks = parmLockArray;

                FilesystemClient.DefaultInstance.LockResources(parmsLockResources, new SubProgressMonitor(monitor, 40));
                return true;
            }
            finally
            {
                // The finally block spends the last 5 units and closes the monitor on every exit,
                // including the early false return and exceptions.
                monitor.Worked(5);
                monitor.Done();
            }
        }

        /// <summary>
        /// Locks every resource in every stream directly, with no flow lookup. A null array returns
        /// before any progress starts. For 2 resources and 3 streams it builds 6 locks, grouped by
        /// stream in the order the arrays are given.
        /// </summary>
        public static void Run(ResourcePropertiesDTO[] resources, com.ibm.team.scm.common.wrappers.WorkspaceWrapper[] streams, IProgressMonitor monitor)
        {
            if (resources == null || streams == null)
            {
                return;
            }
        
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_LockingResources, 100);
            monitor.Worked(5);

            try
            {
                // Every resource and stream pair fills one slot, so the array is exactly full and
                // needs no resize.
                ParmsLock[] parmLockArray = new ParmsLock[resources.Length * streams.Length];
                int nParmLockCount = 0;
                 
                IProgressMonitor subMonitor = new SubProgressMonitor(monitor, 30);
                try
                {    
                    // One progress unit per resource and stream pair.
                    subMonitor.BeginWork(FilesystemClientResources.FilesystemClient_Operation_LockingResources, resources.Length * streams.Length);

                    foreach (com.ibm.team.scm.common.wrappers.WorkspaceWrapper stream in streams)
                    {
                        foreach (ResourcePropertiesDTO resourceProperties in resources)
                        {
                            ParmsLock parmLock = new ParmsLock();
                            parmLock.workspace = new ParmsWorkspace();
                            parmLock.workspace.repositoryUrl = stream.RepositoryURL;
                            parmLock.workspace.workspaceItemId = stream.ItemId;
                            parmLock.componentItemId = resourceProperties.Share.ComponentItemId;
                            parmLock.versionable = new ParmsVersionable();
                            parmLock.versionable.itemId = resourceProperties.ItemId;
                            parmLock.versionable.versionableItemType = "file";

                            parmLockArray[nParmLockCount++] = parmLock;
                            subMonitor.Worked(1);
                        }
                    }
                }
                finally
                {
                    subMonitor.Done();
                }

                // The array is empty only when resources or streams has no elements.
                if (parmLockArray.Length == 0)
                {
                    return;
                }

                ProgressMonitorUtil.CheckCancel(monitor);

                ParmsLockResources parmsLockResources = new ParmsLockResources();
                parmsLockResources.locks = parmLockArray;

                FilesystemClient.DefaultInstance.LockResources(parmsLockResources , new SubProgressMonitor(monitor, 50));
            }
            finally
            {
                monitor.Worked(5);
                monitor.Done();
            }
        }


        // Run for each local resource.
        public static bool Run(List<String> resourcesFullPath, IProgressMonitor monitor)
        {
            // The budget splits as 5 at the start, 20 to fetch the properties, 30 to build the
            // locks, 40 for the server call and 5 in finally.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_LockingResources, 100);
            monitor.Worked(5);

            try
            {
                // Resolves the paths to resource properties; a null or empty answer makes Run
                // return false before any lock is built.
                ResourcesDTO resources = GetResourcesDTO(resourcesFullPath, new SubProgressMonitor(monitor, 20));

                if (resources == null || resources.ResourceProperties == null || resources.ResourceProperties.Length == 0)
                {
                    return false;
                }

                IProgressMonitor subMonitor = new SubProgressMonitor(monitor, 30);
                ParmsLock[] parmLockArray = new ParmsLock[resources.ResourceProperties.Length];
                int nParmLockCount = 0;
                 
                try
                {    
                    subMonitor.BeginWork(FilesystemClientResources.FilesystemClient_Operation_LockingResources, 10 * resources.ResourceProperties.Length);
                    foreach (ResourcePropertiesDTO propertiesDTO in resources.ResourceProperties)
                    {
                        // Get the workspace id to lock the file.  This for a version node will 
                        // be the flow's target workspace.
                        string workspaceId = GetFlowTargetStreamId(propertiesDTO, new SubProgressMonitor(subMonitor, 8));

                        if (!string.IsNullOrEmpty(workspaceId))
                        {
                            ParmsLock parmLock = new ParmsLock();
                            parmLock.workspace = new ParmsWorkspace();
                            // GetFlowTargetStreamId returns a non-empty id only after it has
                            // resolved this repository URL to a non-null value.
                            parmLock.workspace.repositoryUrl = FilesystemClient.DefaultInstance.GetRepositoryUrl(propertiesDTO.Share.RepositoryId);
                            parmLock.workspace.workspaceItemId = workspaceId;
                            parmLock.componentItemId = propertiesDTO.Share.ComponentItemId;
                            parmLock.versionable = new ParmsVersionable();
                            parmLock.versionable.itemId = propertiesDTO.ItemId;
                            parmLock.versionable.versionableItemType = "file";

                            parmLockArray[nParmLockCount++] = parmLock;

                            subMonitor.Worked(2);

                            ProgressMonitorUtil.CheckCancel(subMonitor);
                        }
                   }
                }
                finally
                {
                    subMonitor.Done();
                }

                // Trims the null slots left by resources without a stream target.
                Array.Resize(ref parmLockArray, nParmLockCount);

                if (parmLockArray.Length == 0)
                {
                    return false;
                }

                ProgressMonitorUtil.CheckCancel(monitor);

                ParmsLockResources parmsLockResources = new ParmsLockResources();
                parmsLockResources.locks = parmLockArray;

                FilesystemClient.DefaultInstance.LockResources(parmsLockResources, new SubProgressMonitor(monitor, 40));
                return true;
            }
            finally
            {
                monitor.Worked(5);
                monitor.Done();
            }
        }

        /// <summary>
        /// Asks the filesystem REST client for the properties of all given paths in one query,
        /// spending 2 units on getting the client and 8 on the query.
        /// </summary>
        private static ResourcesDTO GetResourcesDTO(List<string> resourcesFullPaths, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_LockingResources, 10);

            try
            {
                IFilesystemRestClient service = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(new SubProgressMonitor(monitor, 2));
                ParmsResourceProperties parm = new ParmsResourceProperties();
                parm.fullResourcePaths = resourcesFullPaths.ToArray();
                parm.computeFully = false;
                return service.getResourceProperties(parm, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// For a null wrapper it returns null without starting the monitor. A remote file's flow
        /// target comes from its component's sync DTO with no server call, and a local file's is
        /// read from its workspace's current flow. In both branches the target must then prove to
        /// be a stream.
        /// </summary>
        private static string GetFlowTargetStreamId(FileItemWrapper wrapper, IProgressMonitor monitor)
        {
            if (wrapper == null)
            {
                return null;
            }

            monitor = ProgressMonitorUtil.BeginWork(monitor, String.Format(FilesystemClientResources.FilesystemClient_Operation_LockingFile, wrapper.Name), 10);
            try
            {
                string flowTargetId = null;
                string flowRepoUrl = null;

                if (wrapper.ComponentWrapper != null && wrapper.ComponentWrapper.DescribingDTO != null && wrapper.ComponentWrapper.DescribingDTO is ComponentSyncDTO) //is remote, the target has been retrived on the component level
                {
                    ComponentSyncDTO syncDTO = wrapper.ComponentWrapper.DescribingDTO as ComponentSyncDTO;
                    flowTargetId = syncDTO.TargetWorkspaceItemId;
                    flowRepoUrl = syncDTO.TargetRepositoryUrl;
                    // These 4 units match the sub-monitor the local branch gives its lookup, so
                    // both branches spend 4 before the 6 for the stream check.
                    monitor.Worked(4);
                }
                else//is local
                {
                    flowRepoUrl = wrapper.RepositoryURL;
                    flowTargetId = GetFlowTargetId(wrapper.Name, wrapper.RepositoryURL, wrapper.WorkspaceId, new SubProgressMonitor(monitor, 4));// Get target of local component
                }

                if (!string.IsNullOrEmpty(flowTargetId))
                {
                    return GetFlowTargetStreamId(wrapper.Name, flowRepoUrl, flowTargetId, new SubProgressMonitor(monitor, 6));
                }

                return null;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Works from a resource's share. A missing share, or a repository id that resolves to no
        /// URL, yields null. The share's ContextItemId is the workspace whose flow is read, and the
        /// file name from the full path only labels progress.
        /// </summary>
        private static string GetFlowTargetStreamId(ResourcePropertiesDTO propertiesDTO, IProgressMonitor monitor)
        {
            string name = Path.GetFileName(propertiesDTO.FullPath);
            monitor = ProgressMonitorUtil.BeginWork(monitor, String.Format(FilesystemClientResources.FilesystemClient_Operation_LockingFile,name), 10);

            try
            {
                if (propertiesDTO.Share != null)
                {
                    string repositoryUrl = FilesystemClient.DefaultInstance.GetRepositoryUrl(propertiesDTO.Share.RepositoryId);
                    if (repositoryUrl != null)
                    {
                        string flowTargetId = GetFlowTargetId(name, repositoryUrl, propertiesDTO.Share.ContextItemId, new SubProgressMonitor(monitor, 4));
                        if (!string.IsNullOrEmpty(flowTargetId))
                        {
                            return GetFlowTargetStreamId(name, repositoryUrl, flowTargetId, new SubProgressMonitor(monitor, 6));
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
        /// Reads the workspace details and returns the workspace id of the first flow entry marked
        /// CurrentFlow. Missing details, no flow entries or no current entry all lead to a traced
        /// warning and a null return.
        /// </summary>
        private static string GetFlowTargetId(string fileName, string repositoryUrl, string workspaceId, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, String.Format(FilesystemClientResources.FilesystemClient_Operation_LockingFile, fileName), 10);
            try
            {    
                string flowTargetWorkspaceId = null;
                com.ibm.team.filesystem.rest.client.core.WorkspaceDetailsDTO workspaceDetailsDTO = FilesystemClient.DefaultInstance.GetWorkspaceDetails(repositoryUrl , workspaceId, false, true, new SubProgressMonitor(monitor, 8));
                if (workspaceDetailsDTO != null && workspaceDetailsDTO.FlowEntries != null)
                {
                    foreach (com.ibm.team.filesystem.rest.client.core.WorkspaceFlowEntryDTO flowEntryDTO in workspaceDetailsDTO.FlowEntries)
                    {
                        if (flowEntryDTO.CurrentFlow)
                        {
                            flowTargetWorkspaceId = flowEntryDTO.WorkspaceItemId;
                            break;
                        }
                    }
                }

                if (string.IsNullOrEmpty(flowTargetWorkspaceId))
                {
                     RTCTrace.Msg(TraceLevel.Warning, string.Format("LockResourcesOperation.GetFlowTargetId(): Cound not found flow target for resource {0}.",fileName));
                }

                return flowTargetWorkspaceId;

            }
            finally
            {
                 monitor.Done();
            }
        }

        private static string GetFlowTargetStreamId(string fileName, string repositoryUrl, string flowTargetId, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, String.Format(FilesystemClientResources.FilesystemClient_Operation_LockingFile, fileName), 10);
            try
            {         
                // The details show whether the flow target is a stream. A stream returns its own
                // item id, any other workspace throws FlowTargetIsNotStreamException naming the
                // file and the target, and null details return null. The exception is not caught
                // in this class, so it ends the whole Run.
                com.ibm.team.filesystem.rest.client.core.WorkspaceDetailsDTO workspaceDetailsDTO = FilesystemClient.DefaultInstance.GetWorkspaceDetails(repositoryUrl, flowTargetId, false, false, new SubProgressMonitor(monitor, 8));
                if (workspaceDetailsDTO != null)
                {
                    if (workspaceDetailsDTO.Stream)
                    {
                        return workspaceDetailsDTO.ItemId;
                    }
                    else
                    {
                        throw new com.ibm.team.filesystem.common.exceptions.FlowTargetIsNotStreamException(string.Format(FilesystemClientResources.LockError_FlowTargetIsNotStreamMessage, fileName, workspaceDetailsDTO.Name));
                    }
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
