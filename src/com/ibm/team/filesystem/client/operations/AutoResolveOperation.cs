/*
 * Turns a list of conflict artifacts into one auto-merge request, sends it to the filesystem
 * client and keeps the answer in Result. The constructor fills each dilemma property with a
 * default instruction. Callers may replace those properties before Run, which reads them only
 * while it builds the request. Run takes the cfa and workspace from the first artifact alone, and
 * copies the component, versionable, kind and type ids of every artifact into the request.
 * Progress gives 2 of 10 units to building the request and 8 to the service call, with a cancel
 * check between them.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.conflict;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;

namespace com.ibm.team.filesystem.client.operations
{
    public class AutoResolveOperation : AbstractOperation
    {
        /// <summary>
        /// Run reads index 0, so the list needs at least one entry, and every entry is sent against
        /// the first entry's workspace.
        /// </summary>
        private readonly List<ConflictArtifact> conflictArtifactList;
        public ResolveAutoMergeResultDTO Result { get; set; }
        public PendingChangesDilemma PendingChangesDilemma { get; set; }
        public OutOfSyncDilemma OutOfSyncDilemma { get; set; }
        /// <summary>
        /// Copied as-is into the request's missingRequiredChangesDilemmaHandler; the constructor
        /// sets it to "cancel".
        /// </summary>
        public String MissingRequiredChangesDilemmaHandler { get; set; }
        public ParmsMissingStorageMergerDilemmaHandler MissingStorageMergerDilemmaHandler { get; set; }
        public UpdateSandboxDilemma UpdateSandboxDilemma { get; set; }

        public bool flagMissingRequiredChanges = false;
        public bool flagMissingStorageMergers = false;

        public AutoResolveOperation(List<ConflictArtifact> conflictArtifactList)
        {
            this.conflictArtifactList = conflictArtifactList;

            // initialize dilemmas
            PendingChangesDilemma = new PendingChangesDilemma();
            OutOfSyncDilemma = new OutOfSyncDilemma();
            MissingRequiredChangesDilemmaHandler = "cancel";
            MissingStorageMergerDilemmaHandler = MissingStorageMergerDilemma.DefaultInstance;
            UpdateSandboxDilemma = new UpdateSandboxDilemma();

            // sandbox
            PendingChangesDilemma.Instruction.pendingChangesInstruction = "continue";
            // clone/import commit
            var commitDilemma = new CommitDilemma();
            // The commit instruction is nested inside the pending-changes instruction, so commit
            // dilemmas raised during the merge are answered by a default CommitDilemma's
            // instruction.
            PendingChangesDilemma.Instruction.commitDilemmaHandler = commitDilemma.Instruction;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            try
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.AutoResolveOperation_progress, 10);

                var firstConflictArtifact = conflictArtifactList[0];
                var cfa = firstConflictArtifact.componentArtifact.workspaceArtifact.cfa;
                var filesystemService = FilesystemClient.DefaultInstance;

                // Sized to the list count and filled in list order through resolveIndex, so there
                // is one entry per artifact with no gaps; three conflicts fill indices 0, 1 and 2.
                var conflictsToResolveArray = new ParmsConflictsToResolve[conflictArtifactList.Count];
                var resolveIndex = 0;
                foreach (var conflictArtifact in conflictArtifactList)
                {
                    var conflictToResolve = new ParmsConflictsToResolve();
                    conflictToResolve.componentItemId = conflictArtifact.componentArtifact.component.ComponentItemId;
                    conflictToResolve.versionableItemId = conflictArtifact.conflict.VersionableItemId;
                    conflictToResolve.kind = conflictArtifact.conflict.Kind;
                    conflictToResolve.conflictType = conflictArtifact.conflict.ConflictType;
                    conflictsToResolveArray[resolveIndex++] = conflictToResolve;
                }
                var autoMergeRequest = new ParmsAutoMerge();
                autoMergeRequest.workspace = new ParmsWorkspace();
                autoMergeRequest.workspace.repositoryUrl = firstConflictArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                autoMergeRequest.workspace.workspaceItemId = firstConflictArtifact.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                autoMergeRequest.conflictsToResolve = conflictsToResolveArray;
                autoMergeRequest.outOfSyncInstructions = OutOfSyncDilemma.Instruction;
                autoMergeRequest.pendingChangesDilemmaHandler = PendingChangesDilemma.Instruction;

                // non-interactive
                autoMergeRequest.missingRequiredChangesDilemmaHandler = MissingRequiredChangesDilemmaHandler;
                autoMergeRequest.missingStorageMergerDilemmaHandler = MissingStorageMergerDilemmaHandler;

                // non-interactive or interactive
                autoMergeRequest.sandboxUpdateDilemmaHandler = UpdateSandboxDilemma.Instruction;

                monitor.Worked(2);
                // The check comes after the 2 units of preparation, so a cancel request is seen
                // before the 8-unit service call starts.
                ProgressMonitorUtil.CheckCancel(monitor);
                this.Result = filesystemService.AutoResolve(cfa, autoMergeRequest, new SubProgressMonitor(monitor, 8));
                // Returns the inverse of the service's Cancelled flag; Result is kept either way,
                // so callers can inspect it.
                return !this.Result.Cancelled;
            }
            finally
            {
                // Runs on success and on any exception, so the monitor is closed on every path.
                monitor.Done();
            }
        }
    }
}
