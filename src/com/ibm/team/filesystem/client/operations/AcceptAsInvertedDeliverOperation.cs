/*
 * Builds one deliver request whose flow runs the other way from DeliverOperation: each artifact's
 * flow target becomes the source and its context workspace becomes the target, so the chosen
 * workspaces, components, baselines and change sets come into the local workspace through the
 * deliver call. Run fills one parameter array per artifact kind and sends them, with the last cfa
 * seen, to FilesystemClient.DefaultInstance.Deliver, storing the reply in Result. Unlike the base
 * Run, it sets no dilemma handlers and refreshes no Team view artifacts afterward.
 */
using System.Collections.Generic;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.operationrunner;

namespace com.ibm.team.filesystem.client.operations
{
    /// <summary>
    /// Keeps the four artifact lists held by DeliverOperation; only Run differs, reversing source
    /// and target for every entry.
    /// </summary>
    public class AcceptAsInvertedDeliverOperation : DeliverOperation
    {
        /// <summary>
        /// Passes the lists straight to the base constructor; each must be non-null because Run
        /// reads Count on all four.
        /// </summary>
        public AcceptAsInvertedDeliverOperation(List<WorkspaceArtifact> workpaceArtifactList, List<ComponentArtifact> componentArtifactList, List<BaselineArtifact> baselineArtifactList, List<ChangeSetArtifact> changeSetArtifactList)
            : base(workpaceArtifactList, componentArtifactList, baselineArtifactList, changeSetArtifactList)
        {
        }

