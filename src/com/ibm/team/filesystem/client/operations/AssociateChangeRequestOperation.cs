/*
 * Links change sets to change requests by posting an add-change-request call to the filesystem
 * REST client for every pair of change set id and OSLC link. When the server reports that no back
 * link was added, it tries ChangeRequestUtils.TryAddBackLink with that change set's URI and
 * comment. If that throws, it asks the user on the UI thread whether to go on, and on OK posts the
 * same request again with force set. Run returns false without any server call when ValidArguments
 * rejects the input.
 */
using System;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.foundation.ui;
using com.ibm.team.RTC.NET.diagnostic;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace com.ibm.team.filesystem.client.operations
{
    public class AssociateChangeRequestOperation : AbstractOperation
    {
        #region Public members

        /// <summary>
        /// Arguments is a struct, so the operation keeps its own copy, and later changes to the
        /// caller's value do not reach it.
        /// </summary>
        public AssociateChangeRequestOperation(Arguments arguments)
        {
            this.arguments = arguments;
        }

        /// <summary>
        /// Structure containing all the arguments related to a change request.
        /// </summary>
        public struct Arguments
        {
            /// <summary>
            /// One change request target: OslcLink and Label feed targetOslcResourceUri and
            /// targetLabel, and repoUrl and repoId feed targetRepositoryURI and targetRepoId.
            /// </summary>
            public struct OslcData
            {
                public string OslcLink { get; set; }
                public string Label { get; set; }
                public string repoUrl { get; set; }
		        public string repoId { get; set; }
            }
            /// <summary>
            /// Version control URL
            /// </summary>
            public string SourceRepo { get; set; }

            /// <summary>
            /// Work area UUID
            /// </summary>
            public string WorkspaceId { get; set; }

            /// <summary>
            /// List of Changeset UUID's to be associated
            /// </summary>
            public string[] ChangesetIDs { get; set; }

            /// <summary>
            /// Parent UI Element
            /// </summary>
            public DependencyObject parent { get; set; }

            /// <summary>
            /// Array of change requests
            /// </summary>
            public OslcData[] OslcLinks { get; set; }

            /// <summary>
            /// changesetUri and changesetComment are read at the same index as ChangesetIDs, and
            /// only when the server added no back link.
            /// </summary>
            public string[] changesetUri { get; set; }

            public string[] changesetComment { get; set; }
        }

        public override bool Run(IProgressMonitor monitor)
        {
            try
            {
                // Uses 120 units: 20 for getting the REST client and up to 100 shared among all
                // pairs of change set and link.
                monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.AssociateChangeRequestProgress, 120);
                if (ValidArguments())
                {
                    var restClient = FSServiceInterfaceManager.DefaultInstance.
                        GetFilesystemRestClient(new SubProgressMonitor(monitor, 20));
                    // The per-pair share uses integer division, and ValidArguments rules out zero
                    // lengths. With 3 change sets and 2 links, 100 / 3 = 33 and 33 / 2 = 16, so 96
                    // units are used; with more than 100 pairs the share is 0.
                    int part = 100 / arguments.ChangesetIDs.Length / arguments.OslcLinks.Length;
                    int count = 0;
                    foreach (var changeset in arguments.ChangesetIDs)
                    {
                        foreach (var changeRequest in arguments.OslcLinks)
                        {
                            var parameters = new ParmsPostAddChangeRequest
                            {
                                workspaceId = this.arguments.WorkspaceId,
                                changeSetId = changeset,
                                repositoryUrl = this.arguments.SourceRepo,
                                targetOslcResourceUri = changeRequest.OslcLink,
                                targetLabel = changeRequest.Label,
                                force = false,
                                targetRepoId = changeRequest.repoId,
                                targetRepositoryURI = changeRequest.repoUrl
                            };
                            var backLinkStatus = restClient.postAddChangeRequest(parameters, new SubProgressMonitor(monitor, part));
                            if (!backLinkStatus.BackLinkAdded)
                            {
                                ThreadStart backLinkFailedPrompt = null;
                                // Starts as OK, so the forced post below also runs when
                                // TryAddBackLink succeeds; only Cancel in the prompt skips it.
                                MessageBoxResult result = MessageBoxResult.OK;
                                try
                                {
                                    ChangeRequestUtils.TryAddBackLink(this.arguments.SourceRepo, changeRequest.OslcLink, arguments.changesetUri[count], arguments.changesetComment[count]);
                                }
                                catch (Exception ex)
                                {
                                    RTCTrace.Msg(TraceLevel.Error, "back link creation failed");
                                    RTCTrace.Msg(TraceLevel.Error, ex);
                                    System.Windows.Threading.Dispatcher uiThreadDispatcher = arguments.parent.Dispatcher;
                                    backLinkFailedPrompt = delegate
                                    {
                                        result = MessageDialog.OkCancel(FilesystemClientResources.BackLinkCreationFailedTitle, FilesystemClientResources.BackLinkCreationFailedMessage, MessageBoxResult.Cancel);
                                    };
                                    // Dispatcher.Invoke blocks until the dialog closes, so result
                                    // is set before it is checked; the dialog defaults to Cancel.
                                    uiThreadDispatcher.Invoke(backLinkFailedPrompt);
                                }
                                if (result == MessageBoxResult.OK)
                                {
                                    parameters.force = true;
                                    // The forced retry reports no progress, and its status is not
                                    // checked.
                                    restClient.postAddChangeRequest(parameters, new SubProgressMonitor(monitor, 0));
                                }
                            }
                        }
                        // Advances once per change set, after all of its links, so count tracks
                        // the change set's position.
                        count++;
                    }
                    return true;
                }
                return false;
            }
            finally
            {
                monitor.Done();
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// True only when SourceRepo is non-empty and both ChangesetIDs and OslcLinks are non-null
        /// and non-empty; WorkspaceId and the URI and comment arrays are not checked.
        /// </summary>
        private bool ValidArguments()
        {
            return (!string.IsNullOrEmpty(arguments.SourceRepo) &&
                    !(arguments.ChangesetIDs == null || arguments.ChangesetIDs.Length <= 0) &&
                    !(arguments.OslcLinks == null || arguments.OslcLinks.Length <= 0));
        }

        private Arguments arguments;

        #endregion
    }
}
