/*
 * Fetches one workspace or stream from its repository and raises the matching SCM refresh event so
 * listeners reload it. UpdateBaselineInformation runs this inside an OperationRunner with a
 * HiddenProgressViewer, so no progress is shown; the delegate reports 10 of 100 units at once and
 * gives 80 to GetWorkspace. When the repository lookup or the workspace fetch returns null, no
 * event is raised.
 */
using System;

using com.ibm.team.filesystem.client;
using com.ibm.team.process.client;
using com.ibm.team.repository.client;
using com.ibm.team.repository.common;
using com.ibm.team.repository.service;
using com.ibm.team.scm.client;
using com.ibm.team.scm.common;
using com.ibm.team.scm.common.events;
using com.ibm.team.scm.rest.dto;
using com.ibm.team.foundation.core.operationrunner;

namespace com.ibm.team.filesystem.client
{
    public class ComponentBaselineUpdater
    {
        public static void UpdateBaselineInformation(String repositoryURL, String workspaceId)
        {
            ScmClient scmClient = ScmClient.DefaultInstance;
            OperationRunner<object, object> operationRunner = new OperationRunner<object, object>(new HiddenProgressViewer());
            operationRunner.Run(delegate(Object input, IProgressMonitor monitor)
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, resources.FilesystemClientResources.Update_Baseline_Message, 100);
                monitor.Worked(10);
                var repo = TeamPlatform.GetTeamRepositoryClient().GetTeamRepository(repositoryURL);
                if (repo != null)
                {
                    WorkspaceDTO workspaceDto = scmClient.GetWorkspace(repo, workspaceId, new SubProgressMonitor(monitor, 80));
                    
                    if (workspaceDto != null)
                    {
                        // Workspaces are wrapped in a WorkspaceWorkingCopy for a workspace
                        // refresh; streams raise a stream refresh by item id.
                        if (!workspaceDto.Workspace.Stream)
                            ScmEventMediator.DefaultInstance.OnWorkspaceRefreshed(new WorkspaceWorkingCopy(repo, workspaceDto.Workspace));
                        else
                            ScmEventMediator.DefaultInstance.OnStreamRefreshed(repo, workspaceDto.Workspace.ItemId);
                    }
                }

                return null;
            }, new Object(), null); // silent update without any visual progress update.
        }
    }
}
