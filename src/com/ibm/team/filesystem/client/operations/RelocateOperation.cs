/*
 * Moves individual changes into a target change set within one workspace, using a REST client
 * obtained for the supplied cfa. Each change is identified by its versionable item id together
 * with the id of the change set that holds it now. All the changes are sent as a single post, and
 * the returned check-in result is kept in Result.
 */
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using System.Collections.Generic;

namespace com.ibm.team.filesystem.client.operations
{
    public class RelocateOperation : AbstractOperation
    {
        private readonly string cfa;
        private readonly string repositoryUrl;
        private readonly string workspaceItemId;
        private readonly List<ChangeArtifact> changeArtifactList;
        private readonly ChangeSetSyncDTO changeSetDTO;        
        public CheckInResultDTO Result { get; set; }

        public RelocateOperation(    
            string cfa,
            string repositoryUrl,
            string workspaceItemId,
            List<ChangeArtifact> changeArtifactList,
            ChangeSetSyncDTO changeSetDTO)
        {
            this.cfa = cfa;
            this.repositoryUrl = repositoryUrl;
            this.workspaceItemId = workspaceItemId;
            this.changeArtifactList = changeArtifactList;
            this.changeSetDTO = changeSetDTO;
        }

        public override bool Run(IProgressMonitor monitor)
        {            
            monitor = ProgressMonitorUtil.BeginWork(
                monitor, FilesystemClientResources.RelocateOperation_progress, 10);

            try
            {
                // The client is looked up for this operation's cfa and is given 2 units.
                IFilesystemRestClient server = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(
                    cfa, 
                    new SubProgressMonitor(monitor, 2));

                ParmsRelocateChanges configParms = new ParmsRelocateChanges();                
                // A null target DTO leaves the target id null. Otherwise the DTO's change-set id
                // becomes the target.
                configParms.targetChangeSetItemId = changeSetDTO != null ? changeSetDTO.ChangeSetItemId : null;
                configParms.workspace = new ParmsWorkspace();
                configParms.workspace.repositoryUrl = repositoryUrl;
                configParms.workspace.workspaceItemId = workspaceItemId;

                List<ParmsChangesToRelocate> changesToRelocateList = new List<ParmsChangesToRelocate>();
                // Each change artifact becomes one entry. Two changes to the same item that sit in
                // different change sets produce two entries.
                foreach (ChangeArtifact changeArtifact in changeArtifactList)
                {
                    ParmsChangesToRelocate parmsChangesToRelocate = new ParmsChangesToRelocate();
                    parmsChangesToRelocate.versionableItemId = changeArtifact.change.VersionableItemId;
                    // The source change set is reached through the change's own change-set
                    // artifact, so that link must be set.
                    parmsChangesToRelocate.changeSetItemId = changeArtifact.changeSetArtifact.changeSet.ChangeSetItemId;
                    changesToRelocateList.Add(parmsChangesToRelocate);
                }
                // An empty change list still produces an empty array, and that array is posted.
                configParms.changesToRelocate = changesToRelocateList.ToArray();
                // Only 4 of the 10 units pass through sub-monitors, and Done in finally closes out
                // the rest. No cancel check is made between the two calls.
                Result = server.postRelocateChanges(configParms, new SubProgressMonitor(monitor, 2));
                return true;
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
