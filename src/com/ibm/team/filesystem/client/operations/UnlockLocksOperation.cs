/*
 * Unlocks the given locks in one UnlockResources request. Each lock wrapper becomes one entry,
 * owned by the contributor currently logged in to that wrapper's repository. The request's dilemma
 * handler sets currentUserDoesntOwnLock to "no". The dispatcher is passed on to the client call,
 * the call's answer is stored in Result, and Run returns false when that answer reports a cancel.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.common.wrappers;
using com.ibm.team.repository.client.internalimpl;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.filesystem.rest.client.locks;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.repository.common;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.client.resources;

namespace com.ibm.team.filesystem.client.operations
{
    public class UnlockLocksOperation : AbstractOperation
    {
        private readonly List<LockWrapper> lockWrappers;

        private Dispatcher dispatcher;

        public UnlockResourcesResultDTO Result
        {
            get;
            private set;
        }

        public UnlockLocksOperation(Dispatcher dispatcher, List<LockWrapper> lockWrappers)
        {
            this.dispatcher = dispatcher;
            this.lockWrappers = lockWrappers;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            // The budget of 10 splits as 1 at the start, 8 for the server call and 1 in finally.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FilesystemClient_Operation_UnlockingResources, 10);
            monitor.Worked(1);
            try
            {
                // Every wrapper adds exactly one entry, so the array is full with no skipping or
                // resizing.
                ParmsUnlock[] parmUnlockArray = new ParmsUnlock[lockWrappers.Count];
                int nParmUnLockCount = 0;

                foreach (LockWrapper lockWrapper in lockWrappers)
                {
                    ParmsUnlock parmUnlock = new ParmsUnlock();
                    parmUnlock.workspace = new ParmsWorkspace();
                    parmUnlock.workspace.repositoryUrl = lockWrapper.RepositoryURL;
                    parmUnlock.workspace.workspaceItemId = lockWrapper.StreamItemId;
                    parmUnlock.componentItemId = lockWrapper.ComponentItemId;
                    parmUnlock.versionable = new ParmsVersionable();
                    parmUnlock.versionable.itemId = lockWrapper.FileItemId;
                    parmUnlock.versionable.versionableItemType = "file";
                    // The repository and its logged-in contributor are looked up for each wrapper,
                    // so locks from different repositories each carry that repository's user id.
                    ITeamRepository iRepository = TeamRepositoryClient.DefaultInstance.GetTeamRepository(lockWrapper.RepositoryURL);
                    com.ibm.team.repository.Contributor contributor = TeamRepositoryClient.DefaultInstance.GetCurrentLoggedInContributor(iRepository);
                    parmUnlock.contributorItemId = contributor.ItemId;
                    parmUnlockArray[nParmUnLockCount++] = parmUnlock;
                }

                // Cancellation is checked once, after all entries are built and before the server
                // call.
                ProgressMonitorUtil.CheckCancel(monitor);
                
                ParmsUnlockResources parmsUnlockResources = new ParmsUnlockResources();
                parmsUnlockResources.locks = parmUnlockArray;
                parmsUnlockResources.lockDilemmaHandler = new ParmsLockDilemmaHandler();
                parmsUnlockResources.lockDilemmaHandler.currentUserDoesntOwnLock = "no";
                this.Result = FilesystemClient.DefaultInstance.UnlockResources(dispatcher, parmsUnlockResources , new SubProgressMonitor(monitor, 8));

                return !Result.Cancelled;
            }
            finally
            {
                // Spends the final unit and closes the monitor even when building the request or
                // the call throws.
                monitor.Worked(1);
                monitor.Done();
            }
        }
    }
}
