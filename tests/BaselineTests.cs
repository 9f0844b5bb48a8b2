using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using com.ibm.team.filesystem.client.operations;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.repository.service;
using com.ibm.team.scm.client;
using com.ibm.team.scm.common;
using com.ibm.team.scm.common.events;
using com.ibm.team.scm.common.wrappers;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    public class BaselineTests : IDisposable
    {
        private readonly StandIn s = new StandIn();

        public void Dispose()
        {
            s.Dispose();
        }

        [Fact]
        public void ABaselineHoldsTheCheckedInChangesAndASnapshotItsComponentsBaselines()
        {
            // The returned client is discarded; the call is only made ahead of the operations
            // below, which work on the same sandbox.
            com.ibm.team.filesystem.client.FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(s.Sandbox, s.Monitor);
            RepoWorkspaceComponent entry = s.Workspace.FindComponent(s.Component.ItemId);
            // This change set takes the new file; once the baseline exists, the test expects it to
            // be complete.
            RepoChangeSet changeSet = s.Server.CreateChangeSet(s.Workspace, s.Component.ItemId, s.Alice.ItemId, "new file", true);
            // The new file gets a fresh item id and its parent is the Project folder of the
            // workspace.
            RepoVersionable added = new RepoVersionable() { ItemId = RepositoryStandIn.NewItemId(), Name = "b.txt", ParentId = s.InWorkspace("Project").ItemId };
            s.Server.CheckIn(entry, changeSet, added.ItemId, added, Encoding.UTF8.GetBytes("b"));
            // The artifacts carry only the repository URL and the item ids, which is all the
            // baseline operation is given to find the workspace and component.
            var workspace = new WorkspaceArtifact(s.Sandbox, new WorkspaceSyncDTO() { RepositoryUrl = s.Url, WorkspaceItemId = s.Workspace.ItemId });
            var component = new ComponentArtifact(workspace, new ComponentSyncDTO() { ComponentItemId = s.Component.ItemId });

            var refreshed = new ManualResetEventSlim();
            // The listener filters on the workspace item id, so refresh events for other
            // workspaces do not release the wait.
            EventHandler<WorkspaceEventArgs> listener = (o, e) => { if (e.WorkspaceItemId == s.Workspace.ItemId) refreshed.Set(); };
            ScmEventMediator.DefaultInstance.WorkspaceRefreshed += listener;
            try
            {
                Assert.True(new CreateBaselineOperation(new List<ComponentArtifact>() { component }, "1.0", "first").Run(s.Monitor));
                // A successful Run alone is not enough: the test waits up to 5000 ms for the
                // refresh before it reads the baseline back.
                Assert.True(refreshed.Wait(5000));
            }
            finally
            {
                // The mediator is a static singleton, so a handler left subscribed would still
                // receive events in later tests.
                ScmEventMediator.DefaultInstance.WorkspaceRefreshed -= listener;
            }
            BaselineDTO baseline = Client.DefaultInstance.GetLatestBaselineInWorkspace(s.Repository, s.Workspace.ItemId, s.Component.ItemId, s.Sandbox, s.Monitor);
            Assert.Equal("1.0", baseline.Name);
            Assert.Contains(s.Server.FindBaseline(baseline.ItemId).Versionables, v => v.ItemId == added.ItemId);
            Assert.True(changeSet.Complete);
            // The null workspace argument lists the component's baselines from the repository,
            // newest first: "1.0" comes before INITIAL_BASELINE.
            Assert.Equal(new[] { "1.0", RepositoryStandIn.INITIAL_BASELINE },
                Client.DefaultInstance.GetBaselines(s.Repository, null, s.Component.ItemId, s.Monitor).BaselinesInRepository.Select(b => b.Name));

            var snapshot = new CreateSnapshotOperation(new WorkspaceWrapper(s.Url, s.Workspace.ItemId, s.Workspace.Name, null, null, false), null, "Release", "r", false);
            Assert.True(snapshot.Run(s.Monitor));
            // The snapshot is expected to hold exactly one baseline, the one created above, for
            // the single component.
            Assert.Equal(new[] { baseline.ItemId }, snapshot.Result.BaselineSet.BaselineItemIds);
            var read = ScmClient.DefaultInstance.GetWorkspace(s.Repository, s.Workspace.ItemId, s.Monitor).Workspace;
            BaselineSetWorkingCopy listed = Client.DefaultInstance.GetSnapshots(s.Repository, read, s.Monitor).Single();
            Assert.Equal("Release", listed.Name);
            Assert.Equal(new[] { baseline.ItemId }, listed.Baselines.Select(b => b.ItemId));

            // The snapshot is named by item id and its workspace by URL and id only; the workspace
            // name is null here, unlike when the snapshot was created.
            var wrapper = new SnapshotWrapper() { RepositoryURL = s.Url, ItemId = listed.ItemId, WorkspaceWrapper = new WorkspaceWrapper(s.Url, s.Workspace.ItemId, null, null, null, false) };
            Assert.True(new DeleteSnapshotOperation(wrapper).Run(s.Monitor));
            Assert.Empty(Client.DefaultInstance.GetSnapshots(s.Repository, read, s.Monitor));
        }

        [Fact]
        public void WithNoBaselineHistoryInTheWorkspaceTheLatestBaselineIsTheComponentsNewest()
        {
            // The 1.0 baseline is made in the stream, not in the workspace, so the first lookup
            // still expects INITIAL_BASELINE.
            s.Server.CreateBaseline(s.Stream, s.Component.ItemId, "1.0");
            BaselineDTO initial = Client.DefaultInstance.GetLatestBaselineInWorkspace(s.Repository, s.Workspace.ItemId, s.Component.ItemId, s.Sandbox, s.Monitor);
            Assert.Equal(RepositoryStandIn.INITIAL_BASELINE, initial?.Name);

            // A baseline made in the workspace and then removed from the server's list leaves the
            // lookup nothing of the workspace's own, so it expects the component's newest
            // baseline, 1.0 from the stream; the ?. turns a null result into a failed assertion
            // instead of an exception.
            s.Server.Baselines.Remove(s.Server.CreateBaseline(s.Workspace, s.Component.ItemId, "Gone"));
            BaselineDTO baseline = Client.DefaultInstance.GetLatestBaselineInWorkspace(s.Repository, s.Workspace.ItemId, s.Component.ItemId, s.Sandbox, s.Monitor);
            Assert.Equal("1.0", baseline?.Name);
        }
    }
}
