using System.Collections.Generic;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.RTC.NET.diagnostic;
using System;
using System.Diagnostics;
namespace com.ibm.team.filesystem.client.operations
{
    /// <summary>
    /// Sends one deliver request that covers whole workspaces, single components, baselines and
    /// change sets. If it is not cancelled, it then raises Team view refresh and delete events for
    /// the affected target workspaces.
    /// </summary>
    public class DeliverOperation : AbstractDeliverOperation
    {
        /// <summary>
        /// Run reads Count on all four lists, so each must be non-null, though an empty list is
        /// fine. The synchronize methods also tolerate null.
        /// </summary>
        protected readonly List<WorkspaceArtifact> workpaceArtifactList;
        protected readonly List<ComponentArtifact> componentArtifactList;
        protected readonly List<BaselineArtifact> baselineArtifactList;
        protected readonly List<ChangeSetArtifact> changeSetArtifactList;
        
        public bool flagFlowToNonDefaultTarget = false;
        public bool flagComponentsToFlow = false;
        public bool flagConfigurationsWithUnCheckedInChanges = false;
        public bool flagHistoryReorderingRequired = false;

        /// <summary>
        /// Searches in a fixed order and returns the first name found: component artifacts, then
        /// the component of change set artifacts, then that of baseline artifacts, then the
        /// components of each workspace. The result is the empty string when componentId is null or
        /// empty, when nothing matches, or when the lookup throws.
        /// </summary>
        public string GetFailingComponentName(string componentId)
        {
            string componentName = string.Empty;
            if (string.IsNullOrEmpty(componentId))
                return componentName;
            try
            {
                if (componentArtifactList != null && (componentArtifactList.Count > 0))
                {
                    ComponentArtifact retArtifact = null;
                    retArtifact = componentArtifactList.Find(item => item.component.ComponentItemId == componentId);
                    if (retArtifact != null)
                    {
                        componentName = retArtifact.component.ComponentName;
                    }
                }
                if (string.IsNullOrEmpty(componentName) && changeSetArtifactList != null && (changeSetArtifactList.Count > 0))
                {
                    ChangeSetArtifact retArtifact = null;
                    retArtifact = changeSetArtifactList.Find(item => item.componentArtifact.component.ComponentItemId == componentId);
                    if (retArtifact != null)
                    {
                        componentName = retArtifact.componentArtifact.component.ComponentName;
                    }
                }
                if (string.IsNullOrEmpty(componentName) && baselineArtifactList != null && (baselineArtifactList.Count > 0))
                {
                    BaselineArtifact retArtifact = null;
                    retArtifact = baselineArtifactList.Find(item => item.componentArtifact.component.ComponentItemId == componentId);
                    if (retArtifact != null)
                    {
                        componentName = retArtifact.componentArtifact.component.ComponentName;

                    }
                }
                if (string.IsNullOrEmpty(componentName) && workpaceArtifactList != null && (workpaceArtifactList.Count > 0))
                {
                    foreach (WorkspaceArtifact artifact in workpaceArtifactList)
                    {                      
                        // Workspace artifacts without a context workspace are skipped instead of
                        // failing the whole lookup.
                        if (artifact.contextWorkspace != null)
                        {
                            ComponentSyncDTO[] sdto = artifact.contextWorkspace.Components;
                            if (sdto != null)
                            {
                                ComponentSyncDTO retArtifact =  Array.Find(sdto, item => item.ComponentItemId == componentId);
                                if (retArtifact != null)
                                { 
                                    componentName = retArtifact.ComponentName;
                                    break;
                                }
                            }
                        }
                    }
                }                
            }
            catch (Exception)
            {
                // An exception here can only come from a lookup before any name is set, so the
                // empty string is returned.
                RTCTrace.Msg(TraceLevel.Error, "Component Name not found");
            }
            return componentName;
        }
        /**
		 * Constructor
		 */
        public DeliverOperation(List<WorkspaceArtifact> workpaceArtifactList, List<ComponentArtifact> componentArtifactList, List<BaselineArtifact> baselineArtifactList, List<ChangeSetArtifact> changeSetArtifactList)
        {
            this.workpaceArtifactList = workpaceArtifactList;
            this.componentArtifactList = componentArtifactList;
            this.baselineArtifactList = baselineArtifactList;
            this.changeSetArtifactList = changeSetArtifactList;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            // 10 units: 2 for building the parameters and 8 for the deliver call.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.DeliverOperation_progress, 10);
            try
            {
                string cfa = null;
                ParmsDeliverWorkspace[] parmsDeliverWorkspaces = new ParmsDeliverWorkspace[workpaceArtifactList.Count];
                ParmsDeliverComponents[] parmsDeliverComponents = new ParmsDeliverComponents[componentArtifactList.Count];
                // Baselines and change sets share this array, baselines first. For example, 2
                // baselines and 3 change sets fill slots 0 to 1 and then 2 to 4.
                ParmsDeliverChangeSetsOrBaselines[] parmsDeliverChangesetOrBaseline = new ParmsDeliverChangeSetsOrBaselines[baselineArtifactList.Count + changeSetArtifactList.Count];
                int workspaceIndex = 0;
                int componentIndex = 0;
                int changeSetOrBaselineIndex = 0;
                foreach (WorkspaceArtifact workspaceArtifact in workpaceArtifactList)
                {
                    var parmsDeliverWorkspace = new ParmsDeliverWorkspace();
                    parmsDeliverWorkspace.sourceWorkspace = new ParmsWorkspace();
                    parmsDeliverWorkspace.sourceWorkspace.repositoryUrl = workspaceArtifact.contextWorkspace.RepositoryUrl;
                    parmsDeliverWorkspace.sourceWorkspace.workspaceItemId = workspaceArtifact.contextWorkspace.WorkspaceItemId;
                    parmsDeliverWorkspace.targetWorkspace = new ParmsWorkspace();
                    parmsDeliverWorkspace.targetWorkspace.repositoryUrl = workspaceArtifact.contextWorkspace.TargetRepositoryUrl;
                    parmsDeliverWorkspace.targetWorkspace.workspaceItemId = workspaceArtifact.contextWorkspace.TargetWorkspaceItemId;
                    parmsDeliverWorkspaces[workspaceIndex++] = parmsDeliverWorkspace;
                    // Each later loop overwrites this value, so the artifact that was handled last
                    // decides the work area. Change sets win, then baselines, components and
                    // workspaces. It is null when all four lists are empty.
                    cfa = workspaceArtifact.cfa; // any of the artifact can have this
                }

                foreach (ComponentArtifact componentArtifact in componentArtifactList)
                {
                    var parmsDeliverComponent = new ParmsDeliverComponents();
                    parmsDeliverComponent.sourceWorkspace = new ParmsWorkspace();
                    parmsDeliverComponent.sourceWorkspace.repositoryUrl = componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                    parmsDeliverComponent.sourceWorkspace.workspaceItemId = componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                    parmsDeliverComponent.targetWorkspace = new ParmsWorkspace();
                    parmsDeliverComponent.targetWorkspace.repositoryUrl = componentArtifact.component.TargetRepositoryUrl;
                    parmsDeliverComponent.targetWorkspace.workspaceItemId = componentArtifact.component.TargetWorkspaceItemId;
                    // Each component is sent as its own entry with a single id, even when several
                    // components come from the same workspace.
                    parmsDeliverComponent.componentItemIds = new string[] { componentArtifact.component.ComponentItemId };
                    parmsDeliverComponents[componentIndex++] = parmsDeliverComponent;
                    cfa = componentArtifact.workspaceArtifact.cfa;
                }

                foreach (BaselineArtifact baselineArtifact in baselineArtifactList)
                {
                    var parmsDeliverChangesetOrBase = new ParmsDeliverChangeSetsOrBaselines();
                    parmsDeliverChangesetOrBase.sourceWorkspace = new ParmsWorkspace();
                    parmsDeliverChangesetOrBase.sourceWorkspace.repositoryUrl = baselineArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                    parmsDeliverChangesetOrBase.sourceWorkspace.workspaceItemId = baselineArtifact.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                    parmsDeliverChangesetOrBase.targetWorkspace = new ParmsWorkspace();
                    parmsDeliverChangesetOrBase.targetWorkspace.repositoryUrl = baselineArtifact.componentArtifact.component.TargetRepositoryUrl;
                    parmsDeliverChangesetOrBase.targetWorkspace.workspaceItemId = baselineArtifact.componentArtifact.component.TargetWorkspaceItemId;
                    parmsDeliverChangesetOrBase.baselineItemIds = new string[] { baselineArtifact.baseline.BaselineItemId };
                    parmsDeliverChangesetOrBaseline[changeSetOrBaselineIndex++] = parmsDeliverChangesetOrBase;
                    cfa = baselineArtifact.componentArtifact.workspaceArtifact.cfa;

                }

                foreach (ChangeSetArtifact changeSetArtifact in changeSetArtifactList)
                {
                    var parmsDeliverChangesetOrBase = new ParmsDeliverChangeSetsOrBaselines();
                    parmsDeliverChangesetOrBase.sourceWorkspace = new ParmsWorkspace();
                    parmsDeliverChangesetOrBase.sourceWorkspace.repositoryUrl = changeSetArtifact.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                    parmsDeliverChangesetOrBase.sourceWorkspace.workspaceItemId = changeSetArtifact.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                    parmsDeliverChangesetOrBase.targetWorkspace = new ParmsWorkspace();
                    parmsDeliverChangesetOrBase.targetWorkspace.repositoryUrl = changeSetArtifact.componentArtifact.component.TargetRepositoryUrl;
                    parmsDeliverChangesetOrBase.targetWorkspace.workspaceItemId = changeSetArtifact.componentArtifact.component.TargetWorkspaceItemId;
                    parmsDeliverChangesetOrBase.changeSetItemIds = new string[] { changeSetArtifact.changeSet.ChangeSetItemId };
                    parmsDeliverChangesetOrBaseline[changeSetOrBaselineIndex++] = parmsDeliverChangesetOrBase;
                    cfa = changeSetArtifact.componentArtifact.workspaceArtifact.cfa;
                }

                var parms = new ParmsDeliver();
                parms.deliverWorkspaces = parmsDeliverWorkspaces;
                parms.deliverComponents = parmsDeliverComponents;
                parms.deliverChangeSetsOrBaselines = parmsDeliverChangesetOrBaseline;
                parms.deliverDilemmaHandler = DeliverDilemmaHandler;
                parms.pendingChangesDilemmaHandler = PendingChangesDilemma.Instruction;
                parms.outOfSyncInstructions = OutOfSyncDilemma.Instruction;
                parms.deliveryRequiresHistoryReorderingDilemmaHandler = HistoryDilemmaHandler;
                parms.sandboxUpdateDilemmaHandler = UpdateSandboxDilemma.Instruction;

                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);

                Result = FilesystemClient.DefaultInstance.Deliver(cfa, parms, new SubProgressMonitor(monitor, 8));
                // Held locks are treated as a cancellation, so no team artifacts are refreshed and
                // Run returns false.
                if (Result.LocksWereHeld != null && Result.LocksWereHeld.Length > 0)
                {
                    Result.Cancelled = true;
                }
                if (!Result.Cancelled)
                {
                    SynchronizeTeamArtifacts(parms, cfa);
                }
            }

