/*
 * Exercises FilesystemClient's workspace, stream, and component operations against the StandIn
 * repository. Results are read back through ScmClient or from the server objects. Read and
 * ComponentIds are the read-back helpers the tests share. The constructor connects to the sandbox,
 * and Dispose leaves teardown to the StandIn. The last two tests cover a component whose baseline
 * is missing from the server, and chunked detail queries in which unknown ids come back as nulls
 * at their positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.process.client.internalimpl;
using com.ibm.team.process.common;
using com.ibm.team.repository.service;
using com.ibm.team.scm;
using com.ibm.team.scm.client;
using com.ibm.team.scm.common;
using Xunit;

namespace FilesystemClient.Tests
{
    public class WorkspaceTests : IDisposable
    {
        private readonly StandIn s = new StandIn();
        private readonly com.ibm.team.filesystem.client.FilesystemClient client = com.ibm.team.filesystem.client.FilesystemClient.DefaultInstance;

        public WorkspaceTests()
        {
            FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(s.Sandbox, s.Monitor);
        }

        public void Dispose()
        {
            s.Dispose();
        }

        private Workspace Read(string workspaceItemId)
        {
            // Returns only the Workspace part of the ScmClient result.
            return ScmClient.DefaultInstance.GetWorkspace(s.Repository, workspaceItemId, s.Monitor).Workspace;
        }

        private string[] ComponentIds(string workspaceItemId)
        {
            // Component ids in the order the client returns them.
            return client.GetComponentsForWorkspace(s.Repository, workspaceItemId, s.Monitor).Select(c => c.ItemId).ToArray();
        }

        [Fact]
        public void AWorkspaceIsCreatedFromAStreamDuplicatedChangedAndDeleted()
        {
            List<Component> components = ScmClient.DefaultInstance.GetComponentsByWorkspace(s.Repository, s.Stream.ItemId, s.Monitor).ToList();
            // Created from the stream's components with the stream as source. The new workspace is
            // private, owned by the logged-in contributor, and flows to the stream.
            WorkspaceWorkingCopy created = client.CreateWorkspace(s.Repository, "Mine", "work", Read(s.Stream.ItemId), components, s.Monitor);

            Assert.Equal("Mine", Read(created.Workspace.ItemId).Name);
            Assert.Equal(s.Alice.ItemId, created.Workspace.Owner.ItemId);
            Assert.Equal("private", created.WorkspaceVisibility.Visibility);
            Assert.Equal(new[] { s.Component.ItemId }, ComponentIds(created.Workspace.ItemId));
            Assert.Equal(s.Stream.ItemId, s.Server.FindWorkspace(created.Workspace.ItemId).CurrentFlowTargetId);

            WorkspaceWorkingCopy copy = client.DuplicateWorkspace(s.Repository, "Copy", null, created.Workspace, s.Monitor);
            Assert.Equal(new[] { s.Component.ItemId }, ComponentIds(copy.Workspace.ItemId));
            // A duplicate's default flow target is the workspace it was copied from, not that
            // workspace's stream.
            Assert.Equal(created.Workspace.ItemId, s.Server.FindWorkspace(copy.Workspace.ItemId).DefaultFlowTargetId);

            // Renames the copy to Shared with a description and public visibility.
            client.SaveChangesToWorkspace(s.Repository, copy.Workspace.ItemId, "Shared", "for all", false, null, "public", null, null, null, null, null, s.Monitor);
            client.RenameWorkspace(s.Repository, created.Workspace, "Renamed", s.Monitor);
            List<WorkspaceWorkingCopy> mine = client.GetCurrentContributorWorkspaces(s.Repository, s.Monitor);
            // The contributor now owns three workspaces: the StandIn one, the renamed original,
            // and the shared copy. Sorting removes any dependence on the returned order.
            Assert.Equal(new[] { "Alice's workspace", "Renamed", "Shared" }, mine.Select(w => w.Workspace.Name).OrderBy(n => n));
            Assert.Equal("for all", mine.Single(w => w.Workspace.Name == "Shared").Workspace.Description);
            Assert.Equal("public", mine.Single(w => w.Workspace.Name == "Shared").WorkspaceVisibility.Visibility);

            client.DeleteWorkspace(s.Repository, created.Workspace.ItemId, "Renamed", false, s.Monitor);
            // After deletion, the lookup returns null.
            Assert.Null(client.GetWorkspace(s.Repository, created.Workspace.ItemId, true, s.Monitor));
        }

        [Fact]
        public void StreamsAreCreatedDuplicatedAndMadeFromASnapshot()
        {
            StreamWorkingCopy teamStream = client.CreateStream(s.Repository, "Team stream", null, s.TeamArea.ItemId,
                com.ibm.team.filesystem.client.FilesystemClient.TEAM_AREA, null, new List<Component>(), s.Monitor);
            Assert.Equal(s.TeamArea.ItemId, teamStream.TeamArea.ItemId);
            StreamWorkingCopy copy = client.DuplicateStream(s.Repository, s.Repository, "Copy", null, s.ProjectArea.ItemId,
                ScmClient.PROJECT_AREA, Read(s.Stream.ItemId), s.Monitor);
            Assert.Equal(new[] { s.Component.ItemId }, ComponentIds(copy.Stream.ItemId));

            RepoWorkspaceComponent inStream = s.Stream.FindComponent(s.Component.ItemId);
            // src/a.txt exists when the baseline is taken, while src/b.txt is added afterwards.
            inStream.AddVersionable("src/a.txt", false);
            RepoBaseline baseline = s.Server.CreateBaseline(s.Stream, s.Component.ItemId, "1.0");
            inStream.AddVersionable("src/b.txt", false);
            RepoSnapshot snapshot = s.Server.CreateSnapshot("Release", new[] { baseline });
            // The snapshot is passed to the client as a BaselineSet built from its id, its name,
            // and its single baseline.
            BaselineSet set = new BaselineSet {
                ItemId = snapshot.ItemId, Name = snapshot.Name,
                Baselines = new IBaselineHandle[] { new BaselineWorkingCopy { ItemId = baseline.ItemId, Repository = s.Repository } }
            };

            WorkspaceWorkingCopy fromSnapshot = client.CreateWorkspaceFromSnapshot(s.Repository, "Release work", null, set, s.Monitor);
            ComponentWorkingCopy component = client.GetComponentForWorkspace(s.Repository, fromSnapshot.Workspace, s.Component.ItemId, true, s.Monitor);
            Assert.Equal("1.0", component.BaselineName);
            Assert.Equal(2, component.BaselineId);
            // The workspace made from the snapshot holds the baseline's contents, so src lists
            // a.txt but not b.txt.
            Assert.Equal(new[] { "a.txt" }, ScmClient.DefaultInstance.GetVersionableForPath(s.Repository, fromSnapshot.Workspace.ItemId,
                s.Component.ItemId, "src", s.Monitor).Children.Select(v => v.Name));

            StreamWorkingCopy release = client.CreateStreamFromSnapshot(s.Repository, "Release", null, s.ProjectArea.ItemId, ScmClient.PROJECT_AREA, set, s.Monitor);
            Assert.Equal(new[] { s.Component.ItemId }, ComponentIds(release.Stream.ItemId));
            ProjectAreaWorkingCopy projectArea = ProcessClient.DefaultInstance.GetProjectAreaByUUID(s.Repository, s.ProjectArea.ItemId, s.Monitor);
            // The project area lists four streams, including the team-area stream.
            Assert.Equal(new[] { "Copy", "Release", "Stream", "Team stream" },
                client.GetStreamsForProjectArea(projectArea, s.Monitor).Select(w => w.Stream.Name).OrderBy(n => n));
            // The stream made from the snapshot comes out public.
            Assert.Equal("public", client.GetStream(projectArea, release.Stream.ItemId, true, s.Monitor).StreamVisibility.Visibility);
        }

        [Fact]
        public void ComponentsAndFlowTargetsOfAWorkspaceChange()
        {
            // An empty workspace with no source stream.
            Workspace workspace = client.CreateWorkspace(s.Repository, "Mine", null, null, new List<Component>(), s.Monitor).Workspace;
            RepoWorkspace other = s.Server.CreateWorkspace("Other stream", true, s.ProjectArea.ItemId, RepositoryStandIn.PROJECT_AREA);

            ComponentWorkingCopy created = Assert.Single(client.CreateNewComponentForWorkspace(s.Repository, workspace, "New",
                new SourceArtifactVisibility("private", null), s.Monitor));
            // A new component is owned by the logged-in contributor and keeps the private
            // visibility it was created with.
            Assert.Equal(s.Alice.ItemId, created.Owner.OwnerId);
            Assert.Equal("private", client.GetComponentForWorkspace(s.Repository, workspace, created.ItemId, true, s.Monitor).Visibility);

            client.RenameComponent(s.Repository, created.ItemId, "Renamed", s.Monitor);
            client.ChangeComponentOwner(s.Repository, created.ItemId, "Renamed", s.TeamArea.ItemId,
                com.ibm.team.filesystem.client.FilesystemClient.TEAM_AREA, "public", s.Monitor);
            // The access change comes after the owner change, so process_area wins over the public
            // visibility passed to the owner change.
            client.ChangeComponentAccess(s.Repository, created.ItemId, "process_area", s.ProjectArea.ItemId, s.Monitor);
            Assert.Equal("Renamed", Assert.Single(client.RefreshComponentsForWorkspace(s.Repository, workspace.ItemId, s.Monitor)).Name);
            ComponentWorkingCopy changed = client.GetComponentForWorkspace(s.Repository, workspace, created.ItemId, true, s.Monitor);
            Assert.Equal(s.TeamArea.ItemId, changed.Owner.OwnerId);
            Assert.Equal("process_area", changed.Visibility);
            // Process-area visibility is scoped to the project area.
            Assert.Equal(s.ProjectArea.ItemId, changed.ComponentVisibility.ProjectAreaIdForVisibility);

            client.AddOrChangeWorkspaceFlowTarget(s.Repository, workspace.ItemId, s.Repository, s.Stream.ItemId, true, false, true, s.Monitor);
            // Adds a second flow target, scoped to the new component only.
            client.ChangeComponentFlowTarget(s.Repository, workspace.ItemId, s.Repository, other.ItemId, new[] { created.ItemId }, s.Monitor);
            RepoWorkspace stored = s.Server.FindWorkspace(workspace.ItemId);
            Assert.Equal(s.Stream.ItemId, stored.CurrentFlowTargetId);
            // The stream is both the current and the default flow target, while the scoped target
            // keeps its own component list.
            Assert.Equal(s.Stream.ItemId, stored.DefaultFlowTargetId);
            Assert.Equal(new[] { created.ItemId }, stored.FlowTargets.Single(t => t.WorkspaceItemId == other.ItemId).ScopedComponentItemIds);

            // Deleting the only component returns an empty list and leaves the workspace with no
            // components.
            Assert.Empty(client.DeleteComponentFromWorkspace(s.Repository, workspace, created.ItemId, s.Monitor));
            Assert.Empty(ScmClient.DefaultInstance.GetComponentsByWorkspace(s.Repository, workspace.ItemId, s.Monitor));
        }

        [Fact]
        public void AComponentWithoutBaselineInfoIsNotFoundAsAWorkingCopy()
        {
            // A baseline is created and then dropped from the server's list, so the component
            // refers to a baseline the repository cannot describe.
            s.Server.Baselines.Remove(s.Server.CreateBaseline(s.Workspace, s.Component.ItemId, "Gone"));
            // In that case, no working copy is returned.
            Assert.Null(client.GetComponentForWorkspace(s.Repository, Read(s.Workspace.ItemId), s.Component.ItemId, true, s.Monitor));
        }

        [Fact]
        public void AWorkspaceTheRepositoryDoesNotHoldComesBackAsNullInItsPlace()
        {
            // Five queries: the stream, three ids the repository does not hold, and the stream
            // again.
            List<QueryWorkspace> queries = new List<QueryWorkspace> {
                new QueryWorkspace(s.Url, s.Stream.ItemId, true, false),
                new QueryWorkspace(s.Url, RepositoryStandIn.NewItemId(), false, false),
                new QueryWorkspace(s.Url, RepositoryStandIn.NewItemId(), false, false),
                new QueryWorkspace(s.Url, RepositoryStandIn.NewItemId(), false, false),
                new QueryWorkspace(s.Url, s.Stream.ItemId, false, false)
            };

            // chunks of two: the second holds only unknown ids
            List<WorkspaceDetailsDTO> details = client.GetWorkspaceDetails(queries, true, 2, s.Monitor);

            // The result keeps one entry per query, in query order.
            Assert.Equal(5, details.Count);
            Assert.Equal(s.Component.ItemId, Assert.Single(details[0].Components).ItemId);
            // Unknown ids come back as null at their own positions, including the whole chunk that
            // held only unknown ids.
            Assert.Equal(new WorkspaceDetailsDTO[3], details.GetRange(1, 3));
            Assert.Equal(s.Stream.ItemId, details[4].ItemId);
        }
    }
}
