/*
 * Resumes a list of change sets into a workspace in one server call. Run collects the change set
 * ids in list order and takes the sandbox and workspace from the first artifact. It sends them
 * together with the dilemma instructions and overlap direction set on the operation, and stores
 * the server result in Result.
 */
using System.Collections.Generic;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.client.operations {
    public class ResumeOperation : AbstractOperation {
        private readonly List<ChangeSetArtifact> changeSetArtifactList;

        public bool flagActiveChangeSetsOverlap;

        public bool flagConfigurationsWithUnCheckedInChanges;

        public ResumeResultDTO Result { set; get; }

        public PendingChangesDilemma PendingChangesDilemma { get; set; }

        public OutOfSyncDilemma OutOfSyncDilemma { get; set; }

        public UpdateSandboxDilemma UpdateSandboxDilemma { get; set; }

        public string ActiveChangeSetsOverlapDirection { get; set; }

        /// <summary>
        /// The overlap direction defaults to "cancel". The three dilemma objects start with their
        /// own instructions, which callers may replace before Run.
        /// </summary>
        public ResumeOperation(List<ChangeSetArtifact> changeSetArtifactList) {
            this.changeSetArtifactList = changeSetArtifactList;
            PendingChangesDilemma = new PendingChangesDilemma();
            OutOfSyncDilemma = new OutOfSyncDilemma();
            UpdateSandboxDilemma = new UpdateSandboxDilemma();
            this.ActiveChangeSetsOverlapDirection = "cancel";
        }

        public override bool Run(IProgressMonitor monitor) {
            // Ten units in total: 2 once the request is built and 8 for the server call.
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                FilesystemClientResources.ResumeOperation_progress,
                10);

            /** Arbitrarily pick the first ChangeSetArtifact to obtain user context for the rest **/
            var changeSetArtifact0 = changeSetArtifactList[0];
            // An empty list throws when index 0 is read, before the try block. Every id is sent
            // against this first artifact's sandbox and workspace.
            var cfa = changeSetArtifact0.componentArtifact.workspaceArtifact.cfa;

            /** Populate ParmsChangeSets with appropriate data from ChangeSetArtifactList **/
            var changeSetItemIds = new string[changeSetArtifactList.Count];
            var index = 0;
            try {
                foreach (var changeSetArtifact in changeSetArtifactList) {
                    // Ids keep the list order; for example, three artifacts fill slots 0, 1 and 2.
                    changeSetItemIds[index++] = changeSetArtifact.changeSet.ChangeSetItemId;
                }

                var parms = new ParmsResumeChangeSets();
                parms.workspace = new ParmsWorkspace();
                parms.workspace.repositoryUrl = changeSetArtifact0.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                parms.workspace.workspaceItemId = changeSetArtifact0.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                parms.changeSetItemIds = changeSetItemIds;
                parms.outOfSyncInstructions = OutOfSyncDilemma.Instruction;
                parms.pendingChangesDilemmaHandler = PendingChangesDilemma.Instruction;
                parms.sandboxUpdateDilemmaHandler = UpdateSandboxDilemma.Instruction;
                parms.activeChangeSetsOverlapDirection = ActiveChangeSetsOverlapDirection;

                monitor.Worked(2);
                // Cancellation is checked after the request is built and before the server is
                // contacted.
                ProgressMonitorUtil.CheckCancel(monitor);

                Result = FilesystemClient.DefaultInstance.ResumeChangeSets(cfa,
                    parms, new SubProgressMonitor(monitor, 8));

                // Run returns false when the server marks the result cancelled and true otherwise.
                // The monitor is completed in either case.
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
