/*
 * Merges the listed patches in one FilesystemClient call, identifying each patch by its change-set
 * item id. The cfa for the call is taken from the first patch only. The DTO the server returns is
 * stored in Result.
 */
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using System.Collections.Generic;

namespace com.ibm.team.filesystem.client.operations
{
    public class MergePatchOperation : AbstractOperation
    {        
        private readonly List<PatchArtifact> patchArtifactList;
        public MergePatchDTO Result { get; set; }

        public MergePatchOperation(List<PatchArtifact> patchArtifactList)
        {
            this.patchArtifactList = patchArtifactList;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(
                monitor, FilesystemClientResources.MergePatchOperation_progress, 10);

            // The list must contain at least one entry; an empty list throws
            // ArgumentOutOfRangeException here, before the try block.
            PatchArtifact target = patchArtifactList[0];
            string cfa = target.cfa;
            string[] patchItemIds = new string[patchArtifactList.Count];
            int index = 0;

            try
            {
                foreach(PatchArtifact patchArtifact in patchArtifactList)
                {
                    patchItemIds[index++] = patchArtifact.patch.ChangeSetItemId;
                }

                // Only the pending patch ids are placed in the parameters; the cfa passed with the
                // call is the only other context given.
                ParmsMergePatch configParms = new ParmsMergePatch();                

                configParms.pendingPatchIds = patchItemIds;
                // 2 units cover collecting the ids and 8 go to the merge, which makes 10.
                // Cancellation is checked before the merge starts.
                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);
                Result = FilesystemClient.DefaultInstance.MergePatches(cfa, configParms, new SubProgressMonitor(monitor, 8));

                return true;
            }
            finally
            {
                monitor.Done();
            }
        }        
    }
}
