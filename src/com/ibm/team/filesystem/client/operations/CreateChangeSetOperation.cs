/*
 * Creates one change set per listed component, each flagged as current, with one server call per
 * component. The results are collected in list order in Result. Each component gets its own cfa,
 * its own workspace parameters and its own 10 units of progress.
 */
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.changeset;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using System.Collections.Generic;

namespace com.ibm.team.filesystem.client.operations
{
    public class CreateChangeSetOperation : AbstractOperation
    {
        private readonly List<ComponentArtifact> componentArtifactList;
        public List<CreateResultDTO> Result { get; set; }
        public CreateChangeSetOperation(List<ComponentArtifact> componentArtifactList)
        {
            this.componentArtifactList = componentArtifactList;
            Result = new List<CreateResultDTO>();
        }

        public override bool Run(IProgressMonitor monitor)
        {
            // The total work is 10 units per component, and each loop pass reports 2 + 8. For
            // example, three components make 30 units. An empty list declares 0 units, makes no
            // calls and returns true with Result empty.
            monitor = ProgressMonitorUtil.BeginWork(
                monitor, FilesystemClientResources.CreateChangeSetOperation_progress, 10 * (componentArtifactList.Count));
            // Clearing first keeps a repeated Run from adding to results left by an earlier call.
            Result.Clear();  

            string cfa = null;
            try
            {
                foreach(ComponentArtifact compArtifact in componentArtifactList)
                {
                    // This cfa comes from the component artifact itself, not from its workspace
                    // artifact.
                    cfa = compArtifact.cfa;
                    
                    monitor.Worked(2);
                    // Cancellation is checked before each server call. Results from earlier passes
                    // stay in Result when a later pass throws.
                    ProgressMonitorUtil.CheckCancel(monitor);
                    ParmsCreateChangeSet configParms = new ParmsCreateChangeSet();
                    configParms.workspace = new ParmsWorkspace();
                    configParms.workspace.repositoryUrl = compArtifact.workspaceArtifact.contextWorkspace.RepositoryUrl;
                    configParms.workspace.workspaceItemId = compArtifact.workspaceArtifact.contextWorkspace.WorkspaceItemId;
                    configParms.componentItemId = compArtifact.component.ComponentItemId;
                    // Each created change set is requested as the current one for its component.
                    configParms.current = true;

                    this.Result.Add(FilesystemClient.DefaultInstance.CreateChangeSet(cfa, configParms, new SubProgressMonitor(monitor, 8)));
                }
                return true;

            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
