/*
 * Resolves conflicts with their proposed content in one server call for the given sandbox path,
 * using request parameters built by the caller. Run writes the out-of-sync instructions and the
 * missing-required-changes answer into that caller-owned object, stores the server result, and
 * returns false if the result is cancelled.
 */
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.conflict;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;


namespace com.ibm.team.filesystem.client.operations {
    public class ResolveWithProposedOperation : AbstractOperation {
        private readonly ParmsResolveWithProposed conflicts;
        private readonly string cfa;
        public bool flagMissingRequiredChanges;

        public ResolveWithProposedResultDTO Result { set; get; }

        public OutOfSyncDilemma OutOfSyncDilemma { get; set; }

        public string MissingRequiredChangesDilemmaHandler { get; set; }
        /// <summary>
        /// The missing-required-changes answer defaults to "cancel" until a caller sets another
        /// value.
        /// </summary>
        public ResolveWithProposedOperation(ParmsResolveWithProposed conflicts, string cfa) {
            this.conflicts = conflicts;
            this.cfa = cfa;
            OutOfSyncDilemma = new OutOfSyncDilemma();
            this.MissingRequiredChangesDilemmaHandler = "cancel";
        }

        public override bool Run(IProgressMonitor monitor) {
            try {
                monitor = ProgressMonitorUtil.BeginWork(monitor,
                    FilesystemClientResources.ResolveWithProposedOperation_progress,
                    10);

                // These writes overwrite whatever the caller put in the same fields of the passed
                // object, which is changed in place.
                conflicts.outOfSyncInstructions = this.OutOfSyncDilemma.Instruction;
                conflicts.missingRequiredChangesDilemmaHandler = this.MissingRequiredChangesDilemmaHandler;

                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);

                Result = FilesystemClient.DefaultInstance.ResolveWithProposed(cfa,
                    conflicts, new SubProgressMonitor(monitor, 8));

                return !Result.Cancelled;
            } finally {
                monitor.Done();
            }
        }
    }
}
