/*
 * Checks how the WorkspaceRegistry singleton caches components, streams, and workspaces for the
 * StandIn's project area and contributor. Get calls return what has already been read, so items
 * created on the server afterwards appear only after a matching Refresh call. The tests show this
 * by creating items after the first read. Because the registry is the shared default instance,
 * Dispose clears everything the tests added for this repository before the StandIn is torn down.
 * The last test builds a private registry through reflection so that it starts with no workspaces
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client.registry;
using com.ibm.team.process.client.internalimpl;
using com.ibm.team.process.common;
using com.ibm.team.repository.service;
using com.ibm.team.scm.common;
using Xunit;

namespace FilesystemClient.Tests
{
    public class WorkspaceRegistryTests : IDisposable
    {
        private readonly StandIn standIn = new StandIn();
        /// <summary>
        /// This is the shared default instance; Dispose removes what each test added to it.
        /// </summary>
        private readonly WorkspaceRegistry registry = WorkspaceRegistry.DefaultInstance;
        private readonly ProjectAreaWorkingCopy projectArea;

        public WorkspaceRegistryTests()
        {
            // Reads the project area working copy by the StandIn's project area id.
            projectArea = ProcessClient.DefaultInstance.GetProjectAreaByUUID(standIn.Repository, standIn.ProjectArea.ItemId, standIn.Monitor);
        }

        public void Dispose()
        {
            // These removals come before StandIn.Dispose, which unregisters the repository they
            // are keyed by.
            registry.RemoveProjectArea(projectArea);
            registry.RemoveComponentFolderRepository(standIn.Repository);
            registry.RemoveWorkspacesForRepository(standIn.Repository);
            standIn.Dispose();
        }

        private static List<string> Names(IEnumerable<ComponentWorkingCopy> components)
        {
            // Keeps the result order, since some assertions compare names in the order returned.
            return components.Select(c => c.Name).ToList();
        }

        [Fact]
        public void ComponentFoldersHoldTheComponentsOfTheProjectAreaAndOfTheContributor()
        {
            // The project area has to be added before the registry answers for it.
            registry.AddProjectArea(projectArea, standIn.Monitor);
            Assert.Equal(new[] { "Component" }, Names(registry.GetComponentsForProjectArea(projectArea, standIn.Monitor)));

            RepoComponent teamComponent = standIn.Server.CreateComponent("Team component", standIn.TeamArea.ItemId, RepositoryStandIn.TEAM_AREA);
            standIn.Server.CreateComponent("Alice's", standIn.Alice.ItemId, RepositoryStandIn.CONTRIBUTOR);
            // Components created after the first read are not in the cached answer.
            Assert.Equal(new[] { "Component" }, Names(registry.GetComponentsForProjectArea(projectArea, standIn.Monitor)));
            List<ComponentWorkingCopy> components = registry.RefreshComponentsForProjectArea(projectArea, standIn.Monitor);
            // A refresh picks up the component owned by the team area, but not the one owned by
            // the contributor.
            Assert.Equal(new[] { "Component", "Team component" }, Names(components));
            // The contributor-owned component is listed under the contributor instead.
            Assert.Equal(new[] { "Alice's" }, Names(registry.GetComponentsForContributor(standIn.Repository, standIn.Monitor)));

            // Only the team component is removed from the project area's cached list.
            registry.RemoveComponentsForProjectArea(projectArea, components.Where(c => c.ItemId == teamComponent.ItemId).ToList());
            Assert.Equal(new[] { "Component" }, Names(registry.GetComponentsForProjectArea(projectArea, false, standIn.Monitor)));
        }

        [Fact]
        public void StreamsAndWorkspacesAreReadFromTheRepositoryAndRefreshed()
        {
            registry.AddProjectArea(projectArea, standIn.Monitor);
            StreamWorkingCopy stream = Assert.Single(registry.GetStreamsInProjectArea(projectArea, standIn.Monitor));
            Assert.Equal(standIn.Stream.ItemId, stream.DTO.ItemId);
            Assert.Equal(new[] { "Component" }, Names(registry.GetComponentsForStream(stream, standIn.Monitor)));

            RepoWorkspace teamStream = standIn.Server.CreateWorkspace("Team stream", true, standIn.TeamArea.ItemId, RepositoryStandIn.TEAM_AREA);
            // The team stream created after the first read is not yet cached.
            Assert.Single(registry.GetCachedStreamsInProjectArea(projectArea));
            Assert.Equal(new[] { "Stream", "Team stream" }, registry.RefreshStreams(projectArea, standIn.Monitor).Select(s => s.DTO.Name).OrderBy(n => n));
            // After the refresh, the team stream is also among all streams the registry knows.
            Assert.Contains(registry.GetAllStreams(), s => s.DTO.ItemId == teamStream.ItemId);

            standIn.Stream.AddComponent(standIn.Server.CreateComponent("Second", standIn.ProjectArea.ItemId, RepositoryStandIn.PROJECT_AREA));
            StreamWorkingCopy cached = registry.GetStreamInProjectArea(projectArea, standIn.Stream.ItemId);
            // The component added on the server shows up once the cached stream's components are
            // refreshed.
            Assert.Equal(new[] { "Component", "Second" }, Names(registry.RefreshComponentsForStream(cached, standIn.Monitor)).OrderBy(n => n));

            RepoWorkspace mine = standIn.Workspace;
            // At this point the contributor owns only the StandIn workspace.
            WorkspaceWorkingCopy workspace = Assert.Single(registry.GetCurrentContributorRepositoryWorkspaces(standIn.Repository, standIn.Monitor));
            Assert.Equal(mine.ItemId, workspace.DTO.ItemId);
            Assert.Equal(new[] { "Component" }, Names(registry.GetComponentsForWorkspace(workspace, standIn.Monitor)));

            registry.RemoveWorkspacesForRepository(standIn.Repository);
            // Removing a repository's workspaces empties the cached list for its contributor.
            Assert.Empty(registry.GetCachedWorkspacesForCurrentContributor(standIn.Repository));
        }

        [Fact]
        public void WorkspacesAndStreamsMissingFromTheCacheAreAddedWhenRefreshed()
        {
            com.ibm.team.filesystem.client.FilesystemClient client = com.ibm.team.filesystem.client.FilesystemClient.DefaultInstance;
            // a registry that has read no workspaces yet
            WorkspaceRegistry fresh = (WorkspaceRegistry)Activator.CreateInstance(typeof(WorkspaceRegistry), true);
            // Seeds the fresh registry with the StandIn workspace.
            fresh.UpdateWorkspace(client.GetWorkspace(standIn.Repository, standIn.Workspace.ItemId, true, standIn.Monitor));
            Assert.Equal(standIn.Workspace.ItemId, Assert.Single(fresh.GetCurrentContributorRepositoryWorkspaces(standIn.Repository, standIn.Monitor)).DTO.ItemId);
            RepoWorkspace other = standIn.Server.CreateWorkspace("Other", false, standIn.Alice.ItemId, RepositoryStandIn.CONTRIBUTOR);
            WorkspaceWorkingCopy workspace = fresh.RefreshWorkspace(client.GetWorkspace(standIn.Repository, other.ItemId, true, standIn.Monitor), standIn.Monitor);
            // Refreshing a workspace that is not cached adds it, and later lookups return that
            // same instance.
            Assert.Same(workspace, fresh.GetWorkspace(standIn.Repository, other.ItemId));

            registry.AddProjectArea(projectArea, standIn.Monitor);
            Assert.Single(registry.GetStreamsInProjectArea(projectArea, standIn.Monitor));
            RepoWorkspace teamStream = standIn.Server.CreateWorkspace("Team stream", true, standIn.TeamArea.ItemId, RepositoryStandIn.TEAM_AREA);
            // The same holds for streams, using RefreshSteam on the shared registry.
            StreamWorkingCopy stream = registry.RefreshSteam(projectArea, teamStream.ItemId, standIn.Monitor);
            Assert.Same(stream, registry.GetStreamInProjectArea(projectArea, teamStream.ItemId));
        }
    }
}
