/*
 * Removes one snapshot by posting to the filesystem REST client directly, rather than going
 * through FilesystemClient. Both the snapshot and its workspace are addressed with the snapshot's
 * repository URL. The workspace id comes from the wrapper of the workspace that holds the
 * snapshot.
 */
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.scm.common.wrappers;

namespace com.ibm.team.filesystem.client.operations
{
    public class DeleteSnapshotOperation : AbstractOperation
    {
        private readonly SnapshotWrapper snapshotWrapper;

        public DeleteSnapshotOperation(SnapshotWrapper snapshotWrapper)
        {
            this.snapshotWrapper = snapshotWrapper;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(
                monitor, FilesystemClientResources.OperationIsInProgress, 10);

            try
            {                
                // Getting the client takes 2 units, and no cfa is supplied for this lookup.
                IFilesystemRestClient server = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                    new SubProgressMonitor(monitor, 2));

                ParmsRemoveBaselineSet configParms = new ParmsRemoveBaselineSet();                                
                configParms.baselineSet = new ParmsBaselineSet();
                configParms.baselineSet.repositoryUrl = snapshotWrapper.RepositoryURL;
                configParms.baselineSet.baselineSetItemId = snapshotWrapper.ItemId;
                configParms.workspace = new ParmsWorkspace();
                configParms.workspace.repositoryUrl = snapshotWrapper.RepositoryURL;
                // The workspace id is read from the snapshot's own workspace wrapper, so that
                // wrapper must be set.
                configParms.workspace.workspaceItemId = snapshotWrapper.WorkspaceWrapper.ItemId;
                
                // Progress splits as 2 for the client, 1 here and 7 for the post, which makes 10.
                // The cancel check comes before the removal is sent.
                monitor.Worked(1);
                ProgressMonitorUtil.CheckCancel(monitor);
                server.postRemoveBaselineSet(configParms, new SubProgressMonitor(monitor, 7));

                // Whatever the post returns is ignored; the operation reports success unless an
                // exception is thrown.
                return true;
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
