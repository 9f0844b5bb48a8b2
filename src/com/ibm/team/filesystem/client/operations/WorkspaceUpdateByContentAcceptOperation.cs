/*
 * Accepts change sets into workspaces through one workspace update request. Entries with a known
 * context go into workspaceAcceptDetailed and the rest into acceptChangeSets, with the inherited
 * dilemma instructions and evaluate flag copied in. The server result is stored in the inherited
 * Result property.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;

namespace com.ibm.team.filesystem.client.operations {
public class WorkspaceUpdateByContentAcceptOperation : WorkspaceUpdateOperation
    {
        /// <summary>
        /// Detailed accept entries; a null or empty list is left out of the request.
        /// </summary>
        private readonly List<ParmsWorkspaceAcceptDetailed> knownContext;
        private readonly List<ParmsAcceptChangeSets> unknownContext;

        public WorkspaceUpdateByContentAcceptOperation(List<ParmsWorkspaceAcceptDetailed> knownContext, List<ParmsAcceptChangeSets> unknownContext)
        {
            this.knownContext = knownContext;
            this.unknownContext = unknownContext;
        }

        public override Boolean Run(IProgressMonitor monitor)
        {
            // 10 units: 1 now, 1 after building the request, 7 for the update and 1 in finally.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.WorkspaceUpdateByAcceptOperation_progress, 10);

            monitor.Worked(1);

            try
            {
                // nothing to accept
                if ((knownContext == null || knownContext.Count == 0) && (unknownContext == null || unknownContext.Count == 0))
                {
                    // Returns false without a server call, leaving Result unset.
                    return false;
                }

                ParmsWorkspaceUpdate parms = new ParmsWorkspaceUpdate();

                if (knownContext != null && knownContext.Count != 0)
                {
                    parms.workspaceAcceptDetailed = knownContext.ToArray();
                }

                if (unknownContext != null && unknownContext.Count != 0)
                {
                    parms.acceptChangeSets = unknownContext.ToArray();
                }

                // Dilemma objects are read at run time, so settings changed after construction
                // still apply.
                parms.workspaceUpdateDilemmaHandler = WorkspaceUpdateDilemmaHandler;
                parms.pendingChangesDilemmaHandler = this.PendingChangesDilemma.Instruction;
                parms.outOfSyncInstructions = this.OutOfSyncDilemma.Instruction;
                parms.evaluateRequestOnly = EvaluateRequestOnly;
                parms.sandboxUpdateDilemmaHandler = UpdateSandboxDilemma.Instruction;

                monitor.Worked(1);
                // A cancel before the server call throws instead of sending the update.
                ProgressMonitorUtil.CheckCancel(monitor);
                Result = Run(parms, new SubProgressMonitor(monitor, 7));

                // True unless the stored result reports cancellation.
                return !Result.Cancelled;
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }
    }
}
