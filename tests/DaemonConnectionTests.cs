/*
 * Tests how connecting a sandbox through FSServiceInterfaceManager starts a daemon for it and
 * keeps the daemon's logins in step with the repositories registered on the client. Each test gets
 * a fresh temporary sandbox and a unique URL, created with RepositoryStandIn.Create and registered
 * for alice as a live repository. Dispose disconnects the sandbox, removes every registered
 * repository and deletes the directory. The daemon is found with FilesystemDaemon.Find, and the
 * tests check its LoggedIn map from URL to user and its Sandboxes list. The assembly attribute
 * below turns off test parallelization for the whole assembly, since these singletons are shared
 * by every test class.
 */
using System;
using System.IO;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.service.fsdaemon;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository.client.internalimpl;
using com.ibm.team.repository.common;
using com.ibm.team.repository.service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FilesystemClient.Tests
{
    public class DaemonConnectionTests : IDisposable
    {
        /// <summary>
        /// The GUIDs give each test instance its own sandbox path and repository URL, so state left
        /// in the static singletons cannot collide between tests.
        /// </summary>
        private readonly string sandbox = Path.Combine(Path.GetTempPath(), "fsclient-" + Guid.NewGuid().ToString("N"));
        private readonly string url = "https://jazz-" + Guid.NewGuid().ToString("N") + "/ccm";
        private readonly TeamRepository live;

        public DaemonConnectionTests()
        {
            Directory.CreateDirectory(sandbox);
            RepositoryStandIn.Create(url);
            live = AddRepository(url, "alice", TeamRepositoryState.Live);
        }

        public void Dispose()
        {
            // Disconnecting stops the daemon before the directory is deleted. The loop removes
            // every repository, including ones a test added, so the shared client starts the next
            // test empty.
            FSServiceInterfaceManager.DefaultInstance.Disconnect(sandbox, new NullProgressMonitor());
            foreach (ITeamRepository repository in TeamRepositoryClient.DefaultInstance.GetTeamRepositories())
            {
                TeamRepositoryClient.DefaultInstance.RemoveTeamRepository(repository);
            }
            RepositoryStandIn.Remove(url);
            Directory.Delete(sandbox, true);
        }

        /// <summary>
        /// The name, display name and URI are all the URL, and the password equals the user name.
        /// The state is set before the repository is added to the client.
        /// </summary>
        private static TeamRepository AddRepository(string repositoryUrl, string user, TeamRepositoryState state)
        {
            TeamRepository repository = new TeamRepository(new ConnectionInfo() {
                Name = repositoryUrl, DisplayName = repositoryUrl, RepositoryURI = repositoryUrl, UserName = user, Password = user
            });
            repository.State = state;
            TeamRepositoryClient.DefaultInstance.AddTeamRepository(repository);
            return repository;
        }

        [Fact]
        public void ConnectingASandboxStartsItsDaemonAndLogsInLiveRepositories()
        {
            // This offline repository at a second URL must not be logged in on the daemon, while
            // the live one is logged in as alice.
            TeamRepository offline = AddRepository(url + "/other", "bob", TeamRepositoryState.Offline);
            FSServiceInterfaceManager manager = FSServiceInterfaceManager.DefaultInstance;

            // Asking for a REST client is what connects the sandbox; the asserts after it check
            // that the daemon started as a side effect.
            Assert.NotNull(manager.GetFilesystemRestClient(sandbox, new NullProgressMonitor()));

            Assert.True(manager.IsDaemonRunning(sandbox));
            Assert.Contains(sandbox, manager.GetLocalFileAreas());
            FilesystemDaemon daemon = FilesystemDaemon.Find(sandbox);
            Assert.Equal("alice", daemon.LoggedIn[url]);
            Assert.False(daemon.LoggedIn.ContainsKey(offline.ConnectionInfo.RepositoryURI));
            Assert.Contains(sandbox, daemon.Sandboxes);

            manager.Disconnect(sandbox, new NullProgressMonitor());

            Assert.False(manager.IsDaemonRunning(sandbox));
            // The daemon reference taken before the disconnect is kept, so its sandbox list can be
            // seen emptied after the daemon is gone.
            Assert.Empty(daemon.Sandboxes);
            Assert.Null(FilesystemDaemon.Find(sandbox));
        }

        [Fact]
        public void ARepositoryLoggedInAfterTheSandboxConnectedIsLoggedInOnItsDaemonAndOutAgain()
        {
            // Going offline before connecting means the daemon starts with no login for this URL.
            // The later login and logout must reach the daemon that is already running.
            live.State = TeamRepositoryState.Offline;
            FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, new NullProgressMonitor());
            FilesystemDaemon daemon = FilesystemDaemon.Find(sandbox);
            Assert.False(daemon.LoggedIn.ContainsKey(url));

            live.Login(new NullProgressMonitor());
            Assert.Equal("alice", daemon.LoggedIn[url]);

            live.Logout();
            Assert.False(daemon.LoggedIn.ContainsKey(url));
        }

        [Fact]
        public void ARefusedLoginMarksOnlyThatRepository()
        {
            // This URL is never created through RepositoryStandIn, so its login is refused when
            // the sandbox connects.
            string unknownUrl = "https://nowhere-" + Guid.NewGuid().ToString("N") + "/ccm";
            TeamRepository refused = AddRepository(unknownUrl, "carol", TeamRepositoryState.Live);

            FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, new NullProgressMonitor());

            // The refusal is recorded on that repository alone, with its URL in the message. The
            // live repository is not marked and stays logged in.
            Assert.Equal(TeamRepositoryErrorState.RepositoryConnectionLost, refused.ErrorState);
            Assert.Contains(unknownUrl, refused.ErrorMessage);
            Assert.NotEqual(TeamRepositoryErrorState.RepositoryConnectionLost, live.ErrorState);
            Assert.Equal("alice", FilesystemDaemon.Find(sandbox).LoggedIn[url]);
        }

        [Fact]
        public void TheVersionCheckReportsAnIncompatibleDaemonInterface()
        {
            // The first check passes against the served versions. Then the served version of one
            // interface is swapped for "1.5.0", and the checker must report a status that is not
            // OK. The finally block restores the version because ServiceVersions is static and
            // shared with later tests.
            ILifecycleRestClient lifecycle = FSServiceInterfaceManager.DefaultInstance.GetServiceInterface<ILifecycleRestClient>(sandbox, new NullProgressMonitor());
            Assert.Equal(Status.OK_STATUS.Severity, FSDaemonVersionChecker.CheckVersion(lifecycle, new NullProgressMonitor()).Severity);

            string key = "com.ibm.team.filesystem.client.rest.IFilesystemRestClient";
            string served = FilesystemDaemon.ServiceVersions[key];
            FilesystemDaemon.ServiceVersions[key] = "1.5.0";
            try
            {
                Assert.NotEqual(Status.OK_STATUS.Severity, FSDaemonVersionChecker.CheckVersion(lifecycle, new NullProgressMonitor()).Severity);
            }
            finally
            {
                FilesystemDaemon.ServiceVersions[key] = served;
            }
        }
    }
}
