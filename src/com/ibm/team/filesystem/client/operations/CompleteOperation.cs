/*
 * Marks a list of change sets as complete with one filesystem client call. The cfa and workspace
 * come from the first artifact, and the change set ids come from all of them. An empty list
 * returns true without calling the service, and the monitor is closed in every case.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;

namespace com.ibm.team.filesystem.client.operations
{
    public class CompleteOperation : AbstractOperation
    {
        private readonly List<ChangeSetArtifact> changeSetArtifactList;

        public CompleteOperation(List<ChangeSetArtifact> changeSetArtifactList)
        {
            this.changeSetArtifactList = changeSetArtifactList;
        }  

        public override bool Run(IProgressMonitor monitor)
        {
            try
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.CompleteOperation_progress, 10);
                // Returns before any request is built; the finally block still closes the monitor.
                if (changeSetArtifactList.Count <= 0)
                    return true;

                var firstChangeSetArtifact = changeSetArtifactList[0];
                var cfa = firstChangeSetArtifact.componentArtifact.workspaceArtifact.cfa;
                var filesystemService = FilesystemClient.DefaultInstance;

                // One id per artifact, filled in list order; two artifacts give a two-element
                // array.
                var changSetItemIds = new String[changeSetArtifactList.Count];
                var index = 0;
                foreach (var changeSetArtifact in changeSetArtifactList)
                {
                    changSetItemIds[index++] = changeSetArtifact.changeSet.ChangeSetItemId;
                }
                var request = new ParmsCompleteChangeSets();
                request.workspace = new ParmsWorkspace();
                request.workspace.repositoryUrl = firstChangeSetArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                request.workspace.workspaceItemId = firstChangeSetArtifact.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                request.changeSetItemIds = changSetItemIds;

                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);
                filesystemService.CompleteChangeSets(cfa, request, new SubProgressMonitor(monitor, 8));
                // Returns true whenever the service call completes without throwing; its return
                // value is not read.
                return true;
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
