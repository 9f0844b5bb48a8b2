/*
 * Drives the SyncCache singleton and the client's ignore-rule calls against a sandbox loaded from
 * the StandIn workspace. Until is how the tests wait: it listens for scheduled-update events from
 * the sync events mediator and rechecks its condition after each one, for up to 30 seconds in
 * total. The first test follows a file from a local edit through check-in, then an incoming
 * change, then an out-of-sync workspace. The second test plugs ProjectsCache in as
 * CurrentSyncCache so that ignore status shows up in sync status. The third test shows that rules
 * on an unshared folder are rejected. The first two tests restore the singleton in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.common.events;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.repository;
using com.ibm.team.repository.service;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    /// <summary>
    /// Each test creates and disposes its own StandIn inside a using block rather than through a
    /// class field.
    /// </summary>
    public class SyncCacheTests
    {
        private static readonly Client client = Client.DefaultInstance;

        /// <summary>A client's cache: it shows the projects it registers, with their ignored resources.</summary>
        private class ProjectsCache : SyncCache_Common
        {
            public ProjectsCache(string project)
            {
                // Stores the project path under itself in the path2Projects table inherited from
                // SyncCache_Common. The ignore test passes the sandbox's Project folder.
                path2Projects[project] = new HashSet<object>() { project };
            }

            public override SyncInfo GetSyncStatus(string resourcePath)
            {
                // The base status is reused as is, except that its Ignored flag is overwritten
                // with the ignore lookup.
                SyncInfo info = base.GetSyncStatus(resourcePath);
                info.Ignored = IsIgnored(resourcePath);
                return info;
            }
        }

        /// <summary>Waits, update after update of the cache (its scheduled-updates event with nothing left to do), until the condition holds.</summary>
        internal static void Until(StandIn s, Func<bool> condition)
        {
            // The event is auto-reset, so each Set releases exactly one wait. A signal raised
            // while the condition is being checked stays pending until the next WaitOne, so it is
            // not lost.
            using (AutoResetEvent updated = new AutoResetEvent(false))
            {
                SyncEventsMediator.ScheduledUpdatesHandler handler = (o, e) => {
                    // Events for other copy file areas, and updates that still report sync view,
                    // ignored or locked work, do not wake the waiter.
                    if (e.CFA == s.Sandbox && !e.SyncView && !e.IgnoredResources && !e.LockedResources)
                    {
                        updated.Set();
                    }
                };
                // The handler is subscribed before the first condition check, so an update that
                // lands between the check and the wait is still seen.
                SyncEventsMediator.DefaultInstance.ScheduledUpdatesEvent += handler;
                try
                {
                    // A single deadline covers the whole wait, not each update.
                    DateTime until = DateTime.Now.AddSeconds(30);
                    while (!condition())
                    {
                        // The remaining time is clamped at zero because WaitOne rejects negative
                        // timeouts. For example, 31 seconds in, the remaining time is about minus
                        // one second, so WaitOne(0) runs and the assertion fails unless a signal
                        // is already pending.
                        Assert.True(updated.WaitOne(until - DateTime.Now > TimeSpan.Zero ? until - DateTime.Now : TimeSpan.Zero));
                    }
                }
                finally
                {
                    // The mediator outlives the test. A handler left attached would later call Set
                    // on an event that the using block has disposed.
                    SyncEventsMediator.DefaultInstance.ScheduledUpdatesEvent -= handler;
                }
            }
        }

        [Fact]
        public void TheCacheFollowsTheSandboxFromEditToCheckIn()
        {
            SyncCache cache = SyncCache.Instance;
            using (StandIn s = new StandIn())
            {
                try
                {
                    client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                    RepoVersionable readme = s.InWorkspace("Project/readme.txt");
                    string path = s.InSandbox("Project/readme.txt");
                    cache.SetCurrentCopyFileArea(s.Sandbox, s.Monitor);
                    // Setting the copy file area builds the sync view asynchronously, so the test
                    // waits for it.
                    Until(s, () => cache.GetSyncView() != null);
                    Assert.Equal(s.Workspace.ItemId, cache.GetLoadedWorkspaces().Single().ItemId);
                    Assert.True(cache.IsLoadedComponent(s.Url, s.Workspace.ItemId, s.Component.ItemId));
                    Assert.Equal("Component", cache.GetComponentName(s.Component.ItemId));
                    // The cache keeps the old component name until its next update; the assertion
                    // after the edit's update shows the new one.
                    client.RenameComponent(s.Repository, s.Component.ItemId, "Renamed", s.Monitor);
                    Assert.Equal("Alice's workspace -> Stream", cache.GetSyncViewDescription());
                    Assert.Equal("No pending changes", cache.GetSandboxSyncStatus());

                    File.WriteAllText(path, "changed\n");
                    // Raising the sync cache event asks the cache to refresh after the file write.
                    PendingChangesSynchronizer.RaiseSyncCacheEvent();
                    // A locally edited file that is not yet checked in shows as unresolved.
                    Until(s, () => cache.GetSyncStatus(path).Unresolved);
                    Assert.Equal("Renamed", cache.GetComponentName(s.Component.ItemId));
                    Assert.Equal(Client.SyncStatus.Unresolved, client.GetSyncStatus(s.Sandbox, path, s.Monitor));
                    Assert.Equal(new[] { readme.ItemId }, cache.GetTargetVersionableIdsForLocalChange(path, s.Monitor));

                    string announced = null;
                    // Captures the change set id announced on check-in. The handler is detached
                    // right after the check-in so later events do not overwrite the value.
                    EventHandler<NewChangeSetEventArgs> announce = (o, e) => announced = e.changeSetId;
                    FilesystemEventMediator.DefaultInstance.NewChangeSetAdded += announce;
                    string changeSet = client.CheckInChanges(s.Sandbox, path, s.Monitor).CommittedChangeSetIds.Single();
                    FilesystemEventMediator.DefaultInstance.NewChangeSetAdded -= announce;
                    Assert.Equal(changeSet, announced);
                    // Status here is queried by the sandbox-relative path, while elsewhere it is
                    // queried by the full path.
                    Until(s, () => cache.GetSyncStatus("Project/readme.txt").Outgoing);
                    Assert.False(cache.GetSyncStatus(path).Unresolved);
                    OutgoingFileSyncInformation[] outgoing;
                    cache.GetChangesetDataForOutgoingFilesByPath(new[] { "Project/readme.txt" }, out outgoing, s.Monitor);
                    Assert.Equal(changeSet, outgoing.Single().changesetId);
                    Assert.StartsWith("1 outgoing change", cache.GetSandboxSyncStatus());
                    string previous;
                    Assert.True(client.GetPreviousStateId(readme.ItemId, out previous));
                    // After check-in, the previous state id is the readme's state before the edit.
                    Assert.Equal(readme.StateId, previous);

                    // Resetting rebuilds the sync view, and the outgoing status survives the
                    // rebuild.
                    cache.ResetCurrentCopyFileArea(s.Monitor);
                    Until(s, () => cache.GetSyncView() != null);
                    Assert.True(cache.GetSyncStatus(path).Outgoing);

                    RepoWorkspaceComponent stream = s.Stream.FindComponent(s.Component.ItemId);
                    // The change set is made on the stream directly on the server. Since the
                    // workspace flows to that stream, it should appear as incoming.
                    RepoChangeSet incoming = s.Server.CreateChangeSet(s.Stream, s.Component.ItemId, s.Alice.ItemId, "Incoming", false);
                    RepoVersionable main = stream.FindByPath("Project/src/main.c");
                    s.Server.CheckIn(stream, incoming, main.ItemId, main, Encoding.UTF8.GetBytes("int main() { return 1; }\n"));
                    PendingChangesSynchronizer.RaiseSyncCacheEvent();
                    Until(s, () => cache.GetSyncStatus("Project/src/main.c").Incoming);
                    IncomingFileSyncInformation[] incomingFiles;
                    cache.GetChangesetDataForIncomingFilesByPath(new[] { "Project/src/main.c" }, out incomingFiles, s.Monitor);
                    Assert.Equal(incoming.ItemId, incomingFiles.Single().sourceChangesetId);

                    // A file is added to the workspace on the server without going through the
                    // client, so the loaded component falls out of sync. It is reported by its
                    // renamed component name.
                    s.Server.AddFile(s.Workspace.FindComponent(s.Component.ItemId), "Project/other.txt", Encoding.UTF8.GetBytes("other\n"));
                    List<string> outOfSync;
                    Assert.True(client.AreThereOutofSyncWorkspaces(out outOfSync, s.Monitor));
                    Assert.Equal("Renamed", outOfSync.Single());
                }
                finally
                {
                    // Unsetting releases the singleton's hold on the sandbox before the StandIn
                    // deletes it. The assertions after it show that the sync view is cleared and
                    // the daemon has stopped.
                    cache.UnsetCurrentCopyFileArea(s.Monitor);
                }
                Assert.Null(cache.GetSyncView());
                Assert.False(FSServiceInterfaceManager.DefaultInstance.IsDaemonRunning(s.Sandbox));
            }
        }

        [Fact]
        public void IgnoreRulesMarkTheFilesAndFoldersOfTheProjects()
        {
            using (StandIn s = new StandIn())
            {
                ProjectsCache cache = new ProjectsCache(s.InSandbox("Project"));
                // The custom cache is installed before loading, so status queries go through
                // ProjectsCache.
                SyncCache.Instance.CurrentSyncCache = cache;
                try
                {
                    client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                    Directory.CreateDirectory(s.InSandbox("Project/bin"));
                    File.WriteAllText(s.InSandbox("Project/bin/app.exe"), "");
                    File.WriteAllText(s.InSandbox("Project/src/main.o"), "");
                    // The bin rule is not recursive, while the *.o rule below is recursive and so
                    // reaches Project/src/main.o.
                    ParmsJazzIgnoreRule bin = new ParmsJazzIgnoreRule() { sandboxPath = s.Sandbox, path = "Project", pattern = "bin" };
                    client.AddIgnorePatterns(s.Sandbox, s.Url, s.Workspace.ItemId, new[] {
                        bin, new ParmsJazzIgnoreRule() { sandboxPath = s.Sandbox, path = "Project", pattern = "*.o", recursive = true }
                    }, s.Monitor);
                    SyncCache.Instance.SetCurrentCopyFileArea(s.Sandbox, s.Monitor);
                    Until(s, () => SyncCache.Instance.IsIgnored(s.InSandbox("Project/bin/app.exe")));

                    Assert.True(SyncCache.Instance.GetSyncStatus(s.InSandbox("Project/src/main.o")).Ignored);
                    Assert.False(SyncCache.Instance.GetSyncStatus(s.InSandbox("Project/readme.txt")).Ignored);
                    // Only the recursive rule applies at the src folder.
                    Assert.Equal(new[] { "*.o" }, client.GetIgnorePatterns(s.Sandbox, new[] { s.InSandbox("Project/src/main.c") }, s.Monitor).Select(r => r.Pattern));
                    // With the true flag, the Project folder reports both rules.
                    Assert.Equal(2, client.GetIgnorePatterns(s.Sandbox, new[] { "Project" }, true, s.Monitor).Length);
                    // Adding the rules writes an ignore file into Project, and it shows up as the
                    // only unresolved local change.
                    Assert.Equal(new[] { "Project/.jazzignore" }, client.GetRefreshSyncView(s.Sandbox, s.Monitor).Workspaces.Single().Components.Single()
                        .Unresolved.SelectMany(f => f.LocalChanges).Select(c => c.Path));

                    client.RemoveIgnorePatterns(s.Sandbox, s.Url, s.Workspace.ItemId, new[] { bin }, s.Monitor);
                    // Removing the bin rule un-ignores app.exe, while the *.o rule still applies.
                    Until(s, () => !SyncCache.Instance.IsIgnored(s.InSandbox("Project/bin/app.exe")));
                    Assert.True(SyncCache.Instance.GetSyncStatus(s.InSandbox("Project/src/main.o")).Ignored);
                }
                finally
                {
                    SyncCache.Instance.UnsetCurrentCopyFileArea(s.Monitor);
                    // Clearing CurrentSyncCache keeps ProjectsCache from serving later tests.
                    SyncCache.Instance.CurrentSyncCache = null;
                }
            }
        }

        [Fact]
        public void AddingOrRemovingARuleOutsideTheWorkspaceFails()
        {
            using (StandIn s = new StandIn())
            {
                client.LoadWorkspace(s.Sandbox, s.Repository, s.Workspace.ItemId, null, s.Monitor);
                Directory.CreateDirectory(s.InSandbox("Unshared"));
                // Unshared is a plain folder created after the load, so it belongs to no loaded
                // component.
                ParmsJazzIgnoreRule[] rules = { new ParmsJazzIgnoreRule() { sandboxPath = s.Sandbox, path = "Unshared", pattern = "*.o" } };

                Assert.Throws<TeamRepositoryException>(() => client.AddIgnorePatterns(s.Sandbox, s.Url, s.Workspace.ItemId, rules, s.Monitor));
                Assert.Throws<TeamRepositoryException>(() => client.RemoveIgnorePatterns(s.Sandbox, s.Url, s.Workspace.ItemId, rules, s.Monitor));
                // Neither failed call leaves an ignore file behind.
                Assert.False(File.Exists(s.InSandbox("Unshared/.jazzignore")));
            }
        }
    }
}
