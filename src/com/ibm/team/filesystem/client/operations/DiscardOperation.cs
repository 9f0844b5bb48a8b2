/*
 * Discards the given change sets from one workspace in a single FilesystemClient call. The call
 * carries the pending-changes, out-of-sync and sandbox-update instructions taken from the public
 * dilemma properties. The constructor gives each property a fresh default, so a caller that wants
 * other answers must replace them before Run. The return value is false only when the server
 * reports that it cancelled.
 */
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;

namespace com.ibm.team.filesystem.client.operations
{
    public class DiscardOperation : AbstractOperation
    {
        private readonly string repositoryURL;
        private readonly string workspaceId;
        private readonly string[] changeSetItemIds;

        public DiscardResultDTO Result { get; set; }
        public PendingChangesDilemma PendingChangesDilemma { get; set; }
        public OutOfSyncDilemma OutOfSyncDilemma { get; set; }
        public UpdateSandboxDilemma UpdateSandboxDilemma { get; set; }
        public bool flagConfigurationsWithUnCheckedInChanges;


        public DiscardOperation(string repositoryURL, string workspaceId, string[] changeSetItemIds)
        {
            this.repositoryURL = repositoryURL;
            this.workspaceId = workspaceId;
            this.changeSetItemIds = changeSetItemIds;
            PendingChangesDilemma = new PendingChangesDilemma();
            OutOfSyncDilemma = new OutOfSyncDilemma();
            UpdateSandboxDilemma = new UpdateSandboxDilemma();
        }

        public override bool Run(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(
                monitor, FilesystemClientResources.DiscardOperation_progress, 10);

            // Progress is spent as 1 unit here, 1 after building the parameters, 7 for the server
            // call and 1 in finally, which makes 10.
            monitor.Worked(1);

            try
            {
                ParmsDiscardChangeSets configParms = new ParmsDiscardChangeSets();
                configParms.workspace = new ParmsWorkspace();
                configParms.workspace.repositoryUrl = repositoryURL;
                configParms.workspace.workspaceItemId = workspaceId;
                // The array is passed by reference; the operation keeps no copy of it.
                configParms.changeSetItemIds = changeSetItemIds;
                configParms.outOfSyncInstructions = OutOfSyncDilemma.Instruction;
                configParms.pendingChangesDilemmaHandler = PendingChangesDilemma.Instruction;
                configParms.sandboxUpdateDilemmaHandler = UpdateSandboxDilemma.Instruction;
                monitor.Worked(1);

                // Cancellation is checked after the parameters are built and before the server is
                // contacted.
                ProgressMonitorUtil.CheckCancel(monitor);

                Result = FilesystemClient.DefaultInstance.DiscardChangeSets(configParms, new SubProgressMonitor(monitor, 7));

                // Result is read here without a null test.
                return !Result.Cancelled;
            }
            finally
            {
                // This final unit is reported even when the call throws, before Done closes the
                // monitor.
                monitor.Worked(1);
                monitor.Done();
            }
        }
    }
}
