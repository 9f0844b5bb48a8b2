/*
 * Static helpers that send refresh and deletion notifications after work against a repository.
 * RaiseSyncCacheEvent asks the filesystem client to refresh the sync view for the shared cache's
 * copy file area, then schedules the sync view event on an OperationRunner. The other two methods
 * resolve the repository by URL and the workspace by id inside an OperationRunner that has a
 * hidden progress viewer, then hand the result to the shared ScmEventMediator. Nothing is raised
 * when the repository or workspace lookup returns null.
 */
using System.Diagnostics;
using com.ibm.team.RTC.NET.diagnostic;
using com.ibm.team.repository.client;
using com.ibm.team.scm.client;
using System;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository.common;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.scm.common.events;
using com.ibm.team.scm.common;

namespace com.ibm.team.filesystem.client
{
    public class PendingChangesSynchronizer
    {
        public static void RaiseSyncCacheEvent()
        {
            var syncCache = SyncCache.Instance;
            var silencer = new OperationRunner<object, object>(new HiddenProgressViewer());
            // A null cache instance or an empty copy file area path means there is nothing to
            // refresh, so the method returns without doing anything.
            if (syncCache != null)
            {
                var path = syncCache.GetCopyFileArea();
                if (string.IsNullOrEmpty(path) == false)
                {
                    try
                    {
                        FilesystemClient.DefaultInstance.GetRefreshSyncView(syncCache.GetCopyFileArea(), null);
                        // The sync view event is not raised inline; it is scheduled with a delay
                        // argument of 1000 after the refresh request.
                        silencer.Schedule(1000, (input, monitor) =>
                        {
                            syncCache.RaiseSyncViewEvent();
                            return null;
                        }, new object(), null);
                    }
                    catch (Exception ex)
                    {
                        // Failures of the refresh or of the scheduling are logged as a warning and
                        // not rethrown.
                        RTCTrace.Msg(TraceLevel.Warning, "PendingChangesSynchronizer: Error refreshing sync view " + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the repository and workspace, then raises the refresh event that matches the
        /// workspace kind.
        /// </summary>
        public static void RaiseWorkspaceRefreshEvent(String repositoryURL, String workspaceId)
        {
            var scmClient = ScmClient.DefaultInstance;
            var silencer = new OperationRunner<object, object>(new HiddenProgressViewer());
            silencer.Run((input, monitor) =>
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.Refreshing_Workspace_Message, 100);
                var repo = TeamPlatform.GetTeamRepositoryClient().GetTeamRepository(repositoryURL);
                if (repo != null)
                {
                    var workspaceDTO = scmClient.GetWorkspace(repo, workspaceId, monitor);
                    if (workspaceDTO != null)
                    {
                        // A non-stream workspace is wrapped in a WorkspaceWorkingCopy for the
                        // workspace-refreshed event. A stream is announced only by its item id
                        // through the stream-refreshed event.
                        if (workspaceDTO.Workspace.Stream == false)
                        {
                            ScmEventMediator.DefaultInstance.OnWorkspaceRefreshed(new WorkspaceWorkingCopy(repo, workspaceDTO.Workspace));
                        }
                        else
                        {
                            ScmEventMediator.DefaultInstance.OnStreamRefreshed(repo, workspaceDTO.Workspace.ItemId);
                        }
                    }
                }
                return null;
            }, new object(), null);

        }

        /// <summary>
        /// Uses the same repository and workspace lookup as RaiseWorkspaceRefreshEvent, then
        /// reports componentId as deleted from that workspace.
        /// </summary>
        public static void RaiseComponentDeletedEvent(String repositoryURL, string workspaceId, string componentId)
        {
            var scmClient = ScmClient.DefaultInstance;
            var silencer = new OperationRunner<object, object>(new HiddenProgressViewer());
            silencer.Run((input, monitor) =>
            {
                var repo = TeamPlatform.GetTeamRepositoryClient().GetTeamRepository(repositoryURL);
                if (repo != null)
                {
                    var workspaceDTO = scmClient.GetWorkspace(repo, workspaceId, monitor);
                    if (workspaceDTO != null)
                    {
                        // The mediator takes a list, so the single component id is wrapped in a
                        // one-element list.
                        System.Collections.Generic.List<string> components = new System.Collections.Generic.List<string>();
                        components.Add(componentId);
                        ScmEventMediator.DefaultInstance.OnComponentDeleted(repo, workspaceDTO.Workspace, components);
                    }
                }
                return null;
            }, new object(), null);

        }
    }
}