            finally
            {
                monitor.Done();
            }
            return !Result.Cancelled;
        }
        /// <summary>
        /// Synchronize the Team view artifacts and repositories view artifacts after the deliver is successful.
        /// </summary>
        /// <param name="parms">Deliver parameters</param>
        /// <param name="cfa">Representative work area</param>
        /// <remarks>
        /// The Team View artifacts are refreshed only when the deliver dilemma handler is set.
        /// </remarks>
        private void SynchronizeTeamArtifacts(ParmsDeliver parms, string cfa)
        {
            // If deliver dilemma handler is set then we refresh the source team view artifacts.
            if (DeliverDilemmaHandler != null)
            {
                // RTC 320939: Sync issue - if adding new component via deliver wizard, the sandboxes are 
                // not updated with the additional component, we have to manually do a file->synchronize - 
                // also validate->status says "could not update workspace" 

                // Determine if we deliver component.
                // In case we received a valid component and workspace id or we received a valid
                // change set or a valid baseline, then one or more of the components were delivered.
                if ((parms.deliverComponents != null && parms.deliverComponents.Length != 0))
                {
                    SynchronizeComponentDeliveries(cfa);
                }

                // deliverDilemmaHandler was set from DeliverDilemmaHandler, which was checked as
                // non-null above. A null flowComponents counts as not "continue".
                if ("continue".Equals(parms.deliverDilemmaHandler.flowComponents))
                {
                    SynchronizeWorkspaceDeliveries(flowComponents: true);
                }
                else
                {
                    SynchronizeWorkspaceDeliveries(flowComponents: false);
                }

                // If we have received any baseline then they will only include component to flow setting
                // hence there is no need to check for flow setting.
                if (parms.deliverChangeSetsOrBaselines != null && parms.deliverChangeSetsOrBaselines.Length != 0)
                {
                    // The array also holds change set entries, so this runs when only change sets
                    // were delivered. In that case SynchronizeBaselineDeliveries finds no
                    // baselines to visit.
                    SynchronizeBaselineDeliveries();
                }

                // We skip the change set deliveries as we only update active changes sets and we never flow change sets.
            }
        }
        /// <summary>
        /// Synchronize the Team view artifacts with the triggered workspaces.
        /// </summary>
        /// <param name="flowComponents">Flag indicating if we need to refresh added or deleted components</param>
        /// <remarks>
        /// When the flow component flag is set, we refresh the target workspace of added components and
        /// raise a deleted event for removed components. Otherwise we refresh the target workspace of
        /// outgoing components.
        /// </remarks>
        private void SynchronizeWorkspaceDeliveries(bool flowComponents)
        {
            if (workpaceArtifactList != null)
            {
                // We refresh the Team View for target workspace for now as we have don't have visibility to notification
                // list transition.
                foreach (var workspace in workpaceArtifactList)
                {
                    ComponentSyncDTO[] workspaceComponents = workspace.contextWorkspace.Components;
                    if (workspaceComponents != null)
                    {
                        foreach (var workspaceComponent in workspaceComponents)
                        {
                            // Refreshes are not de-duplicated here, so one event is raised for
                            // each matching component, even for the same target workspace.
                            if (flowComponents)
                            {
                                // The repository URL comes from the workspace, while the target
                                // workspace id comes from the component.
                                if (workspaceComponent.LocalAddedType)
                                {
                                    PendingChangesSynchronizer.RaiseWorkspaceRefreshEvent(workspace.contextWorkspace.TargetRepositoryUrl, workspaceComponent.TargetWorkspaceItemId);
                                }
                                else if (workspaceComponent.LocalRemovedType)
                                {
                                    PendingChangesSynchronizer.RaiseComponentDeletedEvent(workspace.contextWorkspace.TargetRepositoryUrl, workspaceComponent.TargetWorkspaceItemId, workspaceComponent.ComponentItemId);
                                }
                            }
                            else
                            {
                                // We refresh the workspace of all the outgoing components.
                                if (workspaceComponent.OutgoingBaselines != null && workspaceComponent.OutgoingBaselines.Length != 0)
                                {
                                    PendingChangesSynchronizer.RaiseWorkspaceRefreshEvent(workspace.contextWorkspace.TargetRepositoryUrl, workspaceComponent.TargetWorkspaceItemId);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Synchronize the Team view artifacts with the triggered target workspace.
        /// </summary>
        /// <param name="cfa">Representative work area</param>
        /// <remarks>
        /// We refresh newly added components always, hence we call workspace refresh for the target workspace.
        /// Otherwise we refresh the target workspace of outgoing components and raise a deleted event for
        /// removed components.
        /// </remarks>
        private void SynchronizeComponentDeliveries(string cfa)
        {
            // Only added components check this list. A component with outgoing baselines always
            // refreshes but is still recorded, so a later added component for the same target
            // workspace is skipped.
            List<String> refreshedWorkspaces = new List<string>();
            if (componentArtifactList != null)
            {
                foreach (var componentArtifact in componentArtifactList) 
                {
                    if (componentArtifact.component.LocalAddedType)
                    {
                        // If we have already accumulated the workspace being refreshed then we can skip else we can add this.
                        if (!Contains(refreshedWorkspaces, componentArtifact.component.TargetWorkspaceItemId)) {
                            PendingChangesSynchronizer.RaiseWorkspaceRefreshEvent(componentArtifact.workspaceArtifact.contextWorkspace.TargetRepositoryUrl, componentArtifact.component.TargetWorkspaceItemId);
                            refreshedWorkspaces.Add(componentArtifact.component.TargetWorkspaceItemId);
                        }
                    }
                    else
                    {
                        // We refresh the workspace of all the outgoing components.
                        if (componentArtifact.component.OutgoingBaselines != null && componentArtifact.component.OutgoingBaselines.Length != 0)
                        {
                            PendingChangesSynchronizer.RaiseWorkspaceRefreshEvent(componentArtifact.workspaceArtifact.contextWorkspace.TargetRepositoryUrl, componentArtifact.component.TargetWorkspaceItemId);
                            refreshedWorkspaces.Add(componentArtifact.component.TargetWorkspaceItemId);
                        }
                        else if (componentArtifact.component.LocalRemovedType)
                        {
                            PendingChangesSynchronizer.RaiseComponentDeletedEvent(componentArtifact.workspaceArtifact.contextWorkspace.TargetRepositoryUrl, componentArtifact.component.TargetWorkspaceItemId, componentArtifact.component.ComponentItemId);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Synchronize the Team view artifacts with the triggered target workspace.
        /// </summary>
        /// <remarks>
        /// We refresh newly added components always, hence we call workspace refresh for the target workspace.
        /// Here we just do refresh for the target workspaces as there is no component to flow setting,hence we
        /// will always do a component refresh and not trust the pending changes to do its job.
        /// </remarks>
        private void SynchronizeBaselineDeliveries()
        {
            // Keyed by target workspace id alone, so one refresh is raised for each distinct id,
            // whatever the repository.
            List<String> refreshedWorkspaces = new List<string>();
            if (baselineArtifactList != null)
            {
                foreach (var baseline in baselineArtifactList)
                {
                    // If we have already accumulated the workspace being refreshed then we can skip else we can add this.
                    if (!Contains(refreshedWorkspaces, baseline.componentArtifact.component.TargetWorkspaceItemId))
                    {
                        PendingChangesSynchronizer.RaiseWorkspaceRefreshEvent(baseline.componentArtifact.workspaceArtifact.contextWorkspace.TargetRepositoryUrl, baseline.componentArtifact.component.TargetWorkspaceItemId);
                        refreshedWorkspaces.Add(baseline.componentArtifact.component.TargetWorkspaceItemId);
                    }
                }
            }
        }
        /// <summary>
        /// Check if the specified string is present in the specified list.
        /// </summary>
        /// <param name="list">The string list to search.</param>
        /// <param name="str">The string to search.</param>
        /// <returns>Results of the search.</returns>
        private bool Contains(List<string> list, string str)
        {
            if (list != null && str != null) 
            {
                foreach (var item in list) 
                {
                    if (str.Equals(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
