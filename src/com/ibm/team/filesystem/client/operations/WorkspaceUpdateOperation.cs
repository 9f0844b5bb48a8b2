/*
 * Base for workspace update operations. It holds the dilemma settings and evaluate flag that
 * subclasses copy into ParmsWorkspaceUpdate and the result they store. Its Run overload sends the
 * request through FilesystemClient.
 */
using System;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;

namespace com.ibm.team.filesystem.client.operations {
public abstract class WorkspaceUpdateOperation : AbstractOperation
    {
        /// <summary>
        /// Passed to the server as is, while the other dilemmas contribute their Instruction
        /// values.
        /// </summary>
        public ParmsWorkspaceUpdateDilemmaHandler WorkspaceUpdateDilemmaHandler { get; set; }
        public PendingChangesDilemma PendingChangesDilemma { get; set; }
        public OutOfSyncDilemma OutOfSyncDilemma { get; set; }
        public UpdateSandboxDilemma UpdateSandboxDilemma { get; set; }
        public WorkspaceUpdateResultDTO Result { get; set; }
        public Boolean? EvaluateRequestOnly { get; set; }

        public Boolean flagComponentReplacementCandidates;
        public Boolean flagComponentFlowAdditions;
        public Boolean flagComponentFlowDeletions;
        public Boolean flagConfigurationsWithUnCheckedInChanges;
        public Boolean flagGap;

        public WorkspaceUpdateOperation()
        {
            // Defaults to the shared WorkspaceUpdateDilemma instance, fresh dilemma objects and a
            // real update rather than an evaluation; change these properties before Run to alter
            // the request.
            WorkspaceUpdateDilemmaHandler = WorkspaceUpdateDilemma.DefaultInstance;
            PendingChangesDilemma = new PendingChangesDilemma();
            OutOfSyncDilemma = new OutOfSyncDilemma();
            UpdateSandboxDilemma = new UpdateSandboxDilemma();
            EvaluateRequestOnly = false;
        }

        /// <summary>
        /// Sends the update and returns the server's result without storing it; subclasses assign
        /// Result themselves.
        /// </summary>
        public WorkspaceUpdateResultDTO Run(ParmsWorkspaceUpdate parmsWorkspaceUpdate, IProgressMonitor monitor)
        {
            return FilesystemClient.DefaultInstance.WorkspaceUpdate(parmsWorkspaceUpdate, monitor);
        }
    }
}
