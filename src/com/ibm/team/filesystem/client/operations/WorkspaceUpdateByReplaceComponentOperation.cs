/*
 * Replaces workspace components with baselines or with other workspaces through one workspace
 * update request, then raises a refresh event for each workspace named in it. Run builds
 * ParmsWorkspaceUpdate from the two lists and the inherited dilemma settings and stores the server
 * result in Result. It calls SynchronizeWithTeamArtifacts only when that result is not cancelled.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.operationrunner;

namespace com.ibm.team.filesystem.client.operations {
public class WorkspaceUpdateByReplaceComponentOperation : WorkspaceUpdateOperation
    {
        /// <summary>
        /// Baseline replacements; a null or empty list is left out of the request.
        /// </summary>
        private readonly List<ParmsWorkspaceComponentReplaceWithBaseline> withBaselines;
        private readonly List<ParmsWorkspaceReplaceWithWorkspace> withWorkspaces;

        public WorkspaceUpdateByReplaceComponentOperation(List<ParmsWorkspaceComponentReplaceWithBaseline> withBaselines, List<ParmsWorkspaceReplaceWithWorkspace> withWorkspaces)
        {
            this.withBaselines = withBaselines;
            this.withWorkspaces = withWorkspaces;
        }

        public override Boolean Run(IProgressMonitor monitor)
        {
            // 10 units: 2 after building the request and 8 for the update; no ticks are spent at
            // the start or in finally.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.WorkspaceUpdateByReplaceComponentOperation_progress, 10);
            
            try
            {
                if ((withBaselines == null || withBaselines.Count == 0) && (withWorkspaces == null || withWorkspaces.Count == 0))
                {
                    // Nothing to replace, so false is returned without a server call.
                    return false;
                }

                ParmsWorkspaceUpdate parms = new ParmsWorkspaceUpdate();

                if (withBaselines != null && withBaselines.Count != 0)
                {
                    parms.workspaceReplaceWithBaseline = withBaselines.ToArray();
                }

                if (withWorkspaces != null && withWorkspaces.Count != 0)
                {
                    parms.workspaceReplaceWithWorkspace = withWorkspaces.ToArray();
                }

                parms.workspaceUpdateDilemmaHandler = WorkspaceUpdateDilemmaHandler;
                parms.pendingChangesDilemmaHandler = this.PendingChangesDilemma.Instruction;
                parms.outOfSyncInstructions = this.OutOfSyncDilemma.Instruction;
                parms.sandboxUpdateDilemmaHandler = this.UpdateSandboxDilemma.Instruction;
                parms.evaluateRequestOnly = this.EvaluateRequestOnly;

                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);
                Result = Run(parms, new SubProgressMonitor(monitor, 8));

                // Refresh events follow any result that is not cancelled, also when
                // EvaluateRequestOnly is set.
                if (!Result.Cancelled)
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
	    ///     Synchronized with Team artifacts
	    /// </summary>
		private void SynchronizeWithTeamArtifacts(ParmsWorkspaceUpdate parms)
		{
			// Reads back the arrays Run set, so a list left out of the request raises no events,
			// and a workspace named in several entries gets one event per entry.
			if (parms.workspaceReplaceWithBaseline != null)
			{
				foreach (var parm in parms.workspaceReplaceWithBaseline)
				{
					String repositoryUrl = parm.workspace.repositoryUrl;
					String workspaceItemId = parm.workspace.workspaceItemId;

					PendingChangesSynchronizer.RaiseWorkspaceRefreshEvent(repositoryUrl, workspaceItemId);
				}
			}
			// Replacements with workspaces raise events for the workspace being updated, taken
			// from each entry's workspace field.
			if (parms.workspaceReplaceWithWorkspace != null)
			{
				foreach (var parm in parms.workspaceReplaceWithWorkspace)
				{
					String repositoryUrl = parm.workspace.repositoryUrl;
					String workspaceItemId = parm.workspace.workspaceItemId;

					PendingChangesSynchronizer.RaiseWorkspaceRefreshEvent(repositoryUrl, workspaceItemId);
				}
			}
		}
    }
}
