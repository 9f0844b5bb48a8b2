/*
 * Removes links from change sets. For each change set, every existing link is compared with each
 * requested link by target comment and target URI. A match first tries to remove the back link on
 * the target, then removes the link from the change set on the server. The instance keeps a record
 * of removed links, so a requested link is removed at most once across all change sets and across
 * repeated Runs. A login failure ends the run, while other back-link errors are traced and the
 * server removal still goes ahead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;
using com.ibm.team.foundation.core.operations;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.scm.common.wrappers;
using com.ibm.team.scm.rich.rest.dto;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client.workspace;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.RTC.NET.diagnostic;
using System.Windows;


namespace com.ibm.team.filesystem.client.operations
{
    public class RemoveChangeRequestOperation : AbstractOperation
    {
        /// <summary>
        /// Grows with each removal and is never cleared, so it lasts for the life of the instance.
        /// </summary>
        private List<ScmOslcLink> removedLinks = new List<ScmOslcLink>();
        private ScmChangeSetList changeSetInfo;
        private List<ScmOslcLink> linksToRemove;
        private string repoURL;

        private string message;

        /// <summary>
        /// Passed unchanged to TryRemoveBackLink; the constructor sets it to an empty string.
        /// </summary>
        public string Suffix
        {
            get;
            set;
        }

        private DependencyObject parentControl;

        public RemoveChangeRequestOperation(DependencyObject parentControl, ScmChangeSetList changeSetInfo, List<ScmOslcLink> linksToRemove, string repoURL, String message)
        {
            this.changeSetInfo = changeSetInfo;
            this.linksToRemove = linksToRemove;
            this.repoURL = repoURL;
            this.message = message;
            this.parentControl = parentControl;
            this.Suffix = String.Empty;
        }

        public override bool Run(IProgressMonitor monitor)
        {
            // The budget is 200, and each removal spends 5 through its sub-monitor plus 5
            // directly, so 20 removals fill it.
            monitor = ProgressMonitorUtil.BeginWork(monitor, message, 200);
            try
            {
                // If either input is null, nothing is removed and Run still returns true.
                if (changeSetInfo != null && linksToRemove != null)
                {
                    foreach (ScmChangeSet changeSet in changeSetInfo.ChangeSets)
                    {
                        if (changeSet.OslcLinks != null)
                        {
                            foreach (ScmOslcLink existingLink in changeSet.OslcLinks)
                            {
                                foreach (ScmOslcLink linkToRemove in linksToRemove)
                                {
                                    // Both the comment and the URI must be equal, and a requested
                                    // link already in removedLinks is skipped even when it matches
                                    // a later change set.
                                    if (existingLink.TargetComment.Equals(linkToRemove.TargetComment) &&
                                        existingLink.TargetUri.Equals(linkToRemove.TargetUri) &&
                                        !removedLinks.Contains(linkToRemove))
                                    {
                                        try
                                        {
                                            ChangeRequestUtils.TryRemoveBackLink(this.parentControl, repoURL, linkToRemove.TargetUri, changeSet.ItemId, this.Suffix);
                                        }
                                        catch (OslcLoginFailedException ex)
                                        {
                                            // Rethrowing a login failure skips this link's server
                                            // removal and ends Run; links removed earlier stay
                                            // removed.
                                            throw ex;
                                        }
                                        catch (Exception e)
                                        {
                                            // Any other back-link error is only traced, so the
                                            // change set link below is removed anyway.
                                            RTCTrace.Msg(TraceLevel.Error, e);
                                        }
                                        FilesystemClient.DefaultInstance.RemoveChangeRequest(repoURL, changeSet.ItemId, null, linkToRemove.TargetUri, true, new SubProgressMonitor(monitor, 5));
                                        removedLinks.Add(linkToRemove);
                                        monitor.Worked(5);
                                    }
                                }
                            }
                        }
                    }
                }
                // Returns true whether or not any link matched.
                return true;
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
