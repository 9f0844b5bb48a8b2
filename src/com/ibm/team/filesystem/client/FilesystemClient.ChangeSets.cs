/*
 * Client-side change-set operations (comments, current change set, deliver, accept, suspend,
 * resume, discard, reverse, baselines and snapshots) that each fill a request object and post it
 * through an IFilesystemRestClient from FSServiceInterfaceManager.DefaultInstance. Most methods
 * follow the same pattern: BeginWork sets a tick budget, two ticks go to obtaining the client,
 * eight to the REST call, and Done runs in a finally block so the monitor is closed even when the
 * call throws. Some operations resolve the client for a given copy file area or sandbox path,
 * while others use the default client. The deliver and accept helpers turn per-file sync records
 * into one request entry per change set or baseline, and fill in default dilemma instructions
 * where the caller supplies none.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using com.ibm.team.filesystem.common;
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.rest.client.workspace;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository.service;
using com.ibm.team.repository;
using com.ibm.team.RTC.NET.diagnostic;


namespace com.ibm.team.filesystem.client
{
	public partial class FilesystemClient
	{
        /// <summary>
        /// Builds the change-set reference from the repository URL and item id, then posts the new
        /// comment for that single change set.
        /// </summary>
        public void SetChangeSetComment(String repositoryURL, String changeSetItemId, String comment, IProgressMonitor monitor)
        {
            // Ten ticks in total: two for resolving the REST client and eight for the post.
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                resources.FilesystemClientResources.FilesystemClient_operation_update_changeset_comment,
                10);
            try
            {
                // Uses the client overload without a copy file area, so the call is not tied to
                // any sandbox.
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                    new SubProgressMonitor(monitor, 2));

                ParmsSetChangeSetComment parms = new ParmsSetChangeSetComment();
                ParmsChangeSet changeSet = new ParmsChangeSet();
                changeSet.repositoryUrl = repositoryURL;
                changeSet.changeSetItemId = changeSetItemId;
                parms.changeSet = changeSet;
                parms.comment = comment;

                rest.postSetChangeSetComment(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                // Runs whether or not the post throws, so the caller's monitor is always
                // completed.
                monitor.Done();
            }
        }


        /// <summary>
        /// Posts each prepared comment request in turn, one REST call per element, rather than
        /// batching them into one request.
        /// </summary>
        public void SetChangeSetComment(ParmsSetChangeSetComment[] parms, IProgressMonitor monitor)
        {
            // Budget is twenty ticks per element, matching the 2 + 8 sub-monitor ticks plus the
            // explicit Worked(10) of each pass; for three elements that is 60. The Length read
            // happens before the try, so a null array throws without calling Done.
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                resources.FilesystemClientResources.FilesystemClient_operation_update_changeset_comment,
                20 * parms.Length);
            try
            {        
                foreach (ParmsSetChangeSetComment p in parms)
                {
                    // The client is looked up again on every pass, so each element spends its own
                    // two ticks here.
                    IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                        new SubProgressMonitor(monitor, 2));
                    rest.postSetChangeSetComment(p, new SubProgressMonitor(monitor, 8));
                    monitor.Worked(10);
                    // Checked after each element, so cancellation takes effect between posts and
                    // leaves earlier comments already applied.
                    ProgressMonitorUtil.CheckCancel(monitor);
                }
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Single-request form for callers that have already built the ParmsSetChangeSetComment,
        /// including the change-set reference.
        /// </summary>
        public void SetChangeSetComment(ParmsSetChangeSetComment parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                resources.FilesystemClientResources.FilesystemClient_operation_update_changeset_comment,
                10);
            try
            {
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                    new SubProgressMonitor(monitor, 2));

                rest.postSetChangeSetComment(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Resolves the client for the given copy file area and posts the request unchanged.
        /// </summary>
        public void SetCurrentChangeSet(String cfa, ParmsSetCurrentChangeSet parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                resources.FilesystemClientResources.FilesystemClient_operation_set_current_change_set,
                10);
            try
            {
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                    new SubProgressMonitor(monitor, 2));

                rest.postSetCurrentChangeSet(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }
        /// <summary>
        /// Assembles a deliver request from the caller's arrays and handlers and posts it with no
        /// progress monitor. A TeamRepositoryException is traced at warning level and rethrown.
        /// </summary>
        public DeliverResultDTO Deliver(String copyFileArea,
            ParmsDeliverWorkspace[] deliverWorkspaces, ParmsDeliverComponents[] deliverComponents,
            ParmsDeliverChangeSetsOrBaselines[] deliverChangeSetsOrBaselines,
            ParmsPendingChangesDilemmaHandler changeDilemmaHandler,
            ParmsDeliveryRequiresHistoryReorderingDilemmaHandler historyDilemmaHandler,
            ParmsOutOfSyncInstructions outOfSyncDilemmaHandler, ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler)
        {
            IFilesystemRestClient rest = null;
            try
            {
                // Null is passed as the monitor here and to postDeliver, so this overload reports
                // no progress.
                rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(copyFileArea, null);

                ParmsDeliver parms = new ParmsDeliver();
                parms.deliverWorkspaces = deliverWorkspaces;
                parms.deliverComponents = deliverComponents;
                parms.deliverChangeSetsOrBaselines = deliverChangeSetsOrBaselines;
                // Null handlers are skipped, leaving that field of the new ParmsDeliver as it was
                // created instead of overwriting it with null.
                if (changeDilemmaHandler != null)
                {
                    parms.pendingChangesDilemmaHandler = changeDilemmaHandler;
                }
                if (outOfSyncDilemmaHandler != null)
                {
                    parms.outOfSyncInstructions = outOfSyncDilemmaHandler;
                }
                if (historyDilemmaHandler != null)
                {
                    parms.deliveryRequiresHistoryReorderingDilemmaHandler = historyDilemmaHandler;
                }
                // The sandbox-update handler is the only one given a default: when absent, the
                // instruction of a fresh UpdateSandboxDilemma is used.
                if (sandboxUpdateDilemmaHandler == null)
                {
                    sandboxUpdateDilemmaHandler = (new UpdateSandboxDilemma()).Instruction;
                }
                parms.sandboxUpdateDilemmaHandler = sandboxUpdateDilemmaHandler;

                return rest.postDeliver(parms, null);
            }
            catch (TeamRepositoryException te)
            {
                // Trace output only; the bare throw below keeps the original exception and its
                // stack trace for the caller.
                RTCTrace.Msg(TraceLevel.Warning, "Exception occured while deliver: \n");
                RTCTrace.Msg(TraceLevel.Warning, te.ToString());
                throw;
            }
        }

        /// <summary>
        /// Copies the four handlers into a workspace-update request as given, nulls included, and
        /// hands off to the private AcceptFiles.
        /// </summary>
        public WorkspaceUpdateResultDTO AcceptFiles(String sandbox, IncomingFileSyncInformation[] syncInfos,
                 IncomingBaselineInformation[] baselineInfos, ParmsWorkspaceUpdateDilemmaHandler workspaceUpdateDilemmaHandler,
                 ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler,
                 ParmsOutOfSyncInstructions outOfSyncInstructionsDilemmaHandler,
                 ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler,
        IProgressMonitor monitor)
        {

            ParmsWorkspaceUpdate parms = new ParmsWorkspaceUpdate();
            parms.workspaceUpdateDilemmaHandler = workspaceUpdateDilemmaHandler;
            parms.pendingChangesDilemmaHandler = pendingChangesDilemmaHandler;
            parms.outOfSyncInstructions = outOfSyncInstructionsDilemmaHandler;
            parms.sandboxUpdateDilemmaHandler = sandboxUpdateDilemmaHandler;

            return AcceptFiles(sandbox, syncInfos, baselineInfos, parms, monitor);
        }

        /// <summary>
        /// Accept with default handling: an empty workspace-update handler plus the instructions of
        /// fresh PendingChangesDilemma, OutOfSyncDilemma and UpdateSandboxDilemma objects.
        /// </summary>
        public WorkspaceUpdateResultDTO
            AcceptFiles(String sandbox, IncomingFileSyncInformation[] syncInfos, IncomingBaselineInformation[] baselineInfos,
            IProgressMonitor monitor)
        {
            ParmsWorkspaceUpdate parms = new ParmsWorkspaceUpdate();
            parms.workspaceUpdateDilemmaHandler = new ParmsWorkspaceUpdateDilemmaHandler();
            parms.pendingChangesDilemmaHandler = (new PendingChangesDilemma()).Instruction;
            parms.outOfSyncInstructions = (new OutOfSyncDilemma()).Instruction;
            parms.sandboxUpdateDilemmaHandler = (new UpdateSandboxDilemma()).Instruction;

            return AcceptFiles(sandbox, syncInfos, baselineInfos, parms, monitor);
        }

        /// <summary>
        /// Converts incoming sync and baseline records into detailed accept entries and runs them
        /// through WorkspaceUpdate. The caller's parms is modified in place before use.
        /// </summary>
        private WorkspaceUpdateResultDTO AcceptFiles(String sandbox, IncomingFileSyncInformation[] syncInfos,
                IncomingBaselineInformation[] baselineInfos,
                ParmsWorkspaceUpdate parms,
                IProgressMonitor monitor)
        {
            try
            {
                // Twelve ticks: two for the client, two after the entries are built and five for
                // WorkspaceUpdate. The remaining three are left for Done to finish.
                monitor = ProgressMonitorUtil.BeginWork(monitor,
                    resources.FilesystemClientResources.FilesystemClient_operation_accept,
                    12);
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                    sandbox, new SubProgressMonitor(monitor, 2));

                List<ParmsWorkspaceAcceptDetailed> parmsAcceptDetailed = new List<ParmsWorkspaceAcceptDetailed>();

                // One entry per sync record, each holding a single change-set id. Records that
                // share a workspace pair still become separate entries. syncInfos is not
                // null-checked, so a null array throws here.
                foreach (IncomingFileSyncInformation syncInfo in syncInfos)
                {
                    ParmsWorkspaceAcceptDetailed acceptDetailed = new ParmsWorkspaceAcceptDetailed();
                    acceptDetailed.workspace = new ParmsWorkspace();
                    // workspace takes the record's source fields and sourceWorkspace takes its
                    // target fields.
                    acceptDetailed.workspace.repositoryUrl = syncInfo.sourceRepositoryURI;
                    acceptDetailed.workspace.workspaceItemId = syncInfo.sourceWorkspaceId;

                    acceptDetailed.sourceWorkspace = new ParmsWorkspace();
                    acceptDetailed.sourceWorkspace.repositoryUrl = syncInfo.targetRepositoryURI;
                    acceptDetailed.sourceWorkspace.workspaceItemId = syncInfo.targetWorkspaceId;

                    // A one-element array, so every change-set id gets its own accept entry.
                    acceptDetailed.changeSetItemIds = new String[] { syncInfo.sourceChangesetId };
                    parmsAcceptDetailed.Add(acceptDetailed);
                }

                List<ParmsWorkspaceAcceptDetailed> baselineParmsAcceptDetailed = new List<ParmsWorkspaceAcceptDetailed>();

                // Baselines are optional; a null array just adds no baseline entries.
                if (baselineInfos != null)
                {
                    foreach (IncomingBaselineInformation baselineInfo in baselineInfos)
                    {
                        ParmsWorkspaceAcceptDetailed baselineAcceptDetailed = new ParmsWorkspaceAcceptDetailed();
                        baselineAcceptDetailed.workspace = new ParmsWorkspace();
                        baselineAcceptDetailed.workspace.repositoryUrl = baselineInfo.sourceRepositoryURI;
                        baselineAcceptDetailed.workspace.workspaceItemId = baselineInfo.sourceWorkspaceId;

                        baselineAcceptDetailed.sourceWorkspace = new ParmsWorkspace();
                        baselineAcceptDetailed.sourceWorkspace.repositoryUrl = baselineInfo.targetRepositoryURI;
                        baselineAcceptDetailed.sourceWorkspace.workspaceItemId = baselineInfo.targetWorkspaceId;

                        // Like the change-set entries, each baseline entry names exactly one
                        // baseline id.
                        baselineAcceptDetailed.baselineItemIds = new String[] { baselineInfo.baselineItemId };
                        baselineParmsAcceptDetailed.Add(baselineAcceptDetailed);
                    }
                }

                // Clears the plain accept list so the request carries only the detailed entries
                // built above.
                parms.workspaceAccept = null;
                List<ParmsWorkspaceAcceptDetailed> allAccepts = new List<ParmsWorkspaceAcceptDetailed>();
                // Change-set entries go first and baseline entries follow, each group keeping its
                // input order. With two sync records and one baseline, the array holds three
                // entries in that order.
                allAccepts.AddRange(parmsAcceptDetailed);
                allAccepts.AddRange(baselineParmsAcceptDetailed);
                parms.workspaceAcceptDetailed = allAccepts.ToArray();
                // The request is not marked evaluate-only.
                parms.evaluateRequestOnly = false;

                monitor.Worked(2);

                return WorkspaceUpdate(parms, new SubProgressMonitor(monitor, 5));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Delivers each outgoing change set using fixed default handlers. History reordering is
        /// set to "cancel", not left to the caller.
        /// </summary>
        public DeliverResultDTO DeliverFiles(String cfa, OutgoingFileSyncInformation[] syncInfos, IProgressMonitor monitor)
        {
            // Twelve ticks: two for the client, eight for the post and one in the finally block;
            // Done completes the last one.
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                    resources.FilesystemClientResources.FilesystemClient_operation_deliver,
                    12);

            IFilesystemRestClient rest = null;
            try
            {
                rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa, new SubProgressMonitor(monitor, 2));

                ParmsDeliver parms = new ParmsDeliver();
                // The deliver dilemma handler comes from the shared
                // DeliverDilemma.DefaultInstance. The other instructions come from newly created
                // dilemma objects on each call.
                parms.deliverDilemmaHandler = DeliverDilemma.DefaultInstance;
                parms.pendingChangesDilemmaHandler = (new PendingChangesDilemma()).Instruction;
                parms.outOfSyncInstructions = (new OutOfSyncDilemma()).Instruction;
                parms.sandboxUpdateDilemmaHandler = (new UpdateSandboxDilemma()).Instruction;
                parms.deliveryRequiresHistoryReorderingDilemmaHandler = new ParmsDeliveryRequiresHistoryReorderingDilemmaHandler();
                // Fixes the history-reordering answer as the string "cancel" whenever a delivery
                // would need history reordering.
                parms.deliveryRequiresHistoryReorderingDilemmaHandler.deliveryRequiresHistoryReordering = "cancel";

                // Sized from syncInfos.Length and filled in input order through i, so each index
                // holds the entry for the record at the same position.
                ParmsDeliverChangeSetsOrBaselines[] sets = new ParmsDeliverChangeSetsOrBaselines[syncInfos.Length];
                int i = 0;
                foreach (OutgoingFileSyncInformation syncInfo in syncInfos)
                {
                    ParmsDeliverChangeSetsOrBaselines set = new ParmsDeliverChangeSetsOrBaselines();
                    set.sourceWorkspace = new ParmsWorkspace();
                    set.sourceWorkspace.repositoryUrl = syncInfo.sourceRepositoryURI;
                    set.sourceWorkspace.workspaceItemId = syncInfo.sourceWorkspaceId;

                    set.targetWorkspace = new ParmsWorkspace();
                    set.targetWorkspace.repositoryUrl = syncInfo.targetRepositoryURI;
                    set.targetWorkspace.workspaceItemId = syncInfo.targetWorkspaceId;

                    // One change-set id per entry, so the request has exactly as many entries as
                    // there are sync records.
                    set.changeSetItemIds = new String[] { syncInfo.changesetId };
                    sets[i++] = set;
                }

                parms.deliverChangeSetsOrBaselines = sets;

                return rest.postDeliver(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                // Because it sits in finally, this tick is reported even when the post throws.
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Same deliver as the default overload, except that every handler comes from the caller,
        /// nulls included. Building the change-set entries is left to the private Deliver.
        /// </summary>
        public DeliverResultDTO DeliverFiles(String cfa, ParmsDeliverDilemmaHandler deliverDilemmaHandler,
            ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler,
            ParmsOutOfSyncInstructions outOfSyncInstructions,
            ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler,
            ParmsDeliveryRequiresHistoryReorderingDilemmaHandler deliveryRequiresHistoryReorderingDilemmaHandler,
            OutgoingFileSyncInformation[] syncInfos, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                    resources.FilesystemClientResources.FilesystemClient_operation_deliver,
                    12);

            try
            {
                ParmsDeliver parms = new ParmsDeliver();
                parms.deliverDilemmaHandler = deliverDilemmaHandler;
                parms.pendingChangesDilemmaHandler = pendingChangesDilemmaHandler;
                parms.outOfSyncInstructions = outOfSyncInstructions;
                parms.sandboxUpdateDilemmaHandler = sandboxUpdateDilemmaHandler;
                parms.deliveryRequiresHistoryReorderingDilemmaHandler = deliveryRequiresHistoryReorderingDilemmaHandler;

                // Gets a ten-tick sub-monitor; with the Worked(1) in finally, eleven of the twelve
                // ticks are reported before Done.
                return Deliver(parms, cfa, syncInfos, new SubProgressMonitor(monitor, 10));
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }

        /// <summary>
        /// Fills parms.deliverChangeSetsOrBaselines from the sync records and posts it. Any list
        /// already on parms is replaced.
        /// </summary>
        private DeliverResultDTO Deliver(ParmsDeliver parms, String cfa, OutgoingFileSyncInformation[] syncInfos, IProgressMonitor monitor)
        {
            // Starts its own twelve-tick task on the sub-monitor; the two client ticks plus eight
            // post ticks account for ten of them.
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                    resources.FilesystemClientResources.FilesystemClient_operation_deliver,
                    12);

            try
            {
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                    new SubProgressMonitor(monitor, 2));

                // Built the same way as in the default DeliverFiles: one entry per record, each
                // with a single change-set id and its source and target workspaces.
                ParmsDeliverChangeSetsOrBaselines[] sets = new ParmsDeliverChangeSetsOrBaselines[syncInfos.Length];
                int i = 0;
                foreach (OutgoingFileSyncInformation syncInfo in syncInfos)
                {
                    ParmsDeliverChangeSetsOrBaselines set = new ParmsDeliverChangeSetsOrBaselines();
                    set.sourceWorkspace = new ParmsWorkspace();
                    set.sourceWorkspace.repositoryUrl = syncInfo.sourceRepositoryURI;
                    set.sourceWorkspace.workspaceItemId = syncInfo.sourceWorkspaceId;

                    set.targetWorkspace = new ParmsWorkspace();
                    set.targetWorkspace.repositoryUrl = syncInfo.targetRepositoryURI;
                    set.targetWorkspace.workspaceItemId = syncInfo.targetWorkspaceId;

                    set.changeSetItemIds = new String[] { syncInfo.changesetId };
                    sets[i++] = set;
                }

                // Overwrites whatever the caller placed in this field, so callers of DeliverFiles
                // cannot pre-fill change sets or baselines.
                parms.deliverChangeSetsOrBaselines = sets;

                return rest.postDeliver(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Posts a fully prepared deliver request unchanged, resolving the client from the given
        /// copy file area.
        /// </summary>
        public DeliverResultDTO Deliver(String cfa, ParmsDeliver parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                    resources.FilesystemClientResources.FilesystemClient_operation_deliver,
                    10);
            try
            {
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                    new SubProgressMonitor(monitor, 2));

                return rest.postDeliver(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Resolves the client for the copy file area and posts the suspend request as given,
        /// returning the server's result.
        /// </summary>
        public SuspendResultDTO SuspendChangeSets(String cfa, ParmsSuspendChangeSets parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                resources.FilesystemClientResources.FilesystemClient_operation_suspend_change_sets,
                10);
            try
            {
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                    new SubProgressMonitor(monitor, 2));

                return rest.postSuspendChangeSets(parms,
                    new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Same pattern as suspend: the client comes from the copy file area and the result of the
        /// resume post is returned as is.
        /// </summary>
        public ResumeResultDTO ResumeChangeSets(String cfa, ParmsResumeChangeSets parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                resources.FilesystemClientResources.FilesystemClient_operation_resume_suspended_change_sets,
                10);
            try
            {
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                    new SubProgressMonitor(monitor, 2));

                return rest.postResumeChangeSets(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Uses the default REST client with no copy file area and returns the result of discarding
        /// the change sets in parms.
        /// </summary>
        public DiscardResultDTO DiscardChangeSets(ParmsDiscardChangeSets parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                resources.FilesystemClientResources.FilesystemClient_operation_discard_change_sets,
                10);
            try
            {
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                    new SubProgressMonitor(monitor, 2));

                return rest.postDiscardChangeSets(parms,
                    new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Resolves the client for the copy file area and posts the removal. The post's result is
        /// not returned to the caller.
        /// </summary>
        public void DiscardSuspendedChangeSets(String cfa, ParmsRemoveSuspendedChangeSets parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                resources.FilesystemClientResources.FilesystemClient_operation_discard_change_sets,
                10);
            try
            {
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(cfa,
                    new SubProgressMonitor(monitor, 2));

                rest.postRemoveSuspendedChangeSets(parms,
                    new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Posts the request as an accept-as-patch through the default client and returns the
        /// resulting patch DTO.
        /// </summary>
        public AcceptAsPatchDTO ReverseChangeSets(ParmsAcceptAsPatch parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                resources.FilesystemClientResources.ReverseChangeSetOperation_operation_description,
                10);
            try
            {
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                    new SubProgressMonitor(monitor, 2));

                return rest.postAcceptAsPatch(parms, new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Posts the baseline-creation request through the default client and returns the server's
        /// result.
        /// </summary>
        public CreateBaselineResultDTO CreateBaselines(ParmsCreateBaselines parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                resources.FilesystemClientResources.FilesystemClient_operation_create_base_lines,
                10);
            try
            {
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                    new SubProgressMonitor(monitor, 2));

                return rest.postCreateBaselines(parms,
                    new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Posts a baseline-set request through the default client and returns its result. The
        /// monitor task uses the create-snapshot label.
        /// </summary>
        public CreateBaselineSetResultDTO CreateSnapshot(ParmsCreateBaselineSet parms, IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                resources.FilesystemClientResources.FilesystemClient_operation_create_snapshot,
                10);
            try
            {
                IFilesystemRestClient rest = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                    new SubProgressMonitor(monitor, 2));

                return rest.postCreateBaselineSet(parms,
                    new SubProgressMonitor(monitor, 8));
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
