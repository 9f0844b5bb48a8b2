/*
 * Builds one workspace update request that replaces each flow target workspace, or a single
 * component in it, with the contents of a described workspace. The request then goes through the
 * base update operation, and a refresh notification follows for each target. Workspace entries
 * replace the whole target workspace. Component entries replace only the named component, taking
 * the target from the component's DTO and the source from its parent workspace's DTO. Dilemma
 * handlers and the evaluate-only flag are copied from the base operation before the run, and
 * notifications are raised only when the run was not cancelled.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.scm.common;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.scm.common.wrappers;

namespace com.ibm.team.filesystem.client.operations
{
    public class WorkspaceUpdateByReplaceInFlowTargetOperation : WorkspaceUpdateOperation
    {
        /// <summary>
        /// Either list may be null or empty. Entries whose DTOs are not the expected sync types are
        /// skipped.
        /// </summary>
        private readonly List<WorkspaceWrapper> workspaceWrappers;
        private readonly List<ComponentWrapper> componentWrappers;
        public WorkspaceUpdateByReplaceInFlowTargetOperation(List<WorkspaceWrapper> workspaceWrappers, List<ComponentWrapper> componentWrappers)
        {
            this.workspaceWrappers = workspaceWrappers;
            this.componentWrappers = componentWrappers;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            try
            {
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.OperationIsInProgress, 10);
                SyncCache.Instance.GetCopyFileArea();
                // This is an upper bound for the request array: 2 workspaces and 3 components give
                // 5 slots, even if some entries are skipped later.
                var replaceWithLatestInFlowTargetCount = 0;
                if (workspaceWrappers != null && workspaceWrappers.Count != 0)
                {
                    replaceWithLatestInFlowTargetCount += workspaceWrappers.Count;
                }
                if (componentWrappers != null && componentWrappers.Count != 0)
                {
                    replaceWithLatestInFlowTargetCount += componentWrappers.Count;
                }
                // With nothing selected the method returns false before any request is built; the
                // finally block still calls Done.
                if (replaceWithLatestInFlowTargetCount == 0)
                {
                    return false;
                }

                var replaceWithWorkspaces = new ParmsWorkspaceReplaceWithWorkspace[replaceWithLatestInFlowTargetCount];
                var replaceCount = 0;

                var parms = new ParmsWorkspaceUpdate();
                parms.workspaceUpdateDilemmaHandler = WorkspaceUpdateDilemmaHandler;
                parms.pendingChangesDilemmaHandler = PendingChangesDilemma.Instruction;
                parms.outOfSyncInstructions = OutOfSyncDilemma.Instruction;
                parms.evaluateRequestOnly = EvaluateRequestOnly;
                parms.sandboxUpdateDilemmaHandler = UpdateSandboxDilemma.Instruction;

                if (workspaceWrappers != null && workspaceWrappers.Count > 0)
                {
                    foreach (var workspaceWrapper in workspaceWrappers)
                    {
                        // An entry whose DTO is not a WorkspaceSyncDTO is skipped, which leaves
                        // one trailing slot of the array unfilled.
                        if (workspaceWrapper.DescribingDTO != null &&  workspaceWrapper.DescribingDTO is WorkspaceSyncDTO)
                        {
                            var wsDTO = workspaceWrapper.DescribingDTO as WorkspaceSyncDTO;

                            var replace = new ParmsWorkspaceReplaceWithWorkspace();
                            replace.workspace = new ParmsWorkspace();
                            // The flow target is the workspace being replaced; the described
                            // workspace supplies the content.
                            replace.workspace.repositoryUrl = wsDTO.TargetRepositoryUrl;
                            replace.workspace.workspaceItemId = wsDTO.TargetWorkspaceItemId;

                            replace.sourceWorkspace = new ParmsWorkspace();
                            replace.sourceWorkspace.repositoryUrl = wsDTO.RepositoryUrl;
                            replace.sourceWorkspace.workspaceItemId = wsDTO.WorkspaceItemId;

                            replaceWithWorkspaces[replaceCount++] = replace;
                        }
                    }
                }

                if (componentWrappers != null && componentWrappers.Count > 0)
                {
                    foreach (var componentWrapper in componentWrappers)
                    {
                        // A component entry needs its own ComponentSyncDTO and also a parent
                        // workspace whose DTO is a WorkspaceSyncDTO, because the source workspace
                        // comes from the parent.
                        if (componentWrapper.DescribingDTO != null && componentWrapper.DescribingDTO is ComponentSyncDTO && 
                            componentWrapper.WorkspaceWrapper != null && 
                            componentWrapper.WorkspaceWrapper.DescribingDTO != null && componentWrapper.WorkspaceWrapper.DescribingDTO is WorkspaceSyncDTO)
                        {
                            var componentDTO = componentWrapper.DescribingDTO as ComponentSyncDTO;
                            var wsDTO = componentWrapper.WorkspaceWrapper.DescribingDTO as WorkspaceSyncDTO;


                            var replace = new ParmsWorkspaceReplaceWithWorkspace();
                            replace.workspace = new ParmsWorkspace();
                            replace.workspace.repositoryUrl = componentDTO.TargetRepositoryUrl;
                            replace.workspace.workspaceItemId = componentDTO.TargetWorkspaceItemId;

                            replace.sourceWorkspace = new ParmsWorkspace();
                            replace.sourceWorkspace.repositoryUrl = wsDTO.RepositoryUrl;
                            replace.sourceWorkspace.workspaceItemId = wsDTO.WorkspaceItemId;

                            // Setting componentItemIds limits the replace to this one component
                            // instead of the whole target workspace.
                            replace.componentItemIds = new String[] { componentDTO.ComponentItemId };

                            replaceWithWorkspaces[replaceCount++] = replace;
                        }
                    }
                }
                
                // Trims the unfilled trailing slots. For example, 5 slots with 4 accepted entries
                // shrink to 4, so the request carries no null elements and may be empty.
                Array.Resize(ref replaceWithWorkspaces, replaceCount);
                parms.workspaceReplaceWithWorkspace = replaceWithWorkspaces;
                // Two of the ten units cover building the request and the other eight go to the
                // sub-monitor passed to the base Run; cancellation is checked in between.
                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);
                Result = Run(parms, new SubProgressMonitor(monitor, 8));

                // The base Run sets Result; refresh events are raised only for a run that was not
                // cancelled.
                if (!(Result.Cancelled))
                {
                    SynchronizeWithTeamArtifacts(parms);
                }

                return !Result.Cancelled;
            }
            finally
            {
                // Done runs on every exit from the try block, including the early return and
                // exceptions.
                monitor.Done();
            }
        }

        /// <summary>
        /// Raises one refresh event per replace entry, keyed on the replaced target workspace, so a
        /// target listed twice (for example for two components) is refreshed twice.
        /// </summary>
        private void SynchronizeWithTeamArtifacts(ParmsWorkspaceUpdate parms)
        {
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
