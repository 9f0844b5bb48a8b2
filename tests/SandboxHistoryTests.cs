/*
 * Checks the sandbox history: grouping sandboxes by days since last use, treating the current
 * sandbox as just used, persisting entries to a file, and following workspace-tracking and filter
 * events from the event mediator. The two sandbox paths are unique temporary names that are never
 * created. Dispose clears the current sandbox and removes both entries because the history and the
 * client are shared default instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.common;
using com.ibm.team.filesystem.common.events;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    public class SandboxHistoryTests : IDisposable
    {
        private readonly string sandboxA = Path.Combine(Path.GetTempPath(), "fsclient-" + Guid.NewGuid().ToString("N"));
        private readonly string sandboxB = Path.Combine(Path.GetTempPath(), "fsclient-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Client.DefaultInstance.CurrentSandbox = null;
            SandboxHistoryManager.DefaultInstance.RemoveHistoryEntry(new SandboxWorkingCopy(sandboxA));
            SandboxHistoryManager.DefaultInstance.RemoveHistoryEntry(new SandboxWorkingCopy(sandboxB));
        }

        private static string DaysAgo(int days)
        {
            // A last-used time the given number of days before now, written as the string of
            // DateTime.ToBinary.
            return DateTime.UtcNow.AddDays(-days).ToBinary().ToString();
        }

        [Fact]
        public void TheHistoryGroupsSandboxesByDaysSinceUseAndIsReadBackFromItsFile()
        {
            SandboxHistoryManager history = SandboxHistoryManager.DefaultInstance;
            history.AddHistoryEntry(new SandboxWorkingCopy(sandboxA, DaysAgo(3)));
            history.AddHistoryEntry(new SandboxWorkingCopy(sandboxB, DaysAgo(1)));

            // Keys are whole days since last use, so three days ago lands in group 3 and one day
            // in group 1.
            Dictionary<int, List<SandboxWorkingCopy>> byDays = history.GetMapOnDays();
            Assert.Contains(byDays[3], s => s.DisplayName == sandboxA);
            Assert.Contains(byDays[1], s => s.DisplayName == sandboxB);

            // Once sandboxA is current it appears first in group 0 and becomes the most recently
            // used sandbox.
            Client.DefaultInstance.CurrentSandbox = sandboxA;
            byDays = history.GetMapOnDays();
            Assert.Equal(sandboxA, byDays[0][0].DisplayName);
            Assert.Equal(sandboxA, history.MRUSandbox.DisplayName);

            history.RemoveHistoryEntry(new SandboxWorkingCopy(sandboxB));
            // A fresh persistence manager on the same file reads back what was saved, showing that
            // both the removal and the new last-used time reached disk.
            List<SandboxWorkingCopy> stored = new SandboxHistoryPersistenceManager(SandboxHistoryPersistenceManager.DefaultInstance.FilePath).GetSandboxHistory();
            Assert.Contains(stored, s => s.DisplayName == sandboxA && s.LastUsedTime == byDays[0][0].LastUsedTime);
            Assert.DoesNotContain(stored, s => s.DisplayName == sandboxB);
        }

        [Fact]
        public void TrackedWorkspacesAndFiltersFollowTheMediatorEvents()
        {
            SandboxHistoryManager history = SandboxHistoryManager.DefaultInstance;
            FilesystemEventMediator mediator = FilesystemEventMediator.DefaultInstance;
            // Two workspaces from different repositories are tracked for one sandbox, together
            // with a filter string.
            mediator.OnTrackWorkspace(this, new TrackedWorkspaceData(sandboxA, "https://jazz/ccm", "_ws1"));
            mediator.OnTrackWorkspace(this, new TrackedWorkspaceData(sandboxA, "https://other/ccm", "_ws2"));
            mediator.OnStoreFilterData(this, new FilterStorageData(sandboxA, "outgoing"));

            Assert.Equal(2, history.GetAllTrackedWorkspacesForSandbox(sandboxA).Count);
            // A lookup by repository URL returns only the workspace tracked for that repository.
            Assert.Equal("_ws1", Assert.Single(history.GetTrackedRepositoryWorkspacesForSandbox(sandboxA, "https://jazz/ccm")).WorkspaceId);

            mediator.OnDoNotTrackWorkspace(this, new TrackedWorkspaceData(sandboxA, "https://jazz/ccm", "_ws1"));

            // Re-reading the file shows the untracking and the stored filter were written, not
            // only held in memory.
            SandboxHistoryPersistenceManager reread = new SandboxHistoryPersistenceManager(SandboxHistoryPersistenceManager.DefaultInstance.FilePath);
            Assert.Equal("_ws2", Assert.Single(reread.GetAllTrackedWorkspacesForSandbox(sandboxA)).WorkspaceId);
            Assert.Equal("outgoing", reread.GetFilterDataForSandbox(sandboxA).FilterData);
            Assert.Equal("outgoing", history.GetFilterDataForSandbox(sandboxA).FilterData);
            // The last tracked workspace is untracked here, since the shared history outlives this
            // test.
            mediator.OnDoNotTrackWorkspace(this, new TrackedWorkspaceData(sandboxA, "https://other/ccm", "_ws2"));
        }
    }
}
