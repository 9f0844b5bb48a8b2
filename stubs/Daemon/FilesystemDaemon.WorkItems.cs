// The stand-in filesystem daemon: work item handlers (link and unlink change sets and work items, work item hierarchy, submit for review, deliver and resolve).
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.workitems.rest.parameters;
using com.ibm.team.filesystem.workitems.hierarchy;
using com.ibm.team.filesystem.workitems.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        public void postAddWorkItem(ParmsPostChangeSetWorkItem parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            lock (server)
            {
                RepoChangeSet changeSet = ChangeSetOf(server, parms.changeSetId);
                RepoWorkItem workItem = WorkItemOf(server, parms.workItemItemId);
                if (!workItem.ChangeSetIds.Contains(changeSet.ItemId))
                {
                    workItem.ChangeSetIds.Add(changeSet.ItemId);
                }
            }
        }

        public void postRemoveWorkItem(ParmsPostChangeSetWorkItem parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            lock (server)
            {
                WorkItemOf(server, parms.workItemItemId).ChangeSetIds.Remove(ChangeSetOf(server, parms.changeSetId).ItemId);
            }
        }

        /// <summary>The work items asked for and those linked to the change sets asked for, each with its change sets and children.</summary>
        public WorkItemHierarchyRootDTO getWorkItemHierarchy(ParmsWorkItemHierarchy parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            lock (server)
            {
                List<RepoWorkItem> roots = new List<RepoWorkItem>();
                foreach (ParmsWorkItem workItem in parms.workItems ?? new ParmsWorkItem[0])
                {
                    roots.Add(WorkItemOf(Server(workItem.repositoryUri ?? parms.repositoryUrl), workItem.workItemId));
                }
                foreach (ParmsChangeSet changeSet in parms.changeSets ?? new ParmsChangeSet[0])
                {
                    roots.AddRange(server.WorkItems.Where(w => w.ChangeSetIds.Contains(changeSet.changeSetItemId)));
                }
                return new WorkItemHierarchyRootDTO() {
                    Children = roots.Distinct().Select(w => Node(server, w, parms.searchDepth)).ToArray()
                };
            }
        }

        /// <summary>Completes the change sets, links them to the work item and asks the reviewers for their review.</summary>
        public SubmitForReviewResultDTO postSubmitForReview(ParmsPostSubmitForReview parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspaceItemId);
                RepoWorkItem workItem = WorkItemOf(server, parms.workItemItemId);
                string[] reviewers = (parms.reviewerIds ?? new string[0]).Select(id => {
                    RepoContributor reviewer = server.FindContributor(id);
                    if (reviewer == null)
                    {
                        throw new TeamRepositoryException(String.Format("{0} is not a contributor of the repository {1}.", id, server.Url));
                    }
                    return reviewer.ItemId;
                }).ToArray();
                foreach (string changeSetId in parms.changeSetItemIds)
                {
                    RepoChangeSet changeSet = ChangeSetOf(server, changeSetId);
                    Complete(workspace, changeSet);
                    if (!workItem.ChangeSetIds.Contains(changeSet.ItemId))
                    {
                        workItem.ChangeSetIds.Add(changeSet.ItemId);
                    }
                }
                workItem.ReviewerIds.AddRange(reviewers.Except(workItem.ReviewerIds).ToList());
                return new SubmitForReviewResultDTO();
            }
        }

        /// <summary>
        /// Delivers the change sets to the workspace's current flow target (in the order of the workspace's history: the
        /// target's component takes each one into its history and states) and resolves the work items.
        /// </summary>
        public DeliverAndResolveResultDTO postDeliverAndResolve(ParmsPostDeliverAndResolve parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspaceItemId);
                string targetId = workspace.CurrentFlowTargetId ?? workspace.DefaultFlowTargetId;
                if (targetId == null)
                {
                    throw new TeamRepositoryException(String.Format("The workspace {0} has no flow target.", workspace.Name));
                }
                RepoWorkspace target = Workspace(server, targetId);
                List<RepoChangeSet> changeSets = parms.changeSetItemIds.Select(id => ChangeSetOf(server, id))
                    .OrderBy(c => Entry(workspace, c.ComponentId).History.IndexOf(c.ItemId)).ToList();
                List<RepoWorkItem> workItems = (parms.workItemItemIds ?? new string[0]).Select(id => WorkItemOf(server, id)).ToList();
                foreach (RepoChangeSet changeSet in changeSets)
                {
                    if (!Entry(workspace, changeSet.ComponentId).History.Contains(changeSet.ItemId))
                    {
                        throw new TeamRepositoryException(String.Format("The change set {0} is not in the workspace {1}.", changeSet.ItemId, workspace.Name));
                    }
                    Complete(workspace, changeSet);
                    RepoWorkspaceComponent targetEntry = Entry(target, changeSet.ComponentId);
                    if (!targetEntry.History.Contains(changeSet.ItemId))
                    {
                        targetEntry.History.Add(changeSet.ItemId);
                        targetEntry.Apply(changeSet);
                    }
                }
                foreach (RepoWorkItem workItem in workItems)
                {
                    workItem.State = "Resolved";
                }
                return new DeliverAndResolveResultDTO();
            }
        }

        private static void Complete(RepoWorkspace workspace, RepoChangeSet changeSet)
        {
            changeSet.Complete = true;
            RepoWorkspaceComponent entry = workspace.FindComponent(changeSet.ComponentId);
            if (entry != null && entry.CurrentChangeSetId == changeSet.ItemId)
            {
                entry.CurrentChangeSetId = null;
            }
        }

        private static WorkItemHierarchyNodeDTO Node(RepositoryStandIn server, RepoWorkItem workItem, int depth)
        {
            return new WorkItemHierarchyNodeDTO() {
                WorkItemItemId = workItem.ItemId, ChangeSetItemIds = workItem.ChangeSetIds.ToArray(),
                Children = depth == 0 ? new WorkItemHierarchyNodeDTO[0]
                    : server.WorkItems.Where(w => w.ParentItemId == workItem.ItemId).Select(w => Node(server, w, depth - 1)).ToArray()
            };
        }

        internal static RepoWorkItem WorkItemOf(RepositoryStandIn server, string itemIdOrNumber)
        {
            RepoWorkItem workItem = server.FindWorkItem(itemIdOrNumber);
            if (workItem == null)
            {
                throw new TeamRepositoryException(String.Format("The work item {0} is not in the repository {1}.", itemIdOrNumber, server.Url));
            }
            return workItem;
        }
    }
}
