/*
 * Builds one workspace update request from a list of replace artifacts. Each artifact replaces its
 * context workspace either with a snapshot (a baseline set) or with the latest content of its flow
 * target. Artifacts are counted in a first pass to size the two request arrays, and the arrays are
 * filled in a second pass. After the base update operation runs, a refresh event is raised for
 * each replaced workspace unless the run was cancelled.
 */
using System.Collections.Generic;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.scm.common;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.filesystem.client.resources;

namespace com.ibm.team.filesystem.client.operations
{
    public class WorkspaceUpdateByReplaceWorkspaceOperation : WorkspaceUpdateOperation
    {
        /// <summary>
        /// Each artifact supplies a context workspace plus either a baseline set DTO or the
        /// latestFromFlowTarget flag. The list must not be null, because it is enumerated without a
        /// check.
        /// </summary>
        private readonly List<WorkpaceToReplaceArtifact> workpaceToReplaceArtifactList;

        public WorkspaceUpdateByReplaceWorkspaceOperation(List<WorkpaceToReplaceArtifact> workpaceToReplaceArtifact)
        {
            this.workpaceToReplaceArtifactList = workpaceToReplaceArtifact;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.OperationIsInProgress, 10);

            var parms = new ParmsWorkspaceUpdate();
            parms.workspaceUpdateDilemmaHandler = WorkspaceUpdateDilemmaHandler;
            parms.pendingChangesDilemmaHandler = PendingChangesDilemma.Instruction;
            parms.outOfSyncInstructions = OutOfSyncDilemma.Instruction;
            parms.evaluateRequestOnly = EvaluateRequestOnly;
            parms.sandboxUpdateDilemmaHandler = UpdateSandboxDilemma.Instruction;

            // The first pass counts each kind so the arrays can be allocated up front. An artifact
            // with neither a baseline set nor the flag is counted in neither array and is ignored.
            var replaceWithSnapshotCount = 0;
            var replaceWithInflowTarget = 0;
            foreach (var artifact in workpaceToReplaceArtifactList)
            {
                if (artifact.baselineSetDTO != null)
                {
                    replaceWithSnapshotCount++;
                }
                if (artifact.latestFromFlowTarget)
                {
                    replaceWithInflowTarget++;
                }
            }
            var replaceWithSnapshots = new ParmsWorkspaceReplaceWithSnapshot[replaceWithSnapshotCount];
            var replaceWithWorkspaces = new ParmsWorkspaceReplaceWithWorkspace[replaceWithInflowTarget];
            var snapshotCounter = 0;
            var inFlowTargetCounter = 0;
            try
            {
                foreach (var artifact in workpaceToReplaceArtifactList)
                {
                    // A baseline set takes precedence: an artifact that carries one is sent as a
                    // snapshot replace, whatever its flag says.
                    if (artifact.baselineSetDTO != null)
                    {
                        var replace = new ParmsWorkspaceReplaceWithSnapshot();
                        replace.workspace = new ParmsWorkspace();
                        replace.workspace.repositoryUrl = artifact.contextWorkspace.RepositoryUrl;
                        replace.workspace.workspaceItemId = artifact.contextWorkspace.WorkspaceItemId;

                        // The snapshot is identified by the baseline set DTO's own repository URL
                        // and item id, not by those of the workspace.
                        replace.baselineSet = new ParmsBaselineSet();
                        replace.baselineSet.repositoryUrl = artifact.baselineSetDTO.RepositoryURL;
                        replace.baselineSet.baselineSetItemId = artifact.baselineSetDTO.ItemId;

                        replaceWithSnapshots[snapshotCounter++] = replace;
                    }
                    else if(artifact.latestFromFlowTarget)
                    {
                        var replace = new ParmsWorkspaceReplaceWithWorkspace();
                        replace.workspace = new ParmsWorkspace();
                        replace.workspace.repositoryUrl = artifact.contextWorkspace.RepositoryUrl;
                        replace.workspace.workspaceItemId = artifact.contextWorkspace.WorkspaceItemId;

                        replace.sourceWorkspace = new ParmsWorkspace();
                        // The source is the context workspace's flow target, so the context
                        // workspace receives the flow target's latest content.
                        replace.sourceWorkspace.repositoryUrl = artifact.contextWorkspace.TargetRepositoryUrl;
                        replace.sourceWorkspace.workspaceItemId = artifact.contextWorkspace.TargetWorkspaceItemId;
                       
                        replaceWithWorkspaces[inFlowTargetCounter++] = replace;
                    }
                }
                // Empty arrays are not assigned, so a kind with no entries is left off the
                // request. For example, three snapshot artifacts and none flagged set only
                // workspaceReplaceWithSnapshot.
                if (replaceWithSnapshots.Length > 0)
                {
                    parms.workspaceReplaceWithSnapshot = replaceWithSnapshots;
                }
                if (replaceWithWorkspaces.Length > 0)
                {
                    parms.workspaceReplaceWithWorkspace = replaceWithWorkspaces;
                }
                
                // Two of the ten units cover building the request and the other eight go to the
                // base Run's sub-monitor; cancellation is checked before the run starts.
                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);
                Result = Run(parms, new SubProgressMonitor(monitor, 8));

                // The base Run sets Result; refresh events follow only a run that was not
                // cancelled.
                if (!(Result.Cancelled))
                {
                    SynchronizeWithTeamArtifacts(parms);
                }

                return !Result.Cancelled;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Raises one refresh event per replaced context workspace, snapshot replaces first and
        /// then flow-target replaces. The null checks cover kinds that Run left unassigned.
        /// </summary>
        private void SynchronizeWithTeamArtifacts(ParmsWorkspaceUpdate parms)
        {
            if (parms.workspaceReplaceWithSnapshot != null)
            {
                foreach (var p in parms.workspaceReplaceWithSnapshot)
                {
                    var repositoryURL = p.workspace.repositoryUrl;
                    var workspaceId = p.workspace.workspaceItemId;
                    PendingChangesSynchronizer.RaiseWorkspaceRefreshEvent(repositoryURL, workspaceId);
                }
            }

            if (parms.workspaceReplaceWithWorkspace != null)
            {
                foreach (var p in parms.workspaceReplaceWithWorkspace)
                {
                    var repositoryURL = p.workspace.repositoryUrl;
                    var workspaceId = p.workspace.workspaceItemId;
                    PendingChangesSynchronizer.RaiseWorkspaceRefreshEvent(repositoryURL, workspaceId);
                }
            }
        }
    }
}
