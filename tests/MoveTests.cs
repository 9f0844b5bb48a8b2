/*
 * Checks renames and moves done through the client, both by sandbox path and directly in the
 * repository, and that workspace and disk agree afterwards. Each test loads the StandIn workspace
 * whole in its constructor. AssertAt checks that a path resolves in the workspace to the expected
 * item id and also exists on disk. Item ids are taken before each move, so identity is compared
 * and not just names. OtherComponent adds a second component to the workspace as the target of
 * cross-component moves.
 */
using System.Collections.Generic;
using System.IO;
using com.ibm.team.filesystem.client.operations;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.repository.service;
using com.ibm.team.scm;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    public class MoveTests : System.IDisposable
    {
        private readonly StandIn s = new StandIn();
        private readonly Client client = Client.DefaultInstance;

        public MoveTests()
        {
            client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, new[] { new Client.FoldersInComponent(s.Component.ItemId) }, s.Monitor);
        }

        public void Dispose()
        {
            s.Dispose();
        }

        /// <summary>
        /// Properties of a sandbox-relative path, in the form the repository-side move calls take
        /// them.
        /// </summary>
        private ResourcePropertiesDTO Properties(string path)
        {
            return client.GetResourceProperties(s.Sandbox, s.InSandbox(path), s.Monitor);
        }

        private void AssertAt(string path, string itemId)
        {
            Assert.Equal(itemId, s.InWorkspace(path).ItemId);
            // The path is the assertion message, so a failure shows which move left nothing on
            // disk.
            Assert.True(File.Exists(s.InSandbox(path)) || Directory.Exists(s.InSandbox(path)), path);
        }

        /// <summary>A second component of alice's workspace, as a move's target.</summary>
        private Component OtherComponent()
        {
            RepoComponent other = s.Server.CreateComponent("Other", s.ProjectArea.ItemId, RepositoryStandIn.PROJECT_AREA);
            s.Workspace.AddComponent(other);
            // Only item id, name and root folder handle are filled in on the Component handed to
            // the move.
            return new Component() { ItemId = other.ItemId, Name = other.Name, RootFolder = new FolderHandle() { ItemId = other.RootFolderId } };
        }

        [Fact]
        public void FilesAndFoldersMoveInTheSandboxAndTheWorkspace()
        {
            string readme = s.InWorkspace("Project/readme.txt").ItemId;
            string main = s.InWorkspace("Project/src/main.c").ItemId;
            client.Rename(s.Sandbox, "Project/readme.txt", "Project/README", s.Monitor);
            AssertAt("Project/README", readme);
            Assert.False(File.Exists(s.InSandbox("Project/readme.txt")));
            // Move takes parallel arrays: the nth source goes to the nth destination.
            client.Move(s.Sandbox, new[] { s.InSandbox("Project/src/main.c") }, new[] { s.InSandbox("Project/main.c") }, s.Monitor);
            AssertAt("Project/main.c", main);

            // The file is moved back on disk only, outside the client. CombineDeleteAdd then joins
            // the deleted old path and the added new path into one item, so the original item id
            // is found at src/main.c again.
            File.Move(s.InSandbox("Project/main.c"), s.InSandbox("Project/src/main.c"));
            client.CombineDeleteAdd(s.Sandbox, s.InSandbox("Project/main.c"), s.InSandbox("Project/src/main.c"), s.Monitor);
            AssertAt("Project/src/main.c", main);
            Assert.Null(s.InWorkspace("Project/main.c"));
        }

        [Fact]
        public void AMoveTakesSandboxRelativeNamesAndTheFullPathsAfterThem()
        {
            string readme = s.InWorkspace("Project/readme.txt").ItemId;
            string main = s.InWorkspace("Project/src/main.c").ItemId;
            // In one call, the first pair uses sandbox-relative names and the second uses full
            // paths.
            client.Move(s.Sandbox, new[] { "Project/readme.txt", s.InSandbox("Project/src/main.c") }, new[] { "Project/README", s.InSandbox("Project/main.c") }, s.Monitor);
            AssertAt("Project/README", readme);
            AssertAt("Project/main.c", main);
        }

        [Fact]
        public void FoldersMoveRenameAndGoInTheRepositoryAndTheSandboxFollows()
        {
            string src = s.InWorkspace("Project/src").ItemId;
            string readme = s.InWorkspace("Project/readme.txt").ItemId;
            // The new name comes before the old one, and the sandbox folder follows the rename in
            // the repository.
            client.RenameInRepository(s.Sandbox, Properties("Project/src"), "source", "src", s.Monitor);
            AssertAt("Project/source/main.c", s.InWorkspace("Project/source/main.c").ItemId);
            Assert.False(Directory.Exists(s.InSandbox("Project/src")));
            // The readme moves into the folder whose item id is src, now named source. The
            // trailing null arguments are left unset.
            client.MoveInRepository(s.Sandbox, Properties("Project/readme.txt"), s.Component.ItemId, s.Component.Name, src, null, null, null, s.Monitor);
            AssertAt("Project/source/readme.txt", readme);

            Component target = OtherComponent();
            // Moving the top folder to another component removes it from the first, keeps the
            // file's item id, and changes the component its share reports.
            Assert.True(new MoveInRepositoryOperation(Properties("Project"), target).Run(s.Monitor));
            Assert.Null(s.InWorkspace("Project"));
            Assert.Equal(readme, s.Workspace.FindComponent(target.ItemId).FindByPath("Project/source/readme.txt").ItemId);
            Assert.Equal(target.ItemId, Properties("Project/source/readme.txt").Share.ComponentItemId);

            // Delete takes sandbox-relative paths and removes the folder from both repository and
            // disk.
            client.DeleteInRepository(s.Sandbox, new List<string>() { "Project" }, s.Monitor);
            Assert.Null(s.Workspace.FindComponent(target.ItemId).FindByPath("Project"));
            Assert.False(Directory.Exists(s.InSandbox("Project")));
        }

        [Fact]
        public void AMoveInTheRepositoryStopsAtPendingChanges()
        {
            // Editing a file leaves a pending change, so the cross-component move returns false
            // and the file stays in the original component.
            File.WriteAllText(s.InSandbox("Project/readme.txt"), "changed");
            Assert.False(new MoveInRepositoryOperation(Properties("Project"), OtherComponent()).Run(s.Monitor));
            Assert.NotNull(s.InWorkspace("Project/readme.txt"));
        }
    }
}
