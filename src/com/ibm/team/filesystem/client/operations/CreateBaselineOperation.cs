/*
 * Creates a baseline for each listed component in a single server call, then refreshes cached
 * baseline information once for each distinct workspace involved. Run turns every component into a
 * request that shares the same name and comment. It packs the requests, together with the dilemma
 * handlers held in the public properties, into one parameters object for
 * FilesystemClient.DefaultInstance.CreateBaselines. The constructor fills every handler property
 * with a default, so a caller that wants other behaviour must replace them before calling Run.
 * Only a result that exists and was not cancelled leads to SynchronizeWithTeamArtifacts and a true
 * return.
 */
using com.ibm.team.filesystem.client.dilemma;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.workspace;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.scm.common;
using System.Collections.Generic;

namespace com.ibm.team.filesystem.client.operations
{
    public class CreateBaselineOperation : AbstractOperation
    {
        private readonly List<ComponentArtifact> componentArtifactList;
        private readonly string name;
        private readonly string comment;

        public CreateBaselineResultDTO Result { get; set; }
        public PendingChangesDilemma PendingChangesDilemma { get; set; }
        public OutOfSyncDilemma OutOfSyncDilemma { get; set; }
        public UpdateSandboxDilemma UpdateSandboxDilemma { get; set; }
        public ParmsCreateBaselineDilemmaHandler CreateBaselineDilemmaHandler { get; set; }
        public bool flagConfigurationsWithUnCheckedInChanges;

        public CreateBaselineOperation(
            List<ComponentArtifact> componentArtifactList, string name, string comment)
        {
            this.componentArtifactList = componentArtifactList;
            this.name = name;
            this.comment = comment;
            PendingChangesDilemma = new PendingChangesDilemma();
            OutOfSyncDilemma = new OutOfSyncDilemma();
            // Unlike the other three handlers, this default is a shared instance rather than a new
            // object.
            CreateBaselineDilemmaHandler = CreateBaselineDilemma.DefaultInstance;
            UpdateSandboxDilemma = new UpdateSandboxDilemma();
        }

        public override bool Run(IProgressMonitor monitor)
        {            
            monitor = ProgressMonitorUtil.BeginWork(
                monitor, FilesystemClientResources.NewBaselineOperation_progress, 10);
            // After the loop this holds the cfa of the last component in the list, or null when
            // the list is empty.
            string cfa = null;
           
            int index = 0;
            // The array is sized to the list, so the loop fills each slot exactly once. An empty
            // list still produces an empty array, and that array is sent.
            ParmsCreateBaselineRequest[] requests = new ParmsCreateBaselineRequest[componentArtifactList.Count];
            try
            {
                foreach (ComponentArtifact compArtifact in componentArtifactList)
                {
                    requests[index] = new ParmsCreateBaselineRequest();                    
                    requests[index].name = name;
                    requests[index].comment = comment;
                    requests[index].componentItemId = compArtifact.component.ComponentItemId;
                    requests[index].workspace = new ParmsWorkspace();
                    requests[index].workspace.repositoryUrl = compArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                    requests[index].workspace.workspaceItemId = compArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                    cfa = compArtifact.workspaceArtifact.cfa;
                    index++;
                }

                // Building the requests counts as 2 of the 10 units. The cancel check then stops
                // the operation before anything reaches the server.
                monitor.Worked(2);
                ProgressMonitorUtil.CheckCancel(monitor);
                ParmsCreateBaselines configParms = new ParmsCreateBaselines();
                configParms.pendingChangesDilemmaHandler = PendingChangesDilemma.Instruction;
                configParms.outOfSyncInstructions = OutOfSyncDilemma.Instruction;
                configParms.createBaselineDilemmaHandler = CreateBaselineDilemmaHandler;
                configParms.sandboxUpdateDilemmaHandler = UpdateSandboxDilemma.Instruction;
                configParms.requests = requests;

                // The server call receives the remaining 8 units, so 2 + 8 completes the 10
                // declared in BeginWork.
                Result = FilesystemClient.DefaultInstance.CreateBaselines(configParms, new SubProgressMonitor(monitor, 8));
                // A null or cancelled result skips the refresh, and the return below uses the same
                // test.
                if(Result != null && !Result.Cancelled)
                {
                    SynchronizeWithTeamArtifacts(cfa);
                }

                return Result != null && !Result.Cancelled;
            }
            finally
            {
                // Done runs in finally, so the monitor is closed even when CheckCancel or the
                // server call throws.
                monitor.Done();
            }
        }

        /// <summary>
        /// Refreshes baseline information once per workspace item id, in list order. For example,
        /// components from workspaces A, A and B lead to two updates, first A and then B. Each
        /// update uses the repository URL of the first component seen for that workspace.
        /// </summary>
        private void SynchronizeWithTeamArtifacts(string cfa)
        {                        
            List<string> visitedOwnerItemIds = new List<string>();

            foreach(ComponentArtifact compArtifact in componentArtifactList)
            {
                string ownerId = compArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                string repositoryURL = compArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                bool visited = false;
                // This is a linear search over the ids already handled; it is enough to skip
                // duplicates among the listed components.
                foreach(string vs in visitedOwnerItemIds)
                {
                    if(vs.Equals(ownerId))
                    {
                        visited = true;
                        break;
                    }                    
                }

                if(!visited)
                {
                    visitedOwnerItemIds.Add(ownerId);
                    ComponentBaselineUpdater.UpdateBaselineInformation(repositoryURL, ownerId);
                }                
            }
        }
    }
}
