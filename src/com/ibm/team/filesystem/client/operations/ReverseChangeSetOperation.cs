/*
 * Asks the server to build a patch that reverses the given change sets. It sends an
 * accept-as-patch request with the reverse flag set, addressed only by repository URL and
 * change-set ids. The returned patch description is stored in Result.
 */
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;

namespace com.ibm.team.filesystem.client.operations
{
    public class ReverseChangeSetOperation : AbstractOperation
    {
        private readonly string repositoryURL;
        private readonly string[] changeSetItemIds;
        public AcceptAsPatchDTO Result { get; set; }

        public ReverseChangeSetOperation(string repositoryURL, string[] changeSetItemIds)
        {
            this.repositoryURL = repositoryURL;
            this.changeSetItemIds = changeSetItemIds;
        }

        public override bool Run(IProgressMonitor monitor)
        {            
            monitor = ProgressMonitorUtil.BeginWork(
                monitor, FilesystemClientResources.ReverseChangeSetOperation_operation_description, 10);

            // Progress is spent as 1 unit here, 1 after building the parameters, 7 for the server
            // call and 1 in finally, which makes 10.
            monitor.Worked(1);

            try
            {
                ParmsAcceptAsPatch configParms = new ParmsAcceptAsPatch();
                // The reverse flag is the only setting beyond the repository and the ids. No
                // workspace is named in this request.
                configParms.reverse = true;
                configParms.repositoryUrl = repositoryURL;
                configParms.changeSetItemIds = changeSetItemIds;

                monitor.Worked(1);
                // Cancellation is checked before the server is contacted.
                ProgressMonitorUtil.CheckCancel(monitor);
                Result = FilesystemClient.DefaultInstance.ReverseChangeSets(configParms, new SubProgressMonitor(monitor, 7));

                return true;
            }
            finally
            {
                // This last unit is reported even when the call throws, and then the monitor is
                // closed.
                monitor.Worked(1);
                monitor.Done();
            }
        }
    }
}
