/*
 * Sets the same comment on each listed change set in one repository, with one filesystem client
 * call per id. Progress gets 10 units per id: each pass of the loop reports 2 before the cancel
 * check and gives 7 to the call, and the finally block adds 1 before closing the monitor.
 */
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;

namespace com.ibm.team.filesystem.client.operations
{
    public class EditChangeSetCommentOperation : AbstractOperation
    {
        private readonly string repositoryURL;
        private readonly string[] changeSetItemIds;
        private readonly string comment;

        public EditChangeSetCommentOperation(string repositoryURL, string[] changeSetItemIds, string comment)
        {
            this.repositoryURL = repositoryURL;
            this.changeSetItemIds = changeSetItemIds;
            this.comment = comment;
        }
        public override bool Run(IProgressMonitor monitor)
        {
            try
            {
                // With three ids this begins 30 units; the loop reports 27 and the finally block 1
                // more.
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.EditCommentProgressMessage, 10 * changeSetItemIds.Length);
                for (var i = 0; i < changeSetItemIds.Length; i++)
                {
                    var request = new ParmsSetChangeSetComment();
                    request.changeSet = new ParmsChangeSet();
                    request.changeSet.repositoryUrl = repositoryURL;
                    // A fresh request is built for each id and differs from the others only in the
                    // change set id.
                    request.changeSet.changeSetItemId = changeSetItemIds[i];
                    request.comment = comment;

                    monitor.Worked(2);
                    ProgressMonitorUtil.CheckCancel(monitor);

                    FilesystemClient.DefaultInstance.SetChangeSetComment(request, new SubProgressMonitor(monitor, 7));
                }
                return true;
            }
            finally
            {
                monitor.Worked(1);
                monitor.Done();
            }
        }
    }
}
