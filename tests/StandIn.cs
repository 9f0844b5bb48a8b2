using System;
using System.IO;
using System.Text;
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
    /// a stream owned by the project area holding one component with the files Project/readme.txt and
    /// Project/src/main.c, alice's workspace on that stream (same component configuration, the stream
    /// as flow target), and an empty sandbox folder.
    /// Dispose disconnects the sandbox and removes it all.
    /// </summary>
    public class StandIn : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps RepositoryStandIn entries, which are created and removed
        /// by URL, apart between tests.
        /// </summary>
        public readonly string Url = "https://jazz-" + Guid.NewGuid().ToString("N") + "/ccm";
        public readonly string Sandbox = Path.Combine(Path.GetTempPath(), "fsclient-" + Guid.NewGuid().ToString("N"));
        public readonly RepositoryStandIn Server;
        public readonly TeamRepository Repository;
        public readonly RepoProjectArea ProjectArea;
        public readonly RepoTeamArea TeamArea;
        public readonly RepoContributor Alice;
        public readonly RepoComponent Component;
        public readonly RepoWorkspace Stream;
        public readonly RepoWorkspace Workspace;

        public StandIn()
        {
            // The sandbox folder is created empty; it holds no metadata until a client call
            // touches it.
            Directory.CreateDirectory(Sandbox);
            Server = RepositoryStandIn.Create(Url);
            ProjectArea = Server.CreateProjectArea("Project");
            TeamArea = Server.CreateTeamArea(ProjectArea.ItemId, "Team");
            Alice = Server.CreateContributor("alice", "Alice");
            Component = Server.CreateComponent("Component", ProjectArea.ItemId, RepositoryStandIn.PROJECT_AREA);
            Stream = Server.CreateWorkspace("Stream", true, ProjectArea.ItemId, RepositoryStandIn.PROJECT_AREA);
            RepoWorkspaceComponent files = Stream.AddComponent(Component);
            Server.AddFile(files, "Project/readme.txt", Encoding.UTF8.GetBytes("hello\n"));
            Server.AddFile(files, "Project/src/main.c", Encoding.UTF8.GetBytes("int main() { return 0; }\n"));
            Workspace = Server.CreateWorkspace("Alice's workspace", false, Alice.ItemId, RepositoryStandIn.CONTRIBUTOR);
            Workspace.Components.Add(files.Copy());
            Workspace.FlowTargets.Add(new RepoFlowTarget() { WorkspaceItemId = Stream.ItemId, RepositoryUrl = Url });
            // The stream is both the default and the current flow target.
            Workspace.DefaultFlowTargetId = Workspace.CurrentFlowTargetId = Stream.ItemId;
            Repository = new TeamRepository(new ConnectionInfo() {
                Name = Url, DisplayName = Url, RepositoryURI = Url, UserName = "alice", Password = "alice"
            });
            // The repository is set Live directly, without a login, so the client treats alice as
            // logged in.
            Repository.State = TeamRepositoryState.Live;
            TeamRepositoryClient.DefaultInstance.AddTeamRepository(Repository);
        }

        public IProgressMonitor Monitor
        {
            // Every access returns a new monitor that never cancels.
            get { return new NullProgressMonitor(); }
        }

        /// <summary>The full path of a sandbox relative path ('/' separated).</summary>
        public string InSandbox(string path)
        {
            return Path.Combine(Sandbox, path.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>The file or folder at a component relative path in alice's workspace (null when none).</summary>
        public RepoVersionable InWorkspace(string path)
        {
            return Workspace.FindComponent(Component.ItemId).FindByPath(path);
        }

        public void Dispose()
        {
            // The sandbox's daemon is disconnected and the repository unregistered before the
            // server data and the folder are removed.
            FSServiceInterfaceManager.DefaultInstance.Disconnect(Sandbox, new NullProgressMonitor());
            TeamRepositoryClient.DefaultInstance.RemoveTeamRepository(Repository);
            RepositoryStandIn.Remove(Url);
            // Directory.Delete throws on a missing folder, and a test may already have removed it.
            if (Directory.Exists(Sandbox))
            {
                Directory.Delete(Sandbox, true);
            }
        }
    }
}
