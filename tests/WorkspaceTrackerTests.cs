using System;
using System.Linq;
using System.Threading;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.client.registry;
using com.ibm.team.filesystem.common.events;
using com.ibm.team.filesystem.rest.client.sync;
using Xunit;

namespace FilesystemClient.Tests
{
    public class WorkspaceTrackerTests : IDisposable
    {
        private readonly StandIn standIn = new StandIn();

        /// <summary>
        /// xUnit builds a new instance of this class for each test and calls Dispose after it, so
        /// each test gets its own StandIn, which is disposed here.
        /// </summary>
        public void Dispose()
        {
            standIn.Dispose();
        }

        [Fact]
        public void TheTrackerActivatesTheTrackedWorkspacesWhenTheSandboxLogsIn()
        {
            string sandbox = standIn.Sandbox;
            TrackedWorkspaceData tracked = new TrackedWorkspaceData(sandbox, standIn.Url, standIn.Workspace.ItemId);
            // the history records the announcement, the tracker answers the login
            SandboxHistoryManager history = SandboxHistoryManager.DefaultInstance;
            // Raising the track event before the REST client is fetched means the test only checks
            // that tracking takes effect eventually.
            FilesystemEventMediator.DefaultInstance.OnTrackWorkspace(this, tracked);
            WorkspaceTracker tracker = WorkspaceTracker.DefaultInstance;
            try
            {
                var rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, standIn.Monitor);

                // The test polls every 100 ms for up to 10 seconds; a null Workspaces array counts
                // as empty, so Any never sees null.
                DateTime until = DateTime.Now.AddSeconds(10);
                while (!(rest.getSyncView(standIn.Monitor).Workspaces ?? new WorkspaceSyncDTO[0])
                    .Any(w => w.WorkspaceItemId == standIn.Workspace.ItemId) && DateTime.Now < until)
                {
                    Thread.Sleep(100);
                }
                // A poll that times out fails here rather than in the loop.
                Assert.Contains(rest.getSyncView(standIn.Monitor).Workspaces, w => w.WorkspaceItemId == standIn.Workspace.ItemId);
            }
            finally
            {
                // Runs even when the assertion fails, so the workspace does not stay tracked.
                FilesystemEventMediator.DefaultInstance.OnDoNotTrackWorkspace(this, tracked);
            }
        }
    }
}
