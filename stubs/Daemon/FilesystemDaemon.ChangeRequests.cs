// The stand-in filesystem daemon: change request handlers (link and unlink change sets and OSLC change requests).
using System;
using System.Linq;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        /// <summary>
        /// Links a change set to a change request. When the change request is a work item of a repository the daemon reaches,
        /// the daemon adds the back link there itself; otherwise it links only when forced (the caller adds the back link).
        /// </summary>
        public AddChangeRequestDTO postAddChangeRequest(ParmsPostAddChangeRequest parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            RepositoryStandIn target = RepositoryStandIn.Find(parms.targetRepositoryURI) ?? RepositoryStandIn.FindById(parms.targetRepoId);
            RepoWorkItem workItem = target == null ? null : target.FindWorkItemByUri(parms.targetOslcResourceUri);
            lock (server)
            {
                RepoChangeSet changeSet = ChangeSetOf(server, parms.changeSetId);
                if (workItem == null && !parms.force)
                {
                    return new AddChangeRequestDTO() { BackLinkAdded = false };
                }
                if (!server.OslcLinks.Any(l => l.ChangeSetId == changeSet.ItemId && l.TargetUri == parms.targetOslcResourceUri))
                {
                    server.OslcLinks.Add(new RepoOslcLink() {
                        ChangeSetId = changeSet.ItemId, TargetUri = parms.targetOslcResourceUri, Label = parms.targetLabel,
                        TargetRepositoryUrl = workItem == null ? null : target.Url
                    });
                }
            }
            if (workItem != null)
            {
                lock (target)
                {
                    if (!workItem.ChangeSetIds.Contains(parms.changeSetId))
                    {
                        workItem.ChangeSetIds.Add(parms.changeSetId);
                    }
                }
            }
            return new AddChangeRequestDTO() { BackLinkAdded = workItem != null };
        }

        /// <summary>Removes the links of a change set to a change request, and the back link on a work item the daemon reaches.</summary>
        public RemoveChangeRequestDTO postRemoveChangeRequest(ParmsPostRemoveChangeRequest parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            RepoOslcLink[] removed;
            lock (server)
            {
                RepoChangeSet changeSet = ChangeSetOf(server, parms.changeSetId);
                removed = server.OslcLinks.Where(l => l.ChangeSetId == changeSet.ItemId && l.TargetUri == parms.targetOslcResourceUri).ToArray();
                server.OslcLinks.RemoveAll(removed.Contains);
            }
            foreach (RepoOslcLink link in removed.Where(l => l.TargetRepositoryUrl != null))
            {
                RepositoryStandIn target = RepositoryStandIn.Find(parms.targetRepositoryUrl ?? link.TargetRepositoryUrl);
                RepoWorkItem workItem = target == null ? null : target.FindWorkItemByUri(link.TargetUri);
                if (workItem != null)
                {
                    lock (target)
                    {
                        workItem.ChangeSetIds.Remove(link.ChangeSetId);
                    }
                }
            }
            return new RemoveChangeRequestDTO();
        }

        internal static RepoChangeSet ChangeSetOf(RepositoryStandIn server, string changeSetItemId)
        {
            RepoChangeSet changeSet = server.FindChangeSet(changeSetItemId);
            if (changeSet == null)
            {
                throw new TeamRepositoryException(String.Format("The change set {0} is not in the repository {1}.", changeSetItemId, server.Url));
            }
            return changeSet;
        }
    }
}
