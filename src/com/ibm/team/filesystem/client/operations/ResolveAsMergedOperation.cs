/*
 * Resolves a set of conflicts as merged in a single server request. Run turns each
 * ConflictArtifact into a ParmsConflictsToResolve, takes the sandbox and workspace from the first
 * artifact, and attaches the dilemma handlers configured on the operation. Callers may change the
 * dilemma objects and handler strings between construction and Run. The server result is kept in
 * Result, and Run returns false when the result is marked cancelled.
 */
using System.Collections.Generic;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.conflict;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.client.operations {
    public class ResolveAsMergedOperation : AbstractOperation {
        private readonly List<ConflictArtifact> conflictArtifactList;

        public bool flagMissingRequiredChanges;

        public ResolveAsMergedResultDTO Result { set; get; }

        public PendingChangesDilemma PendingChangesDilemma { get; set; }

        public OutOfSyncDilemma OutOfSyncDilemma { get; set; }

        public UpdateSandboxDilemma UpdateSandboxDilemma { get; set; }

        public string MissingRequiredChangesDilemmaHandler { get; set; }

        public string UnmergedChangesDilemmaHandler { get; set; }

        /// <summary>
        /// Defaults: missing required changes and unmerged changes both answer "cancel", pending
        /// changes answer "continue", and commits follow the instruction of a new CommitDilemma.
        /// </summary>
        public ResolveAsMergedOperation(List<ConflictArtifact> conflictArtifactList) {
            this.conflictArtifactList = conflictArtifactList;
            PendingChangesDilemma = new PendingChangesDilemma();
            OutOfSyncDilemma = new OutOfSyncDilemma();
            UpdateSandboxDilemma = new UpdateSandboxDilemma();
            this.MissingRequiredChangesDilemmaHandler = "cancel";
            this.UnmergedChangesDilemmaHandler = "cancel";
            this.PendingChangesDilemma.Instruction.pendingChangesInstruction = "continue";
            CommitDilemma commitDilemma = new CommitDilemma();
            // The commit handler sits inside the pending-changes instruction. Replacing
            // PendingChangesDilemma after construction drops both of these settings unless the new
            // object carries its own.
            this.PendingChangesDilemma.Instruction.commitDilemmaHandler = commitDilemma.Instruction;
        }

        public override bool Run(IProgressMonitor monitor) {
            // Ten units in total: 2 once the request is built and 8 for the server call.
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                FilesystemClientResources.ResolveAsMergedOperation_progress,
                10);

            /** Arbitrarily pick the first ConflictArtifact to obtain user context for the rest **/
            var conflictArtifact0 = conflictArtifactList[0];
            // The list must not be empty: reading index 0 of an empty list throws before the try
            // block. Every conflict is sent with this first artifact's sandbox and workspace, even
            // if later artifacts come from another workspace.
            var cfa = conflictArtifact0.componentArtifact.workspaceArtifact.cfa;

            /** Populate ParmsConflictsToResolve with appropriate data from ConflictArtifactList **/
            var conflictsToResolve = new ParmsConflictsToResolve[conflictArtifactList.Count];
            var index = 0;
            try {
                // Array order follows the list. Each conflict keeps its own component id, its
                // versionable item id, its kind and its conflict type.
                foreach (var conflictArtifact in conflictArtifactList) {
                    var conflict = new ParmsConflictsToResolve();
                    conflict.componentItemId = conflictArtifact.componentArtifact.component.ComponentItemId;
                    conflict.versionableItemId = conflictArtifact.conflict.VersionableItemId;
                    conflict.kind = conflictArtifact.conflict.Kind;
                    conflict.conflictType = conflictArtifact.conflict.ConflictType;
                    conflictsToResolve[index++] = conflict;
                }

                var parms = new ParmsResolveAsMerged();
                parms.workspace = new ParmsWorkspace();
                parms.workspace.repositoryUrl = conflictArtifact0.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                parms.workspace.workspaceItemId = conflictArtifact0.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                parms.conflictsToResolve = conflictsToResolve;
                parms.outOfSyncInstructions = OutOfSyncDilemma.Instruction;
                parms.pendingChangesDilemmaHandler = PendingChangesDilemma.Instruction;
                parms.sandboxUpdateDilemmaHandler = UpdateSandboxDilemma.Instruction;
                parms.missingRequiredChangesDilemmaHandler = this.MissingRequiredChangesDilemmaHandler;
                parms.unmergedChangesDilemmaHandler = this.UnmergedChangesDilemmaHandler;

                monitor.Worked(2);
                // Cancellation is checked after the request is built and before the server is
                // contacted.
                ProgressMonitorUtil.CheckCancel(monitor);

                Result = FilesystemClient.DefaultInstance.ResolveAsMerged(cfa,
                    parms, new SubProgressMonitor(monitor, 8));

                // A cancelled result makes Run return false. The monitor is still completed in the
                // finally block.
                if (Result.Cancelled) {
                    return false;
                }
            } finally {
                monitor.Done();
            }

            return true;
        }
    }
}
