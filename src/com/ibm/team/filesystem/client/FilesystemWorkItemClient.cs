/*
 * A single shared client for work-item operations on change sets, backed by the file system work
 * item REST client. It adds or removes a work item link on a change set, runs deliver-and-resolve
 * and submit-for-review, and fetches the work item hierarchy for given work items and change sets.
 * Each method starts a 10-unit progress monitor, gives 2 units to getting the client and 8 to the
 * request, and calls Done in finally. Requests are built as Parms objects, and the service's DTO
 * results are returned without change.
 */
using System.Collections.Generic;
using com.ibm.team.filesystem.client.rest;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.service;
using com.ibm.team.foundation.core.operationrunner;
using System;
using com.ibm.team.filesystem.client.workitems;
using com.ibm.team.filesystem.client.workitems.rest.parameters;
using com.ibm.team.filesystem.workitems.rest;
using com.ibm.team.filesystem.workitems.hierarchy;

namespace com.ibm.team.filesystem.client
{
    /// <summary>
    /// The instance is created by the static initializer. The private constructor keeps
    /// DefaultInstance the only instance.
    /// </summary>
    public class FilesystemWorkItemClient
    {
        static FilesystemWorkItemClient instance = new FilesystemWorkItemClient();
        public static FilesystemWorkItemClient DefaultInstance { get { return instance; } }

        private FilesystemWorkItemClient() { }

        /// <summary>
        /// Links workItemItemId to changeSetId in the given repository. workspaceId is optional.
        /// </summary>
        public void AddWorkItem(string repositoryURL, string workspaceId, string changeSetId, string workItemItemId, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResourceUtil.OperationIsInProgress, 10);
            IFileSystemWorkItemRestClient fsClient = null;
            try
            {
                fsClient = FSServiceInterfaceManager.DefaultInstance.GetFileSystemWorkItemRestClient(new SubProgressMonitor(monitor, 2));
                ParmsPostChangeSetWorkItem postChange = new ParmsPostChangeSetWorkItem();
                postChange.repositoryUrl = repositoryURL;

                // A null workspaceId leaves that field at its default, so no workspace is put on
                // the request.
                if(workspaceId!=null)
                    postChange.workspaceId = workspaceId;

                postChange.changeSetId = changeSetId;
                postChange.workItemItemId = workItemItemId;
                fsClient.postAddWorkItem(postChange, new SubProgressMonitor(monitor, 8));
            }
            catch (Exception)
            {
                // Any exception is rethrown unchanged, with its stack kept. The finally block
                // still closes the monitor.
                throw;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Takes the same parameters as AddWorkItem and builds the same request, but sends it to
        /// postRemoveWorkItem to drop the link.
        /// </summary>
        public void RemoveWorkItem(string repositoryURL, string workspaceId, string changeSetId, string workItemItemId, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResourceUtil.OperationIsInProgress, 10);
            IFileSystemWorkItemRestClient fsClient = null;
            try
            {
                fsClient = FSServiceInterfaceManager.DefaultInstance.GetFileSystemWorkItemRestClient(new SubProgressMonitor(monitor, 2));
                ParmsPostChangeSetWorkItem postChange = new ParmsPostChangeSetWorkItem();
                postChange.repositoryUrl = repositoryURL;
                // As in AddWorkItem, a null workspace id is simply not copied onto the request.
                if (workspaceId != null)
                    postChange.workspaceId = workspaceId;

                postChange.changeSetId = changeSetId;
                postChange.workItemItemId = workItemItemId;
                fsClient.postRemoveWorkItem(postChange, new SubProgressMonitor(monitor, 8));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                monitor.Done();
            }
        }

      /// <summary>
      /// The caller builds the whole request. This method only supplies the client and the progress
      /// handling.
      /// </summary>
      public  DeliverAndResolveResultDTO DeliverAndResolve(ParmsPostDeliverAndResolve parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResourceUtil.OperationIsInProgress, 10);
            try
            {
                IFileSystemWorkItemRestClient fsClient = FSServiceInterfaceManager.DefaultInstance.GetFileSystemWorkItemRestClient(new SubProgressMonitor(monitor, 2));
                return fsClient.postDeliverAndResolve(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

      /// <summary>
      /// Passes the caller's request through in the same way as DeliverAndResolve and returns the
      /// service's result.
      /// </summary>
      public SubmitForReviewResultDTO SubmitForReview(ParmsPostSubmitForReview parms, IProgressMonitor monitor)
      {
          monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResourceUtil.OperationIsInProgress, 10);
          try
          {
              IFileSystemWorkItemRestClient fsClient = FSServiceInterfaceManager.DefaultInstance.GetFileSystemWorkItemRestClient(new SubProgressMonitor(monitor, 2));
              return fsClient.postSubmitForReview(parms, new SubProgressMonitor(monitor, 8));
          }
          finally
          {
              monitor.Done();
          }
      }

      /// <summary>
      /// Builds one hierarchy query from both id lists, with every entry tagged with repositoryURL.
      /// A null or empty list leaves the matching array on parms unset.
      /// </summary>
      public WorkItemHierarchyRootDTO ChangesetsforWorkItem(string repositoryURL, List<string> workItemIds, List<string> changesetids, IProgressMonitor monitor)
      {
          monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResourceUtil.OperationIsInProgress, 10);
          try
          {
                IFileSystemWorkItemRestClient fsClient = FSServiceInterfaceManager.DefaultInstance.GetFileSystemWorkItemRestClient(new SubProgressMonitor(monitor, 2));
                ParmsWorkItemHierarchy parms = new ParmsWorkItemHierarchy();
                parms.repositoryUrl = repositoryURL;
                parms.searchDepth = -1;
                if (workItemIds != null && workItemIds.Count > 0)
                {
                    parms.workItems = new ParmsWorkItem[workItemIds.Count];
                    List<ParmsWorkItem> pwis = new List<ParmsWorkItem>();
                    foreach (string workItemId in workItemIds)
                    {
                        ParmsWorkItem pwi = new ParmsWorkItem()
                            {
                                repositoryUri = repositoryURL,
                                workItemId = workItemId
                            };
                        pwis.Add(pwi);
                    }
                    // The array keeps the order of workItemIds. For example, two ids give two
                    // ParmsWorkItem entries in that order.
                    parms.workItems = pwis.ToArray();
                }

                if (changesetids != null && changesetids.Count > 0)
                {
                    parms.changeSets = new ParmsChangeSet[changesetids.Count];
                    List<ParmsChangeSet> parmsChangeSets = new List<ParmsChangeSet>();
                    foreach (string changeSetId in changesetids)
                    {
                        ParmsChangeSet parmsChangeSet = new ParmsChangeSet()
                        {
                            repositoryUrl = repositoryURL,
                            changeSetItemId = changeSetId
                        };
                        parmsChangeSets.Add(parmsChangeSet);
                    }
                    // Change sets are converted the same way, one ParmsChangeSet per id, in input
                    // order.
                    parms.changeSets = parmsChangeSets.ToArray();
                }

                return fsClient.getWorkItemHierarchy(parms, new SubProgressMonitor(monitor, 8)); 
          }
          finally
          {
              monitor.Done();
          }
      }

    }
}
