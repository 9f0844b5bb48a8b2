/*
 * Removes a group of suspended change sets in one FilesystemClient call. The cfa and the workspace
 * sent with the request are taken only from the first entry, so every id in the list is submitted
 * under that workspace. Progress is split into 2 units for collecting ids and 8 for the server
 * call.
 */
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using System.Collections.Generic;

namespace com.ibm.team.filesystem.client.operations
{
    public class DiscardSuspendedChangeSetOperation : AbstractOperation
    {
        private readonly List<ChangeSetArtifact> changeSetArtifactList;

        public DiscardSuspendedChangeSetOperation(List<ChangeSetArtifact> changeSetArtifactList)
        {
            this.changeSetArtifactList = changeSetArtifactList;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(
                monitor, FilesystemClientResources.DiscardOperation_progress, 10);

            // The list must contain at least one entry; indexing an empty list throws
            // ArgumentOutOfRangeException. This read happens before the try block.
            ChangeSetArtifact target = changeSetArtifactList[0];
            string cfa = target.componentArtifact.workspaceArtifact.cfa;
            // The array is sized to the list, so each entry fills one slot in list order.
            string[] changeSetItemIds = new string[changeSetArtifactList.Count];
            int index = 0;
            try
            {
                foreach (ChangeSetArtifact changeSetArtifact in changeSetArtifactList)
                {
                    changeSetItemIds[index++] = changeSetArtifact.changeSet.ChangeSetItemId;
                }
                ParmsRemoveSuspendedChangeSets configParms = new ParmsRemoveSuspendedChangeSets();
                configParms.workspace = new ParmsWorkspace();
                configParms.workspace.repositoryUrl = target.componentArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                configParms.workspace.workspaceItemId = target.componentArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                configParms.changeSetItemIds = changeSetItemIds;

                // Collecting the ids counts as 2 units, then cancellation is checked before the
                // request is sent.
                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);
                FilesystemClient.DefaultInstance.DiscardSuspendedChangeSets(cfa, configParms, new SubProgressMonitor(monitor, 8));

                // The method reports success unless an exception is thrown, because the call's
                // outcome is not inspected.
                return true;
            }
            finally
            {
                monitor.Done();
            }
        }
        
    }
}
