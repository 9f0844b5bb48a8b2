/*
 * Exercises locking and unlocking of sandbox files against the stream the workspace flows to. Each
 * test gets its own StandIn. The constructor loads the whole component into the sandbox, and
 * Dispose releases the StandIn. Locks are read straight from s.Server by stream, component and
 * item ids, so assertions check the repository rather than the client's view. The tests cover the
 * lock cache and its decorations, the sync cache noticing locks while the sandbox is current, the
 * several Run entry points, and flow targets that are not streams or are absent.
 */
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.client.operations;
using com.ibm.team.filesystem.client.registry;
using com.ibm.team.filesystem.common.exceptions;
using com.ibm.team.filesystem.common.wrappers;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.repository.service;
using com.ibm.team.scm.common.wrappers;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    public class LockTests : System.IDisposable
    {
        private readonly StandIn s = new StandIn();
        /// <summary>
        /// Full sandbox paths of the two files the tests lock, set once the workspace is loaded.
        /// </summary>
        private readonly string readme;
        private readonly string main;

        public LockTests()
        {
            Client.DefaultInstance.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId,
                new[] { new Client.FoldersInComponent(s.Component.ItemId) }, s.Monitor);
            readme = s.InSandbox("Project/readme.txt");
            main = s.InSandbox("Project/src/main.c");
        }

        public void Dispose()
        {
            s.Dispose();
        }

        /// <summary>
        /// Looks the lock up in the stream, not the workspace, using the file's item id from the
        /// workspace. The result is null when the file is unlocked there, which the unlock
        /// assertions rely on.
        /// </summary>
        private RepoLock LockOf(string path)
        {
            return s.Server.FindLock(s.Stream.ItemId, s.Component.ItemId, s.InWorkspace(path).ItemId);
        }

        [Fact]
        public void FilesAreLockedInTheFlowTargetStreamShownAndUnlocked()
        {
            // Locking goes to the current flow target, so the lock is found under the stream's id
            // and is owned by the sandbox user's contributor.
            Assert.True(LockResourcesOperation.Run(new List<string>() { readme }, s.Monitor));
            Assert.Equal(s.Alice.ItemId, LockOf("Project/readme.txt").ContributorId);
            RepoContributor bob = s.Server.CreateContributor("bob", "Bob");
            // A lock held by a second contributor is placed directly on the server, so the cache
            // has a team lock to report.
            s.Server.Lock(s.Stream.ItemId, s.Component.ItemId, s.InWorkspace("Project/src/main.c").ItemId, bob.ItemId);

            LockedResourcesCache cache = LockedResourcesCache.Instance;
            // The cache is filled from the client's list of locked resources; the reads below all
            // depend on this Update.
            cache.Update(Client.DefaultInstance.GetLockedResources(s.Sandbox, s.Monitor), s.Monitor);
            string fileId = s.InWorkspace("Project/readme.txt").ItemId;
            Assert.True(cache.GetLockInfo(fileId, s.Component.ItemId, s.Stream.ItemId).IsUserLock);
            Assert.NotNull(cache.GetLockDecoration(readme));
            // Team lock info is keyed by the plain concatenation of file, component and stream
            // item ids, in that order.
            Assert.Equal("Bob", cache.GetTeamLockInfo(s.InWorkspace("Project/src/main.c").ItemId + s.Component.ItemId + s.Stream.ItemId).ContributorName);
            Assert.Equal("Bob", cache.GetContributorName(bob.ItemId));
            // Only the second contributor's lock counts as a team lock; the user's own readme lock
            // is not included.
            Assert.Equal(1, cache.GetLockInfoForComponent(s.Component.ItemId).TeamLocksCount);

            // Mono's Dispatcher.Invoke does not return, so the unlock event (raised on a given dispatcher) is not run here.
            var bobs = new LockWrapper() { RepositoryURL = s.Url, StreamItemId = s.Stream.ItemId, ComponentItemId = s.Component.ItemId, FileItemId = LockOf("Project/src/main.c").VersionableId };
            UnlockLocksOperation unlockBobs = new UnlockLocksOperation(null, new List<LockWrapper>() { bobs });
            // Unlocking a lock the user does not own still returns true, lists it in
            // CurrentUserDoesntOwnLocks and leaves it on the server.
            Assert.True(unlockBobs.Run(s.Monitor));
            Assert.Single(unlockBobs.Result.CurrentUserDoesntOwnLocks);
            Assert.NotNull(LockOf("Project/src/main.c"));

            // The readme is named by workspace, component and file item ids rather than by path.
            var file = new FileItemWrapper() { Name = "readme.txt", FileItemId = fileId, ComponentId = s.Component.ItemId, WorkspaceId = s.Workspace.ItemId, RepositoryURL = s.Url };
            Assert.True(new UnlockResourcesOperation(null, new List<FileItemWrapper>() { file }).Run(s.Monitor));
            Assert.Null(LockOf("Project/readme.txt"));
        }

        [Fact]
        public void ALockMadeWhileTheSandboxIsCurrentShowsOnceTheCacheIsTold()
        {
            s.Server.Lock(s.Stream.ItemId, s.Component.ItemId, s.InWorkspace("Project/src/main.c").ItemId, s.Server.CreateContributor("bob", "Bob").ItemId);
            // While the sandbox is the current copy file area the sync cache follows lock changes.
            // The finally block unsets it, even if an assertion fails.
            SyncCache.Instance.SetCurrentCopyFileArea(s.Sandbox, s.Monitor);
            try
            {
                // The lock made directly on the server is polled for with SyncCacheTests.Until
                // rather than asserted at once.
                SyncCacheTests.Until(s, () => SandboxUtil.IsLocked(main));
                Assert.False(SandboxUtil.IsLocked(readme));

                Assert.True(LockResourcesOperation.Run(new List<string>() { readme }, s.Monitor));
                // A lock taken through the client must reach the cache as well, again by polling.
                SyncCacheTests.Until(s, () => SandboxUtil.IsLocked(readme));
            }
            finally
            {
                SyncCache.Instance.UnsetCurrentCopyFileArea(s.Monitor);
            }
        }

        [Fact]
        public void EachRunFormLocksAndUnlocks()
        {
            // Lock and unlock are each run three ways: properties plus an explicit stream list, a
            // path list, and a FileItemWrapper list. Each way is checked against the server.
            ResourcePropertiesDTO properties = Client.DefaultInstance.GetResourceProperties(s.Sandbox, main, s.Monitor);
            var streams = new[] { new WorkspaceWrapper(s.Url, s.Stream.ItemId, s.Stream.Name, null, null, true) };
            LockResourcesOperation.Run(new[] { properties }, streams, s.Monitor);
            Assert.NotNull(LockOf("Project/src/main.c"));
            // This unlock form returns an object rather than a bool, and only its being non-null
            // is asserted.
            Assert.NotNull(new UnlockResourcesOperation(null, null).Run(new List<string>() { main }, s.Monitor));
            Assert.Null(LockOf("Project/src/main.c"));

            var file = new FileItemWrapper() { Name = "main.c", FileItemId = properties.ItemId, ComponentId = s.Component.ItemId, WorkspaceId = s.Workspace.ItemId, RepositoryURL = s.Url };
            Assert.True(new LockResourcesOperation(new List<FileItemWrapper>() { file }).Run(s.Monitor));
            Assert.NotNull(LockOf("Project/src/main.c"));
            UnlockResourcesOperation.Run(null, new[] { properties }, streams, s.Monitor);
            Assert.Null(LockOf("Project/src/main.c"));
        }

        [Fact]
        public void AFileWhoseFlowTargetIsNoStreamIsRefusedAndOneWithoutFlowTargetSkipped()
        {
            // A workspace rather than a stream is made the current flow target, so locking must
            // throw FlowTargetIsNotStreamException.
            RepoWorkspace other = s.Server.CreateWorkspace("Other", false, s.Alice.ItemId, RepositoryStandIn.CONTRIBUTOR);
            s.Workspace.FlowTargets.Add(new RepoFlowTarget() { WorkspaceItemId = other.ItemId, RepositoryUrl = s.Url });
            s.Workspace.CurrentFlowTargetId = other.ItemId;
            Assert.Throws<FlowTargetIsNotStreamException>(() => LockResourcesOperation.Run(new List<string>() { readme }, s.Monitor));

            s.Workspace.FlowTargets.Clear();
            s.Workspace.CurrentFlowTargetId = null;
            // With no flow target at all, locking returns false for both files and places no lock
            // on the server.
            Assert.False(LockResourcesOperation.Run(new List<string>() { readme, main }, s.Monitor));
            Assert.Empty(s.Server.Locks);
        }
    }
}
