/*
 * Checks in local changes through the filesystem client, choosing one of three input shapes in a
 * fixed order: a list of workspaces, then a list of components, then a single check-in artifact.
 * The constructor sets the commit dilemma to cancel on line delimiter and encoding errors and
 * creates a default out-of-sync dilemma. Both instructions are passed on every service call, so
 * callers who change them must do so before Run. Each path spends 2 or 3 units of a 10-unit
 * progress budget before the cancel check and the rest on the service call. Run returns the
 * inverse of the result's Cancelled flag.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;

namespace com.ibm.team.filesystem.client.operations
{
    public class CheckInOperation : AbstractOperation
    {
        /// <summary>
        /// Checked first; when it is non-null and non-empty, componentArtifacts and checkInArtifact
        /// are ignored.
        /// </summary>
        private readonly List<WorkspaceArtifact> workspaceArtifacts;
        private readonly List<ComponentArtifact> componentArtifacts;
        private readonly CheckInArtifact checkInArtifact;
        private readonly String changeSetComment;
        public CheckInResultDTO Result { get; set; }
        public CommitDilemma CommitDilemma { get; set; }
        public OutOfSyncDilemma OutOfSyncDilemma { get; set; }

        public bool flagLineDelimiterFailures = false;
        public bool flagEncodingFailures = false;


        public CheckInOperation(List<WorkspaceArtifact> workspaceArtifacts, List<ComponentArtifact> componentArtifacts, CheckInArtifact checkInArtifact, String changeSetComment)
        {
            this.workspaceArtifacts = workspaceArtifacts;
            this.componentArtifacts = componentArtifacts;
            this.checkInArtifact = checkInArtifact;
            this.changeSetComment = changeSetComment;

            // initialize dilemmas
            CommitDilemma = new CommitDilemma();
            // Both general error instructions are set to "cancel" in the commit instruction that
            // every check-in call in Run receives.
            CommitDilemma.Instruction.lineDelimiterDilemmaHandler.generalLineDelimiterErrorInstruction = "cancel";
            CommitDilemma.Instruction.encodingDilemmaHandler.generalEncodingErrorInstruction = "cancel";
            OutOfSyncDilemma = new OutOfSyncDilemma();
        }

        public override bool Run(IProgressMonitor monitor)
        {
            try
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.CheckInOperation_progress, 10);

                if (workspaceArtifacts != null && workspaceArtifacts.Count > 0)
                {
                    // Every component of every workspace becomes its own ComponentArtifact, so two
                    // workspaces with three components each yield six entries; a workspace whose
                    // Components is null adds none.
                    var checkInComponents = new List<ComponentArtifact>();
                    // The first workspace's cfa is used for the whole call, even when several
                    // workspaces are given.
                    var cfa = workspaceArtifacts[0].cfa;
                    foreach (var workspaceArtifact in workspaceArtifacts)
                    {
                        if (workspaceArtifact.contextWorkspace.Components != null)
                        {
                            foreach (var component in workspaceArtifact.contextWorkspace.Components)
                            {
                                checkInComponents.Add(new ComponentArtifact(workspaceArtifact, component));
                            }
                        }
                    }

                    monitor.Worked(2);
                    ProgressMonitorUtil.CheckCancel(monitor);

                    // The third argument, which the single-artifact path fills with a change set
                    // id, is null here and on the component-list path.
                    this.Result = FilesystemClient.DefaultInstance.CheckInComponents(
                        cfa, checkInComponents, null, changeSetComment, CommitDilemma.Instruction, OutOfSyncDilemma.Instruction,
                        new SubProgressMonitor(monitor, 8));
                }
                else if (componentArtifacts != null && componentArtifacts.Count > 0)
                {
                    // Same call as the workspace path, but the given components are passed
                    // directly and the cfa comes from the first one.
                    var cfa = componentArtifacts[0].cfa;

                    monitor.Worked(2);
                    ProgressMonitorUtil.CheckCancel(monitor);

                    this.Result = FilesystemClient.DefaultInstance.CheckInComponents(
                        cfa, this.componentArtifacts, null, changeSetComment, CommitDilemma.Instruction, OutOfSyncDilemma.Instruction,
                        new SubProgressMonitor(monitor, 8));
                }
                else if (checkInArtifact != null)
                {
                    var cfa = checkInArtifact.cfa;
                    var repositoryUrl = checkInArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                    var workspaceItemId = checkInArtifact.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                    var componentItemId = checkInArtifact.componentArtifact.component.ComponentItemId;
                    // Stays null when the artifact asks for neither a new nor an existing change
                    // set; in that case no progress is reported before the cancel check.
                    String changeItemId = null;

                    // A new change set takes precedence over a given one: creating it uses 3
                    // progress units, and the id it returns is used for the check-in.
                    if (checkInArtifact.newChangeSet)
                    {
                        var newChangeSetResult = FilesystemClient.DefaultInstance.CreateNewChangeSet(cfa, repositoryUrl, workspaceItemId, componentItemId, changeSetComment, new SubProgressMonitor(monitor, 3));
                        changeItemId = newChangeSetResult.ChangeSetItemId;
                    }
                    else if (checkInArtifact.changeSet != null)
                    {
                        changeItemId = checkInArtifact.changeSet.ChangeSetItemId;
                        // Reports the same 3 units the creation call would have used, so 3 plus
                        // the 7 below still totals 10.
                        monitor.Worked(3);
                    }
                    ProgressMonitorUtil.CheckCancel(monitor);
                    // checkInAll sends the artifact's whole component; otherwise only the
                    // versionables listed in localChanges are checked in.
                    if (checkInArtifact.checkInAll)
                    {
                        this.Result = FilesystemClient.DefaultInstance.CheckInComponents(cfa, new List<ComponentArtifact>() { checkInArtifact.componentArtifact }, changeItemId, changeSetComment, CommitDilemma.Instruction, OutOfSyncDilemma.Instruction, 
                            new SubProgressMonitor(monitor, 7));
                    }
                    else
                    {
                        // One id per local change, in list order, taken from
                        // TargetVersionableItemId; localChanges must be non-null on this path
                        // because its Count is read.
                        var itemIds = new String[checkInArtifact.localChanges.Count];
                        var index = 0;
                        foreach (var localChange in checkInArtifact.localChanges)
                        {
                            itemIds[index++] = localChange.TargetVersionableItemId;
                        }
                        this.Result = FilesystemClient.DefaultInstance.CheckInVersionables(cfa, repositoryUrl,
                            workspaceItemId, componentItemId, changeItemId, null, itemIds, CommitDilemma.Instruction, OutOfSyncDilemma.Instruction,
                            new SubProgressMonitor(monitor, 7));
                    }
                }

                return !this.Result.Cancelled;
            }
            finally
            {
                // Closes the monitor whether Run returns or throws.
                monitor.Done();
            }
        }
    }
}
