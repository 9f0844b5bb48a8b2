/*
 * Exercises SandboxUtil's sandbox queries on a temporary folder that a fresh StandIn creates for
 * each test, because xUnit builds a new instance of this class for every test and calls Dispose
 * after it. The first test shows that a folder counts as a sandbox only after a REST client has
 * been obtained for it. The second test makes the sandbox current in the SyncCache singleton and
 * then unsets it. The third test loads the workspace and checks the share lookups. Dispose clears
 * the shared current copy file area and the daemon for NO_CFA before the StandIn deletes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.common;
using com.ibm.team.filesystem.common.wrappers;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    public class SandboxUtilTests : IDisposable
    {
        private readonly StandIn standIn = new StandIn();

        public void Dispose()
        {
            // ALoadedSandboxAnswersForItsShares leaves its sandbox current. Unsetting it here
            // keeps the SyncCache singleton from pointing at a folder that the StandIn is about to
            // delete.
            SyncCache.Instance.UnsetCurrentCopyFileArea(standIn.Monitor);
            // TheCurrentSandboxAnswersUntilItIsUnset ends with a daemon running for NO_CFA. This
            // stops it so it does not outlive the test.
            FSServiceInterfaceManager.DefaultInstance.Disconnect(FileSystemConstants.NO_CFA, standIn.Monitor);
            // This runs last: it disconnects the sandbox and deletes the folder that the two calls
            // above may still refer to.
            standIn.Dispose();
        }

        [Fact]
        public void FoldersOnDiskAreJudgedByTheirJazzMetadataFolder()
        {
            string sandbox = standIn.Sandbox;
            string nested = Path.Combine(sandbox, "Project", "src");
            Directory.CreateDirectory(nested);
            File.WriteAllText(Path.Combine(sandbox, "Top.sln"), string.Empty);
            File.WriteAllText(Path.Combine(nested, "Nested.sln"), string.Empty);
            // The folder holds solution files but no metadata yet, so it is not a sandbox.
            Assert.False(SandboxUtil.IsAnExistingSandbox(sandbox));

            // Obtaining a REST client for the folder is the step that turns it into a sandbox, as
            // the next assertion shows.
            FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, standIn.Monitor);

            Assert.True(SandboxUtil.IsAnExistingSandbox(sandbox));
            Assert.False(SandboxUtil.IsAnExistingSandbox(nested));
            Assert.Equal(sandbox, SandboxUtil.FindExistingSandboxInParentHieracrchy(nested));
            // The lookup walks up through parents, so a path that does not exist yet still
            // resolves to the enclosing sandbox.
            Assert.Equal(sandbox, SandboxUtil.FindExistingSandboxInParentHieracrchy(Path.Combine(nested, "new", "a.c")));
            string existing;
            // A sandbox cannot be created inside another one, and the enclosing sandbox comes back
            // through the out parameter.
            Assert.False(SandboxUtil.CanCreateAValidSandbox(Path.Combine(nested, "new"), out existing));
            Assert.Equal(sandbox, existing);
            // A new GUID-named folder has no sandbox above it, so creation is allowed and the out
            // parameter is null.
            Assert.True(SandboxUtil.CanCreateAValidSandbox(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), out existing));
            Assert.Null(existing);
            // Both the top-level and the nested solution files are found. They are sorted by name
            // because the order of the returned list is not part of the check.
            Assert.Equal(new[] { "Nested.sln", "Top.sln" }, SandboxUtil.EvaluateSolutions(sandbox, standIn.Monitor).Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(Path.Combine(sandbox, "Project"), SandboxUtil.GetATopLevelFolderInTheSandbox(sandbox));
        }

        [Fact]
        public void TheCurrentSandboxAnswersUntilItIsUnset()
        {
            string sandbox = standIn.Sandbox;
            SyncCache.Instance.SetCurrentCopyFileArea(sandbox, standIn.Monitor);

            Assert.True(SandboxUtil.IsCurrentSandbox(sandbox));
            Assert.True(SandboxUtil.IsCurrentSandbox(new SandboxItemWrapper(new DirectoryInfo(sandbox))));
            // A path several levels deep maps to its first-level folder under the sandbox, while
            // the sandbox root itself has no such folder.
            Assert.Equal(Path.Combine(sandbox, "Project"), SandboxUtil.GetTopLevelShareFolder(sandbox + "\\Project\\src\\a.cs"));
            Assert.Null(SandboxUtil.GetTopLevelShareFolder(sandbox));
            Assert.Null(SandboxUtil.GetShareRoot(Path.GetTempPath()));
            Assert.False(SandboxUtil.IsLocked(Path.Combine(sandbox, "a.cs")));
            // While a sandbox is current, acquiring a copy file area returns it.
            Assert.Equal(sandbox, CopyFileAreaUtils.DefaultInstance.AcquireACopyFileArea(standIn.Monitor));

            SandboxUtil.UnsetSandbox(standIn.Monitor, "Unset");

            Assert.False(SandboxUtil.IsCurrentSandbox(sandbox));
            FSServiceInterfaceManager.DefaultInstance.Disconnect(sandbox, standIn.Monitor);
            // Once the sandbox is unset and disconnected, acquisition falls back to NO_CFA and
            // starts a daemon for it.
            Assert.Equal(FileSystemConstants.NO_CFA, CopyFileAreaUtils.DefaultInstance.AcquireACopyFileArea(standIn.Monitor));
            Assert.True(FSServiceInterfaceManager.DefaultInstance.IsDaemonRunning(FileSystemConstants.NO_CFA));
        }

        [Fact]
        public void ALoadedSandboxAnswersForItsShares()
        {
            string sandbox = standIn.Sandbox;
            string project = Path.Combine(sandbox, "Project");
            string file = Path.Combine(project, "readme.txt");
            Client.DefaultInstance.LoadWorkspace(sandbox, standIn.Repository, standIn.Workspace.ItemId,
                new[] { new Client.FoldersInComponent(standIn.Component.ItemId) }, standIn.Monitor);
            // The sandbox is made current only after the load, so the share queries below see the
            // loaded component.
            SyncCache.Instance.SetCurrentCopyFileArea(sandbox, standIn.Monitor);

            Assert.Equal(project, SandboxUtil.GetShareRoot(file));
            Assert.Equal(project, SandboxUtil.GetShareRoot2(sandbox, file, standIn.Monitor));
            Assert.True(SandboxUtil.IsTopLevelFolder(project));
            Assert.False(SandboxUtil.IsTopLevelFile(file));

            SandboxItemWrapper item = new SandboxItemWrapper(new FileInfo(file));
            // FillInShareDetails copies the resource properties onto the wrapper. Afterwards the
            // wrapper reports itself shared, carries the component id, and holds the same
            // repository instance the StandIn registered.
            SandboxUtil.FillInShareDetails(item, Client.DefaultInstance.GetResourceProperties(sandbox, file, standIn.Monitor));
            Assert.True(item.IsShared);
            Assert.Equal(standIn.Component.ItemId, item.ComponentItemId);
            Assert.Same(standIn.Repository, item.Repository);
        }
    }
}
