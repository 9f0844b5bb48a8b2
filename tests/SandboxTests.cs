/*
 * Covers the sandbox life cycle through the client's default instance. This includes validating
 * and loading a workspace, unloading and reloading from a load rule, and loading changes made on
 * the server. It also covers sharing local folders to an existing or new workspace, resource
 * properties and MIME types, corruption and repair, sandbox-wide settings and permissions. Each
 * test creates and disposes its own StandIn in a using block, and results are checked both on disk
 * and on s.Server.
 */
using System.IO;
using System.Linq;
using System.Text;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.service;
using com.ibm.team.filesystem.service.fsdaemon;
using com.ibm.team.foundation.core.status;
using com.ibm.team.foundation.dtos;
using com.ibm.team.repository.service;
using com.ibm.team.scm;
using com.ibm.team.scm.client;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    public class SandboxTests
    {
        /// <summary>
        /// The shared default client; each test still works on its own StandIn sandbox.
        /// </summary>
        private static readonly Client client = Client.DefaultInstance;

        [Fact]
        public void LoadingAWorkspaceWritesItsFilesAndUnloadingRemovesThem()
        {
            using (StandIn s = new StandIn())
            {
                // Validation before loading lists a single share, whose resource path is the
                // component's top folder Project.
                LoadEvaluationDTO evaluation = client.ValidateLoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                Assert.Equal("Project", PathUtil.GetResourcePath(evaluation.SharesToLoad.Single().Path));

                // the component asked for whole
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, new[] { new Client.FoldersInComponent(s.Component.ItemId) }, s.Monitor);

                Assert.Equal("hello\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));
                Assert.True(File.Exists(s.InSandbox("Project/src/main.c")));
                Assert.True(Directory.Exists(s.InSandbox(FilesystemDaemon.METADATA_FOLDER)));
                // The load rule describing the current load is kept so the sandbox can be reloaded
                // after the unload.
                string loadRule = client.CreateLoadRule(s.Sandbox, null, null, s.Monitor).LoadRules.Single().LoadRule;

                // After the unload the folder is gone and GetTopLevelFolders returns null, not an
                // empty array.
                client.UnloadComponents(s.Sandbox, s.Repository, s.Workspace.ItemId, null, true, s.Monitor);

                Assert.False(Directory.Exists(s.InSandbox("Project")));
                Assert.Null(client.GetTopLevelFolders(s.Sandbox, s.Monitor));

                // Reloading from the saved load rule restores the same file content.
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, false, null, loadRule, null, null, s.Monitor);

                Assert.Equal("hello\n", File.ReadAllText(s.InSandbox("Project/readme.txt")));
            }
        }

        [Fact]
        public void ChangesMadeElsewhereAreReportedOutOfSyncAndLoaded()
        {
            using (StandIn s = new StandIn())
            {
                // A null folder list still loads the component's Project folder, which the later
                // checks rely on.
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                // The file is added on the server only, so the sandbox is now behind the
                // workspace.
                s.Server.AddFile(s.Workspace.FindComponent(s.Component.ItemId), "Project/added.txt", Encoding.UTF8.GetBytes("new"));

                // With the last flag false the check only reports. With it true, as below, the
                // missing file is also loaded.
                Assert.Single(client.GetOutOfSyncItems(s.Url, s.Workspace.ItemId, null, false, s.Monitor).OutOfSyncShares);
                Assert.False(File.Exists(s.InSandbox("Project/added.txt")));

                client.GetOutOfSyncItems(s.Url, s.Workspace.ItemId, null, true, s.Monitor);

                Assert.Equal("new", File.ReadAllText(s.InSandbox("Project/added.txt")));
                // After that load no share is out of sync any more.
                Assert.Empty(client.GetOutOfSyncItems(s.Url, s.Workspace.ItemId, null, false, s.Monitor).OutOfSyncShares);
            }
        }

        [Fact]
        public void FailuresOfLoadingAFileAndOfTheOutOfSyncCheckAreReported()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                RepoVersionable readme = s.InWorkspace("Project/readme.txt");

                // LoadFile reports failure through the status severity, and an unknown item id
                // gives ERROR rather than an exception.
                Assert.Equal(Severity.OK, client.LoadFile(s.Sandbox, s.Repository, s.Component.ItemId, readme.ItemId, readme.StateId, s.Monitor).Severity);
                Assert.Equal(Severity.ERROR, client.LoadFile(s.Sandbox, s.Repository, s.Component.ItemId, "_unknown", readme.StateId, s.Monitor).Severity);
                // An unknown workspace gives null OutOfSyncShares rather than throwing.
                Assert.Null(client.GetOutOfSyncItems(s.Url, "_unknown", null, false, s.Monitor).OutOfSyncShares);
            }
        }

        [Fact]
        public void SharingPutsLocalFoldersUnderSourceControlAndDescribesThem()
        {
            using (StandIn s = new StandIn())
            {
                Directory.CreateDirectory(s.InSandbox("Lib"));
                File.WriteAllText(s.InSandbox("Lib/lib.c"), "void f() {}\n");
                // Workspace and component are fetched through ScmClient because ShareToComponent
                // takes them as objects, not ids.
                Workspace workspace = ScmClient.DefaultInstance.GetWorkspace(s.Repository, s.Workspace.ItemId, s.Monitor).Workspace;
                Component component = ScmClient.DefaultInstance.GetComponentByIdFromWorkspace(s.Repository, s.Workspace.ItemId, s.Component.ItemId, s.Monitor);

                // Sharing checks in Lib and its file, and the content is then compared on the
                // server by state id.
                client.ShareToComponent(s.Sandbox, s.Repository, workspace, component, true, new[] { s.InSandbox("Lib") }, null, s.Monitor);

                RepoVersionable file = s.InWorkspace("Lib/lib.c");
                Assert.Equal("void f() {}\n", Encoding.UTF8.GetString(s.Server.GetContent(file.StateId)));
                Assert.Equal(new[] { "Lib" }, client.GetTopLevelFolders(s.Sandbox, s.Monitor));
                Assert.Equal(new[] { s.InWorkspace("Lib").ItemId }, client.GetRootVersionableIds(s.Sandbox, s.Monitor));
                bool otherName;
                // The shared folder counts as a top-level folder; the out flag is not checked.
                Assert.True(client.IsTopLevelFolder(s.Sandbox, s.InSandbox("Lib"), out otherName, s.Monitor));
                // Found by component and item id, the result is the sandbox-relative path.
                Assert.Equal("Lib/lib.c", client.FindShareableInSandbox(s.Sandbox, s.Url, s.Workspace.ItemId, s.Component.ItemId, file.ItemId, "file", s.Monitor));
                // The batch lookup keeps input order. The fresh unknown item id yields null in its
                // slot, while the known file gives its id and full path.
                Client.VersionableFullPath[] found = client.FindShareablesInSandbox(s.Sandbox, new[] {
                    new Client.VersionableSearchTuple(s.Url, s.Workspace.ItemId, s.Component.ItemId, RepositoryStandIn.NewItemId(), "file"),
                    new Client.VersionableSearchTuple(s.Url, s.Workspace.ItemId, s.Component.ItemId, file.ItemId, "file") }, s.Monitor);
                Assert.Null(found[0]);
                Assert.Equal(file.ItemId, found[1].VersionableId);
                Assert.Equal(s.InSandbox("Lib/lib.c"), found[1].FullPath);
                Assert.Equal("Lib/lib.c", client.GetSandboxPath(s.Sandbox, s.InSandbox("Lib/lib.c"), s.Monitor));
                // GetCopyFileArea maps a file path back to the root of its sandbox.
                Assert.Equal(s.Sandbox, client.GetCopyFileArea(s.InSandbox("Lib/lib.c")));

                ResourcePropertiesDTO properties = client.GetResourceProperties(s.Sandbox, s.InSandbox("Lib/lib.c"), s.Monitor);
                Assert.True(properties.Shared);
                Assert.Equal(file.StateId, properties.StateId);
                // A valid type is stored with a default dilemma; the dilemma's instruction only
                // matters for invalid types, as the next test shows.
                client.SetResourceProperties(s.Sandbox, s.InSandbox("Lib/lib.c"), new ParmsResourcePropertyChange() { mimeType = "text/x-c" }, new InvalidMimeTypeDilemma(), s.Monitor);
                Assert.Equal("text/x-c", client.GetResourcePropertiesFromOSPaths(new[] { s.InSandbox("Lib/lib.c") }, s.Monitor)[0].MimeType);
            }
        }

        [Fact]
        public void AnInvalidMimeTypeIsSetOnlyWhenTheDilemmaSaysContinue()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                InvalidMimeTypeDilemma dilemma = new InvalidMimeTypeDilemma();

                // A default dilemma cancels on an invalid type such as plain, and the file keeps
                // no MIME type.
                Assert.True(client.SetResourceProperties(s.Sandbox, "Project/readme.txt", new ParmsResourcePropertyChange() { mimeType = "plain" }, dilemma, s.Monitor).Cancelled);
                Assert.Null(client.GetResourceProperties(s.Sandbox, s.InSandbox("Project/readme.txt"), s.Monitor).MimeType);

                // Once the general instruction is continue, the same invalid type is stored.
                dilemma.InvalidMimeDilemmaGeneralInstruction = "continue";
                Assert.False(client.SetResourceProperties(s.Sandbox, "Project/readme.txt", new ParmsResourcePropertyChange() { mimeType = "plain" }, dilemma, s.Monitor).Cancelled);
                Assert.Equal("plain", client.GetResourceProperties(s.Sandbox, s.InSandbox("Project/readme.txt"), s.Monitor).MimeType);
            }
        }

        [Fact]
        public void ASandboxIsRepairedAndItsSettingsReadBackAsWritten()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                bool corrupt = false;
                // The listener is added on the sandbox's notification channel under the same name
                // the client then registers for corruption.
                FSServiceInterfaceManager.DefaultInstance.GetNotificationChannel(s.Sandbox, s.Monitor).AddListener("corrupt", (o, e) => corrupt = true);
                client.RegisterCorruptionListener(s.Sandbox, "corrupt", true, s.Monitor);
                // Deleting the metadata folder corrupts the sandbox. The next request still
                // answers but raises the corrupt event.
                Directory.Delete(s.InSandbox(FilesystemDaemon.METADATA_FOLDER));

                Assert.Equal(new[] { "Project" }, client.GetTopLevelFolders(s.Sandbox, s.Monitor));
                Assert.True(corrupt);
                // Repair returns true and recreates the metadata folder.
                Assert.True(client.Repair(s.Sandbox, false, s.Monitor));
                Assert.True(Directory.Exists(s.InSandbox(FilesystemDaemon.METADATA_FOLDER)));

                // These setters take no sandbox; the getters below read them back, with the
                // checkin policy read for this sandbox.
                client.SetCheckinPolicyOnAllCfas(true, s.Monitor);
                client.SetMaximumThreadsOnAllSandboxes(7, s.Monitor);
                client.PostSyncViewFilters(true, 20, true, s.Monitor);
                client.SetMaxChangesInChangesets(30, s.Monitor);
                client.EnableSandboxListening(s.Monitor);
                bool hideEmptyBaselines, allFlowTargets;
                int maxChanges;
                // Only the two flags are checked on read-back; the count of 20 passed above is
                // not.
                client.GetSyncViewFilters(out hideEmptyBaselines, out maxChanges, out allFlowTargets, s.Monitor);

                Assert.True(client.GetCheckinPolicy(s.Sandbox).AutoCheckin);
                Assert.Equal(7, client.GetMaximumThreads(s.Monitor));
                Assert.True(hideEmptyBaselines && allFlowTargets);
                Assert.Equal(30, client.GetMaxChangesInChangesets(s.Monitor));
                Assert.True(FilesystemDaemon.Listening);
                // Listening is switched back off once it has been checked.
                client.DisableSandboxListening(s.Monitor);
                Assert.Equal(s.Repository, Assert.Single(client.GetKnownRepositories(s.Monitor)));
                // The only known repository is this test's, and none is due for logout.
                Assert.Empty(client.GetRepositoriesToLogoutFrom(s.Monitor));

                RepoVersionable readme = s.InWorkspace("Project/readme.txt");
                // The read scope defers to the team area, and the server's versionable records
                // that deferral.
                client.SetVersionablePermissions(new ParmsSetVersionablePermissionsRequest() {
                    workspace = new ParmsWorkspace() { repositoryUrl = s.Url, workspaceItemId = s.Workspace.ItemId },
                    componentItemId = s.Component.ItemId, versionableItemIds = new[] { readme.ItemId },
                    readScope = new ParmsReadScope() { scope = "process_area", defer_to = s.TeamArea.ItemId }
                }, s.Monitor);
                Assert.Equal(s.TeamArea.ItemId, s.InWorkspace("Project/readme.txt").ReadScopeDefersToId);

                // DisposeCFA stops the sandbox's daemon.
                client.DisposeCFA(s.Sandbox, s.Monitor);
                Assert.False(FSServiceInterfaceManager.DefaultInstance.IsDaemonRunning(s.Sandbox));
            }
        }

        [Fact]
        public void SharingToANewWorkspaceCreatesTheWorkspaceAndAComponentHoldingTheFolder()
        {
            using (StandIn s = new StandIn())
            {
                Directory.CreateDirectory(s.InSandbox("App"));
                File.WriteAllText(s.InSandbox("App/app.c"), "int app;\n");
                // The stream is passed as the seed workspace.
                Workspace seed = ScmClient.DefaultInstance.GetWorkspace(s.Repository, s.Stream.ItemId, s.Monitor).Workspace;
                string workspaceId = null;
                // workspaceId goes in as null and comes back through ref as the id of the created
                // workspace.
                Client.DefaultInstance.ShareToNewWorkspace(ref workspaceId, s.Sandbox, s.Repository, "Shared", seed, null, true, new[] { s.InSandbox("App") }, null, s.Monitor);
                RepoWorkspace created = s.Server.FindWorkspace(workspaceId);
                Assert.Equal("Shared", created.Name);
                // A component named after the new workspace is created to hold the shared folder.
                RepoComponent component = s.Server.Components.Single(c => c.Name == "Shared");
                Assert.NotNull(created.FindComponent(component.ItemId).FindByPath("App/app.c"));
                Assert.Equal(new[] { "App" }, Client.DefaultInstance.GetTopLevelFolders(s.Sandbox, s.Monitor));
            }
        }
    }
}
