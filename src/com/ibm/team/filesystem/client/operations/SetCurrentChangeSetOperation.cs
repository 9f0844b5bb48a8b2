/*
 * Marks one change set as current in its workspace through a single FilesystemClient call. The
 * repository and workspace come from the change set's component and that component's workspace
 * artifact. The cfa comes from the change-set artifact itself.
 */
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;

namespace com.ibm.team.filesystem.client.operations
{
    public class SetCurrentChangeSetOperation : AbstractOperation
    {
        private readonly ChangeSetArtifact changeSetArtifact;
        
        public SetCurrentChangeSetOperation(ChangeSetArtifact changeSetArtifact)
        {
            this.changeSetArtifact = changeSetArtifact;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(
                monitor, FilesystemClientResources.SetCurrentChangeSetOperation_progress, 10);

            try
            {                
                ParmsSetCurrentChangeSet configParms = new ParmsSetCurrentChangeSet();                
                configParms.workspace = new ParmsWorkspace();
                configParms.workspace.repositoryUrl = changeSetArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                configParms.workspace.workspaceItemId = changeSetArtifact.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                // Only one change set is named, so a single call can make only one change set
                // current.
                configParms.changeSetItemId = changeSetArtifact.changeSet.ChangeSetItemId;


                // Preparing the parameters counts as 2 units and the server call takes the other
                // 8. Cancellation is checked before the call.
                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);
                FilesystemClient.DefaultInstance.SetCurrentChangeSet(changeSetArtifact.cfa, configParms, new SubProgressMonitor(monitor, 8));

                // The method returns true unless an exception is thrown, because the call's
                // outcome is not inspected.
                return true;
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
