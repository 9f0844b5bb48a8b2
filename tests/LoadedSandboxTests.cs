using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.client.registry;
using com.ibm.team.filesystem.common.events;
using com.ibm.team.filesystem.common.wrappers;
using com.ibm.team.process.client.internalimpl;
using com.ibm.team.process.common;
using com.ibm.team.repository.service;
using com.ibm.team.scm.common;
using Xunit;
using Client = com.ibm.team.filesystem.client.FilesystemClient;

namespace FilesystemClient.Tests
{
    public class LoadedSandboxTests : IDisposable
    {
        private readonly StandIn standIn = new StandIn();
        private readonly RepoWorkspace workspace;

        public LoadedSandboxTests()
        {
            standIn.Stream.FindComponent(standIn.Component.ItemId).AddVersionable("Project/a.cs", false);
            workspace = standIn.Server.CreateWorkspace("Alice's workspace", false, standIn.Alice.ItemId, RepositoryStandIn.CONTRIBUTOR);
            workspace.AddComponent(standIn.Component).AddVersionable("Project/a.cs", false);
        }

        public void Dispose()
        {
            SyncCache.Instance.UnsetCurrentCopyFileArea(standIn.Monitor);
            standIn.Dispose();
        }

        [Fact]
        public void ALoadedSandboxAnswersForItsShares()
        {
            string sandbox = standIn.Sandbox;
            string project = Path.Combine(sandbox, "Project");
            string file = Path.Combine(project, "a.cs");
            Client.DefaultInstance.LoadWorkspace(sandbox, standIn.Repository, workspace.ItemId,
                new[] { new Client.FoldersInComponent(standIn.Component.ItemId) }, standIn.Monitor);
            SyncCache.Instance.SetCurrentCopyFileArea(sandbox, standIn.Monitor);

            Assert.Equal(project, SandboxUtil.GetShareRoot(file));
            Assert.Equal(project, SandboxUtil.GetShareRoot2(sandbox, file, standIn.Monitor));
            Assert.True(SandboxUtil.IsTopLevelFolder(project));
            Assert.False(SandboxUtil.IsTopLevelFile(file));

            SandboxItemWrapper item = new SandboxItemWrapper(new FileInfo(file));
            SandboxUtil.FillInShareDetails(item, Client.DefaultInstance.GetResourceProperties(sandbox, file, standIn.Monitor));
            Assert.True(item.IsShared);
            Assert.Equal(standIn.Component.ItemId, item.ComponentItemId);
            Assert.Same(standIn.Repository, item.Repository);
        }

        [Fact]
        public void TheTrackerActivatesTheTrackedWorkspacesWhenTheSandboxLogsIn()
        {
            string sandbox = standIn.Sandbox;
            SandboxHistoryManager history = SandboxHistoryManager.DefaultInstance;
            FilesystemEventMediator.DefaultInstance.OnTrackWorkspace(this, new TrackedWorkspaceData(sandbox, standIn.Url, workspace.ItemId));
            WorkspaceTracker tracker = WorkspaceTracker.DefaultInstance;
            try
            {
                var rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(sandbox, standIn.Monitor);

                DateTime until = DateTime.Now.AddSeconds(10);
                while (!(rest.getSyncView(standIn.Monitor).Workspaces ?? new com.ibm.team.filesystem.rest.client.sync.WorkspaceSyncDTO[0])
                    .Any(w => w.WorkspaceItemId == workspace.ItemId) && DateTime.Now < until)
                {
                    Thread.Sleep(100);
                }
                Assert.Contains(rest.getSyncView(standIn.Monitor).Workspaces, w => w.WorkspaceItemId == workspace.ItemId);
            }
            finally
            {
                FilesystemEventMediator.DefaultInstance.OnDoNotTrackWorkspace(this, new TrackedWorkspaceData(sandbox, standIn.Url, workspace.ItemId));
            }
        }
    }
}
