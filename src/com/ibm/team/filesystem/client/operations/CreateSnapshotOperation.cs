/*
 * Creates a snapshot of one workspace from a single server request, with new baselines requested
 * and some components optionally excluded. When the server returns a baseline set, the operation
 * refreshes cached baseline information for the workspace that owns it. Progress is split into 2
 * units for preparation and 8 for the server call.
 */
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.workspace;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.scm.common.wrappers;

namespace com.ibm.team.filesystem.client.operations
{
    public class CreateSnapshotOperation : AbstractOperation
    {
        private readonly WorkspaceWrapper workpaceWrapper;
        private readonly string[] excludedComponentIds;
        private readonly string name;
        private readonly string comment;
        private readonly bool forceBaselineCreation;
        public CreateBaselineSetResultDTO Result { get; set; }

        public CreateSnapshotOperation(WorkspaceWrapper workpaceWrapper, string[] excludedComponentIds, string name, string comment, bool forceBaselineCreation)
        {            
            this.workpaceWrapper = workpaceWrapper;
            this.excludedComponentIds = excludedComponentIds;
            this.name = name;
            this.comment = comment;
            this.forceBaselineCreation = forceBaselineCreation;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(
                monitor, FilesystemClientResources.CreateSnapshotOperation_progress, 10);

            try
            {
                ParmsCreateBaselineSet configParms = new ParmsCreateBaselineSet();
                configParms.workspace = new ParmsWorkspace();
                configParms.workspace.repositoryUrl = workpaceWrapper.RepositoryURL;
                configParms.workspace.workspaceItemId = workpaceWrapper.ItemId;                
                // When no exclusions are given, the parameter keeps its default. Otherwise the
                // caller's array is passed as it is.
                if(excludedComponentIds != null)
                {
                    configParms.excludedComponentItemIds = excludedComponentIds;
                }
                configParms.name = name;
                configParms.comment = comment;
                // New baselines are always requested. Whether creation is forced is left to the
                // caller's flag.
                configParms.createNewBaselines = true;
                configParms.forceBaselineCreation = forceBaselineCreation;

                monitor.Worked(2);
                // Cancellation is checked before the server call, so a cancel at this point sends
                // nothing.
                ProgressMonitorUtil.CheckCancel(monitor);
                Result = FilesystemClient.DefaultInstance.CreateSnapshot(configParms, new SubProgressMonitor(monitor, 8));
                if (Result != null && Result.BaselineSet != null)
                {
                    // The repository URL and owner workspace come from the returned baseline set,
                    // not from the wrapper passed in.
                    ComponentBaselineUpdater.UpdateBaselineInformation(Result.BaselineSet.RepositoryURL, Result.BaselineSet.OwnerWorkspaceItemId);
                }

                // The method returns true whether or not the refresh ran. Failures arrive only as
                // exceptions from the calls above.
                return true;
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
