// The stand-in filesystem daemon: lock handlers (lock and unlock files in streams, the locks of the streams a sandbox flows to).
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.locks;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        public const string LOCKED_RESOURCES_NOTIFICATION = "LockedResourcesDTORefreshNotification";

        /// <summary>Locks files of streams for the contributor logged in; nothing is locked when one of them cannot be.</summary>
        public void postLockResources(ParmsLockResources parms, IProgressMonitor monitor)
        {
            foreach (ParmsLock request in parms.locks)
            {
                RepositoryStandIn server = Server(request.workspace.repositoryUrl);
                lock (server)
                {
                    RepoVersionable versionable = LockedVersionable(server, request.workspace.workspaceItemId, request.componentItemId, request.versionable.itemId);
                    RepoLock held = server.FindLock(request.workspace.workspaceItemId, request.componentItemId, request.versionable.itemId);
                    if (held != null && held.ContributorId != LoggedInContributor(server))
                    {
                        RepoContributor owner = server.FindContributor(held.ContributorId);
                        throw new TeamRepositoryException(String.Format("{0} is already locked by {1}.", versionable.Name, owner == null ? held.ContributorId : owner.Name));
                    }
                }
            }
            foreach (ParmsLock request in parms.locks)
            {
                RepositoryStandIn server = Server(request.workspace.repositoryUrl);
                server.Lock(request.workspace.workspaceItemId, request.componentItemId, request.versionable.itemId, LoggedInContributor(server));
            }
            NotifyLocks(parms.locks.Select(r => r.workspace.workspaceItemId));
        }

        /// <summary>
        /// Releases the contributor's locks; a lock another contributor holds is released, kept (and reported) or stops it all,
        /// as the lock dilemma handler says ("continue", "no", "cancel").
        /// </summary>
        public UnlockResourcesResultDTO postUnlockResources(ParmsUnlockResources parms, IProgressMonitor monitor)
        {
            string instruction = parms.lockDilemmaHandler == null ? null : parms.lockDilemmaHandler.currentUserDoesntOwnLock;
            List<KeyValuePair<RepositoryStandIn, RepoLock>> release = new List<KeyValuePair<RepositoryStandIn, RepoLock>>();
            List<LockEntryDTO> kept = new List<LockEntryDTO>();
            foreach (ParmsUnlock request in parms.locks)
            {
                RepositoryStandIn server = Server(request.workspace.repositoryUrl);
                RepoLock held = server.FindLock(request.workspace.workspaceItemId, request.componentItemId, request.versionable.itemId);
                if (held == null)
                {
                    continue;
                }
                if (held.ContributorId == (request.contributorItemId ?? LoggedInContributor(server)) || "continue".Equals(instruction))
                {
                    release.Add(new KeyValuePair<RepositoryStandIn, RepoLock>(server, held));
                }
                else if ("cancel".Equals(instruction))
                {
                    return new UnlockResourcesResultDTO() { Cancelled = true };
                }
                else
                {
                    kept.Add(new LockEntryDTO() { WorkspaceItemId = held.StreamId, ComponentItemId = held.ComponentId, VersionableItemId = held.VersionableId });
                }
            }
            foreach (KeyValuePair<RepositoryStandIn, RepoLock> entry in release)
            {
                lock (entry.Key)
                {
                    entry.Key.Locks.Remove(entry.Value);
                }
            }
            NotifyLocks(release.Select(e => e.Value.StreamId));
            return new UnlockResourcesResultDTO() { CurrentUserDoesntOwnLocks = kept.ToArray() };
        }

        /// <summary>
        /// The locks of the streams that the sandbox's workspaces flow to (and of streams loaded themselves): the contributor's
        /// own as user locks, the others' as team locks, with the files of the sandbox they lock.
        /// </summary>
        public LockedResourcesDTO getLockedResources(IProgressMonitor monitor)
        {
            SandboxState state = State;
            List<ContributorNameDTO> owners = new List<ContributorNameDTO>();
            List<LockedShareableDTO> lockedShareables = new List<LockedShareableDTO>();
            List<StreamLockReportDTO> userLocks = new List<StreamLockReportDTO>();
            List<StreamLockReportDTO> teamLocks = new List<StreamLockReportDTO>();
            HashSet<string> seen = new HashSet<string>();
            foreach (SandboxWorkspace sandboxWorkspace in state.Workspaces.ToList())
            {
                RepositoryStandIn server = RepositoryStandIn.Find(sandboxWorkspace.RepositoryUrl);
                RepoWorkspace workspace = server == null ? null : server.FindWorkspace(sandboxWorkspace.WorkspaceItemId);
                if (workspace == null)
                {
                    continue;
                }
                lock (server)
                {
                    RepoWorkspace stream = FlowStream(server, workspace);
                    if (stream == null)
                    {
                        continue;
                    }
                    string me = LoggedInContributor(server);
                    foreach (RepoLock held in server.Locks.Where(l => l.StreamId == stream.ItemId))
                    {
                        foreach (SandboxItem item in state.Items.Values.Where(i => i.ItemId == held.VersionableId && i.Share.ComponentItemId == held.ComponentId && i.Share.Workspace == sandboxWorkspace))
                        {
                            lockedShareables.Add(new LockedShareableDTO() {
                                LockedShareable = new ShareableDTO() { SandboxPath = state.Root, RelativePath = ToPathDTO(item.Path) },
                                VersionableItemId = held.VersionableId, ComponentItemId = held.ComponentId, StreamItemId = held.StreamId
                            });
                        }
                        if (owners.All(o => o.ContributorItemId != held.ContributorId))
                        {
                            RepoContributor owner = server.FindContributor(held.ContributorId);
                            owners.Add(new ContributorNameDTO() { ContributorItemId = held.ContributorId, Name = owner == null ? null : owner.Name });
                        }
                    }
                    if (seen.Add(server.Url + "|" + stream.ItemId))
                    {
                        AddLockReport(userLocks, stream, server.Locks.Where(l => l.StreamId == stream.ItemId && l.ContributorId == me));
                        AddLockReport(teamLocks, stream, server.Locks.Where(l => l.StreamId == stream.ItemId && l.ContributorId != me));
                    }
                }
            }
            return new LockedResourcesDTO() {
                Owners = owners.ToArray(), LockedShareables = lockedShareables.ToArray(), UserLocks = userLocks.ToArray(), TeamLocks = teamLocks.ToArray()
            };
        }

        /// <summary>The stream a workspace flows to (itself when it is a stream), or null.</summary>
        private static RepoWorkspace FlowStream(RepositoryStandIn server, RepoWorkspace workspace)
        {
            RepoWorkspace stream = workspace.IsStream ? workspace : server.FindWorkspace(workspace.CurrentFlowTargetId ?? workspace.DefaultFlowTargetId ?? String.Empty);
            return stream != null && stream.IsStream ? stream : null;
        }

        /// <summary>Tells the clients of the sandboxes whose workspaces flow to one of those streams that its locks changed.</summary>
        private static void NotifyLocks(IEnumerable<string> streamIds)
        {
            FilesystemDaemon[] daemons;
            lock (running)
            {
                daemons = running.Values.Distinct().ToArray();
            }
            foreach (FilesystemDaemon daemon in daemons)
            {
                SandboxState state;
                lock (sandboxStates)
                {
                    sandboxStates.TryGetValue(SandboxKey(daemon.sandbox), out state);
                }
                if (state != null && state.Workspaces.ToList().Any(w => {
                    RepositoryStandIn server = RepositoryStandIn.Find(w.RepositoryUrl);
                    RepoWorkspace workspace = server == null ? null : server.FindWorkspace(w.WorkspaceItemId);
                    RepoWorkspace stream = workspace == null ? null : FlowStream(server, workspace);
                    return stream != null && streamIds.Contains(stream.ItemId);
                }))
                {
                    daemon.channel.Notify(LOCKED_RESOURCES_NOTIFICATION, null);
                }
            }
        }

        private static void AddLockReport(List<StreamLockReportDTO> reports, RepoWorkspace stream, IEnumerable<RepoLock> locks)
        {
            ComponentLockReportDTO[] components = locks.GroupBy(l => l.ComponentId).Select(g => new ComponentLockReportDTO() {
                ComponentItemId = g.Key,
                VersionableLocks = g.Select(l => new VersionableLockDTO() { VersionableItemId = l.VersionableId, ContributorItemId = l.ContributorId }).ToArray()
            }).ToArray();
            if (components.Length > 0)
            {
                reports.Add(new StreamLockReportDTO() { StreamItemId = stream.ItemId, StreamName = stream.Name, ComponentLockReports = components });
            }
        }

        /// <summary>The versionable of a stream's component that a lock is asked for; only a stream's files can be locked.</summary>
        private static RepoVersionable LockedVersionable(RepositoryStandIn server, string streamId, string componentId, string versionableId)
        {
            RepoWorkspace stream = Workspace(server, streamId);
            if (!stream.IsStream)
            {
                throw new TeamRepositoryException(String.Format("{0} is not a stream: only files of streams can be locked.", stream.Name));
            }
            RepoVersionable versionable = Entry(stream, componentId).Find(versionableId);
            if (versionable == null)
            {
                throw new TeamRepositoryException(String.Format("The stream {0} has no versionable {1}.", stream.Name, versionableId));
            }
            return versionable;
        }

        /// <summary>The item id of the contributor logged in to the repository through this daemon; fails when nobody is.</summary>
        private string LoggedInContributor(RepositoryStandIn server)
        {
            string contributorId = AuthorId(server);
            if (contributorId == null)
            {
                throw new TeamRepositoryException(String.Format("No contributor is logged in to {0}.", server.Url));
            }
            return contributorId;
        }
    }
}
