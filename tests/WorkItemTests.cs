/*
 * Runs a work item through linking, unlinking, review submission, and deliver-and-resolve with
 * FilesystemWorkItemClient against the StandIn repository. The constructor connects to the sandbox
 * before any test runs, and Dispose hands teardown to the StandIn. The assertions read the
 * server-side objects (task, change set, stream) directly rather than through the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.client.workitems.rest.parameters;
using com.ibm.team.filesystem.workitems.hierarchy;
using com.ibm.team.repository.service;
using Xunit;

namespace FilesystemClient.Tests
{
    public class WorkItemTests : IDisposable
    {
        private readonly StandIn s = new StandIn();

        public WorkItemTests()
        {
            // Connects to the sandbox before any work item call; StandIn.Dispose disconnects it.
            FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(s.Sandbox, s.Monitor);
        }

        public void Dispose()
        {
            s.Dispose();
        }

        [Fact]
        public void AWorkItemIsLinkedReviewedDeliveredAndResolved()
        {
            RepoVersionable readme = s.InWorkspace("Project/readme.txt");
            RepoChangeSet changeSet = s.Server.CreateChangeSet(s.Workspace, s.Component.ItemId, s.Alice.ItemId, "Fix the readme", true);
            // The returned change holds the new state id, which is compared with the stream's
            // readme after delivery.
            RepoChange change = s.Server.CheckIn(s.Workspace.FindComponent(s.Component.ItemId), changeSet, readme.ItemId, readme, Encoding.UTF8.GetBytes("hello, world\n"));
            RepoWorkItem release = s.Server.CreateWorkItem("Release", null);
            // The task is created as a child of the release, so the hierarchy query below nests it
            // under the release.
            RepoWorkItem task = s.Server.CreateWorkItem("Fix the readme", release.ItemId);
            RepoContributor bob = s.Server.CreateContributor("bob", "Bob");
            FilesystemWorkItemClient client = FilesystemWorkItemClient.DefaultInstance;

            client.AddWorkItem(s.Url, s.Workspace.ItemId, changeSet.ItemId, task.ItemId, s.Monitor);
            // The query is by the release's Id, not its ItemId, passed as a string. It returns the
            // release as the single root, with the task and its change set as the single child.
            WorkItemHierarchyNodeDTO root = Assert.Single(client.ChangesetsforWorkItem(s.Url, new List<string>() { release.Id.ToString() }, null, s.Monitor).Children);
            WorkItemHierarchyNodeDTO child = Assert.Single(root.Children);
            Assert.Equal(task.ItemId, child.WorkItemItemId);
            Assert.Equal(new[] { changeSet.ItemId }, child.ChangeSetItemIds);
            // Querying by change set instead finds the linked task.
            Assert.Equal(task.ItemId, Assert.Single(client.ChangesetsforWorkItem(s.Url, null, new List<string>() { changeSet.ItemId }, s.Monitor).Children).WorkItemItemId);

            client.RemoveWorkItem(s.Url, s.Workspace.ItemId, changeSet.ItemId, task.ItemId, s.Monitor);
            // Unlinking empties the task's change set list on the server.
            Assert.Empty(task.ChangeSetIds);

            client.SubmitForReview(new ParmsPostSubmitForReview() {
                repositoryUrl = s.Url, workspaceItemId = s.Workspace.ItemId, changeSetItemIds = new[] { changeSet.ItemId },
                workItemItemId = task.ItemId, reviewerIds = new[] { bob.ItemId }
            }, s.Monitor);
            // Submitting for review relinks the change set, marks it complete, and records the
            // reviewer on the task.
            Assert.True(changeSet.Complete);
            Assert.Equal(new[] { changeSet.ItemId }, task.ChangeSetIds);
            Assert.Equal(new[] { bob.ItemId }, task.ReviewerIds);

            client.DeliverAndResolve(new ParmsPostDeliverAndResolve() {
                repositoryUrl = s.Url, workspaceItemId = s.Workspace.ItemId, changeSetItemIds = new[] { changeSet.ItemId }, workItemItemIds = new[] { task.ItemId }
            }, s.Monitor);
            RepoWorkspaceComponent stream = s.Stream.FindComponent(s.Component.ItemId);
            // Delivery appends the change set to the stream's history and updates the stream's
            // readme to the checked-in content and state.
            Assert.Equal(changeSet.ItemId, stream.History.Last());
            Assert.Equal("hello, world\n", Encoding.UTF8.GetString(s.Server.GetContent(stream.FindByPath("Project/readme.txt").StateId)));
            Assert.Equal(change.AfterStateId, stream.FindByPath("Project/readme.txt").StateId);
            Assert.Equal("Resolved", task.State);
            // Only the listed task is resolved; its parent release stays New.
            Assert.Equal("New", release.State);
        }
    }
}