        /// <summary>
        /// Spends 10 progress units: 2 once the parameters are built and 8 inside the deliver call.
        /// Returns false when the result is cancelled or any lock was held.
        /// </summary>
        public override bool Run(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.WorkspaceUpdateByAcceptOperation_progress, 10);
            try
            {
                // Ends as the cfa of the last artifact visited, in the order workspaces,
                // components, baselines, change sets; stays null when all four lists are empty.
                string cfa = null;
                ParmsDeliverWorkspace[] parmsDeliverWorkspaces = new ParmsDeliverWorkspace[workpaceArtifactList.Count];
                ParmsDeliverComponents[] parmsDeliverComponents = new ParmsDeliverComponents[componentArtifactList.Count];
                // Baselines and change sets share one array and one index: with 2 baselines and 3
                // change sets, slots 0-1 hold baselines and slots 2-4 hold change sets.
                ParmsDeliverChangeSetsOrBaselines[] parmsDeliverChangesetOrBaseline = new ParmsDeliverChangeSetsOrBaselines[baselineArtifactList.Count + changeSetArtifactList.Count];
                int workspaceIndex = 0;
                int componentIndex = 0;
                int changeSetOrBaselineIndex = 0;
                foreach (WorkspaceArtifact workspaceArtifact in workpaceArtifactList)
                {
                    var parmsDeliverWorkspace = new ParmsDeliverWorkspace();
                    parmsDeliverWorkspace.sourceWorkspace = new ParmsWorkspace();
                    // The source is the context workspace's flow target and the target is the
                    // context workspace itself, the reverse of DeliverOperation.
                    parmsDeliverWorkspace.sourceWorkspace.repositoryUrl = workspaceArtifact.contextWorkspace.TargetRepositoryUrl;
                    parmsDeliverWorkspace.sourceWorkspace.workspaceItemId = workspaceArtifact.contextWorkspace.TargetWorkspaceItemId;
                    parmsDeliverWorkspace.targetWorkspace = new ParmsWorkspace();
                    parmsDeliverWorkspace.targetWorkspace.repositoryUrl = workspaceArtifact.contextWorkspace.RepositoryUrl;
                    parmsDeliverWorkspace.targetWorkspace.workspaceItemId = workspaceArtifact.contextWorkspace.WorkspaceItemId;
                    parmsDeliverWorkspaces[workspaceIndex++] = parmsDeliverWorkspace;
                    cfa = workspaceArtifact.cfa; // any of the artifact can have this
                }

                foreach (ComponentArtifact componentArtifact in componentArtifactList)
                {
                    var parmsDeliverComponent = new ParmsDeliverComponents();
                    parmsDeliverComponent.sourceWorkspace = new ParmsWorkspace();
                    // For components, baselines and change sets, the source comes from the
                    // component's own target fields, while the target is the owning workspace
                    // artifact's context workspace.
                    parmsDeliverComponent.sourceWorkspace.repositoryUrl = componentArtifact.component.TargetRepositoryUrl;
                    parmsDeliverComponent.sourceWorkspace.workspaceItemId = componentArtifact.component.TargetWorkspaceItemId;
                    parmsDeliverComponent.targetWorkspace = new ParmsWorkspace();
                    parmsDeliverComponent.targetWorkspace.repositoryUrl = componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                    parmsDeliverComponent.targetWorkspace.workspaceItemId = componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                    // Each entry carries exactly one component id, so several components of one
                    // workspace become separate entries rather than one grouped entry.
                    parmsDeliverComponent.componentItemIds = new string[] { componentArtifact.component.ComponentItemId };
                    parmsDeliverComponents[componentIndex++] = parmsDeliverComponent;
                    cfa = componentArtifact.workspaceArtifact.cfa;
                }

                foreach (BaselineArtifact baselineArtifact in baselineArtifactList)
                {
                    var parmsDeliverChangesetOrBase = new ParmsDeliverChangeSetsOrBaselines();
                    parmsDeliverChangesetOrBase.sourceWorkspace = new ParmsWorkspace();
                    parmsDeliverChangesetOrBase.sourceWorkspace.repositoryUrl = baselineArtifact.componentArtifact.component.TargetRepositoryUrl;
                    parmsDeliverChangesetOrBase.sourceWorkspace.workspaceItemId = baselineArtifact.componentArtifact.component.TargetWorkspaceItemId;
                    parmsDeliverChangesetOrBase.targetWorkspace = new ParmsWorkspace();
                    parmsDeliverChangesetOrBase.targetWorkspace.repositoryUrl = baselineArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                    parmsDeliverChangesetOrBase.targetWorkspace.workspaceItemId = baselineArtifact.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                    parmsDeliverChangesetOrBase.baselineItemIds = new string[] { baselineArtifact.baseline.BaselineItemId };
                    parmsDeliverChangesetOrBaseline[changeSetOrBaselineIndex++] = parmsDeliverChangesetOrBase;
                    cfa = baselineArtifact.componentArtifact.workspaceArtifact.cfa;

                }

                foreach (ChangeSetArtifact changeSetArtifact in changeSetArtifactList)
                {
                    var parmsDeliverChangesetOrBase = new ParmsDeliverChangeSetsOrBaselines();
                    parmsDeliverChangesetOrBase.sourceWorkspace = new ParmsWorkspace();
                    parmsDeliverChangesetOrBase.sourceWorkspace.repositoryUrl = changeSetArtifact.componentArtifact.component.TargetRepositoryUrl;
                    parmsDeliverChangesetOrBase.sourceWorkspace.workspaceItemId = changeSetArtifact.componentArtifact.component.TargetWorkspaceItemId;
                    parmsDeliverChangesetOrBase.targetWorkspace = new ParmsWorkspace();
                    parmsDeliverChangesetOrBase.targetWorkspace.repositoryUrl = changeSetArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                    parmsDeliverChangesetOrBase.targetWorkspace.workspaceItemId = changeSetArtifact.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                    parmsDeliverChangesetOrBase.changeSetItemIds = new string[] { changeSetArtifact.changeSet.ChangeSetItemId };
                    parmsDeliverChangesetOrBaseline[changeSetOrBaselineIndex++] = parmsDeliverChangesetOrBase;
                    cfa = changeSetArtifact.componentArtifact.workspaceArtifact.cfa;
                }

                var parms = new ParmsDeliver();
                parms.deliverWorkspaces = parmsDeliverWorkspaces;
                parms.deliverComponents = parmsDeliverComponents;
                parms.deliverChangeSetsOrBaselines = parmsDeliverChangesetOrBaseline;
                // Cancellation is checked only here, after the parameters are built and before the
                // server call.
                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);

                Result = FilesystemClient.DefaultInstance.Deliver(cfa, parms, new SubProgressMonitor(monitor, 8));
                // Held locks count as a cancelled deliver, which makes Run return false.
                if (Result.LocksWereHeld != null && Result.LocksWereHeld.Length > 0)
                {
                    Result.Cancelled = true;
                }
            }
            finally
            {
                // Runs whether the deliver succeeds or throws, so the monitor is closed in both
                // cases.
                monitor.Done();

            }
            return !Result.Cancelled;
        }
    }
}
