using System;
using System.IO;
using com.ibm.team.filesystem.client;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository.client.internalimpl;
using com.ibm.team.repository.common;
using com.ibm.team.repository.service;

namespace FilesystemClient.Tests
{
    /// <summary>
    /// Repository data for a test, set up through the stand-in's own calls: a live repository that the
    /// client knows and alice is logged in to, with a project area, a team area, alice as contributor,
    /// a stream owned by the project area holding one component, and an empty sandbox folder.
    /// Dispose disconnects the sandbox and removes it all.
    /// </summary>
    public class StandIn : IDisposable
    {
        public readonly string Url = "https://jazz-" + Guid.NewGuid().ToString("N") + "/ccm";
        public readonly string Sandbox = Path.Combine(Path.GetTempPath(), "fsclient-" + Guid.NewGuid().ToString("N"));
        public readonly RepositoryStandIn Server;
        public readonly TeamRepository Repository;
        public readonly RepoProjectArea ProjectArea;
        public readonly RepoTeamArea TeamArea;
        public readonly RepoContributor Alice;
        public readonly RepoComponent Component;
        public readonly RepoWorkspace Stream;

        public StandIn()
        {
            Directory.CreateDirectory(Sandbox);
            Server = RepositoryStandIn.Create(Url);
            ProjectArea = Server.CreateProjectArea("Project");
            TeamArea = Server.CreateTeamArea(ProjectArea.ItemId, "Team");
            Alice = Server.CreateContributor("alice", "Alice");
            Component = Server.CreateComponent("Component", ProjectArea.ItemId, RepositoryStandIn.PROJECT_AREA);
            Stream = Server.CreateWorkspace("Stream", true, ProjectArea.ItemId, RepositoryStandIn.PROJECT_AREA);
            Stream.AddComponent(Component);
            Repository = new TeamRepository(new ConnectionInfo() {
                Name = Url, DisplayName = Url, RepositoryURI = Url, UserName = "alice", Password = "alice"
            });
            Repository.State = TeamRepositoryState.Live;
            TeamRepositoryClient.DefaultInstance.AddTeamRepository(Repository);
        }

        public IProgressMonitor Monitor
        {
            get { return new NullProgressMonitor(); }
        }

        public void Dispose()
        {
            FSServiceInterfaceManager.DefaultInstance.Disconnect(Sandbox, new NullProgressMonitor());
            TeamRepositoryClient.DefaultInstance.RemoveTeamRepository(Repository);
            RepositoryStandIn.Remove(Url);
            if (Directory.Exists(Sandbox))
            {
                Directory.Delete(Sandbox, true);
            }
        }
    }
}
