/*
 * Checks reads served by the repository rather than the sandbox: a file's content at a given
 * state, the last checked-in content of a changed file, flow-target information, the remote
 * children of a folder, and per-line blame. The constructor loads the workspace and keeps the
 * readme's versionable so its item and state ids can be passed along.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.repository.service;
using com.ibm.team.scm.rest.dto;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    public class RemoteContentTests : IDisposable
    {
        private readonly StandIn s = new StandIn();
        private readonly Client client = Client.DefaultInstance;
        private readonly RepoVersionable readme;

        public RemoteContentTests()
        {
            client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, new[] { new Client.FoldersInComponent(s.Component.ItemId) }, s.Monitor);
            readme = s.InWorkspace("Project/readme.txt");
        }

        public void Dispose()
        {
            s.Dispose();
        }

        [Fact]
        public void TheRepositoryGivesAFilesContentPreviousStateItemInfoAndBlame()
        {
            // GetRemoteFile returns a local path holding the content at that state, which is then
            // read.
            string remote = client.GetRemoteFile(s.Repository, s.Workspace.ItemId, s.Component.ItemId, readme.ItemId, readme.StateId, "readme.txt", s.Monitor);
            Assert.Equal("hello\n", File.ReadAllText(remote));

            File.WriteAllText(s.InSandbox("Project/readme.txt"), "changed\n");
            // The sandbox copy has changed, but the previous in-repository file still holds the
            // loaded content.
            Assert.Equal("hello\n", File.ReadAllText(client.GetPreviousInRepositoryFile(s.Sandbox, s.InSandbox("Project/readme.txt"))));

            string targetUrl, targetId, targetName;
            bool targetLoggedIn;
            Assert.True(client.GetFlowTargetInfo(s.Repository, s.InSandbox("Project/readme.txt"), s.Sandbox, null, null,
                out targetUrl, out targetLoggedIn, out targetId, out targetName, s.Monitor));
            Assert.Equal(new[] { s.Url, s.Stream.ItemId, "Stream" }, new[] { targetUrl, targetId, targetName });
            Assert.True(targetLoggedIn);

            // The file is added only in the stream's component, so its presence in the listing
            // shows the children come from the stream.
            s.Stream.FindComponent(s.Component.ItemId).AddVersionable("Project/new.txt", false);
            VersionableDTO project = client.GetRemoteItemInfo(s.Repository, s.InSandbox("Project/readme.txt"), s.Sandbox, s.Workspace.ItemId,
                s.Stream.ItemId, s.Url, s.Component.ItemId, "Project", s.Monitor);
            Assert.Equal(new[] { "new.txt", "readme.txt", "src" }, project.Children.Select(c => c.Name).OrderBy(n => n));

            RepoChangeSet changeSet = s.Server.CreateChangeSet(s.Workspace, s.Component.ItemId, s.Alice.ItemId, "Greet the world", true);
            s.Server.CheckIn(s.Workspace.FindComponent(s.Component.ItemId), changeSet, readme.ItemId, readme, Encoding.UTF8.GetBytes("hello\nworld\n"));
            string[] blame = client.GetBlame(new ParmsGetBlame() { workspaceItemId = s.Workspace.ItemId, componentItemId = s.Component.ItemId, fileItemId = readme.ItemId },
                s.Repository, s.Monitor);
            // One entry per line; the second line, added by this check-in, is attributed to the
            // new change set.
            Assert.Equal(new[] { "", changeSet.ItemId }, blame);
        }

        [Fact]
        public void ARemoteFileNeedsAFileNameAndAPreviousStateASharedFile()
        {
            // A file name that contains a folder separator is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => client.GetRemoteFile(s.Repository, s.Workspace.ItemId, s.Component.ItemId, readme.ItemId, readme.StateId,
                Path.Combine("Project", "readme.txt"), s.Monitor));

            File.WriteAllText(s.InSandbox("Project/added.txt"), "new\n");
            // A file that was never checked in has no previous repository state, so the lookup
            // throws exactly Exception.
            Assert.Throws<Exception>(() => client.GetPreviousInRepositoryFile(s.Sandbox, s.InSandbox("Project/added.txt")));
        }
    }
}
