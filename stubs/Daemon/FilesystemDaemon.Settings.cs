// The stand-in filesystem daemon: sandbox maintenance and settings handlers (repair, corruption listeners, listening, check-in policy, content transfer, sync view filters, versionable permissions, known repositories).
using System;
using System.Collections.Generic;
using System.IO;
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
        /// <summary>When listening, the daemons see changes on disk without a refresh (one setting for all of them, as the sync view filters).</summary>
        public static bool Listening;
        private static ParmsSyncViewFilters syncViewFilters = new ParmsSyncViewFilters() { showAllBaselines = true, maxNumberChangesShownInChangeSet = 100 };

        /// <summary>Recreates the metadata folder; shares whose root is gone from disk are dropped (the errors ignored).</summary>
        public RebuildCopyFileAreaDTO postRebuildCopyFileArea(ParmsRebuildSandbox parms, IProgressMonitor monitor)
        {
            SandboxState state = StateOf(parms.sandboxPath);
            Directory.CreateDirectory(Path.Combine(state.Root, METADATA_FOLDER));
            List<SandboxShare> gone = state.Shares.Where(s => !Directory.Exists(state.FullPath(s.Path)) && !File.Exists(state.FullPath(s.Path))).ToList();
            gone.ForEach(s => state.Unload(s, false));
            return new RebuildCopyFileAreaDTO() { IgnoredErrors = gone.Count > 0 };
        }

        public void postCorruptionListener(ParmsCorruptionListener parms, IProgressMonitor monitor)
        {
            if (parms.addListener)
            {
                State.CorruptionListeners.Add(parms.listenerKey);
            }
            else
            {
                State.CorruptionListeners.Remove(parms.listenerKey);
            }
        }

        public void postSandboxListeningEnablement(ParmsSandboxListening parms, IProgressMonitor monitor)
        {
            Listening = parms.enable;
        }

        public CheckinPolicyDTO getCheckinPolicy(IProgressMonitor monitor)
        {
            return new CheckinPolicyDTO() { AutoCheckin = State.AutoCheckin };
        }

        public void postCheckinPolicy(ParmsCheckinPolicy parms, IProgressMonitor monitor)
        {
            State.AutoCheckin = parms.autoCheckin;
        }

        public ContentTransferDTO getContentTransfer(IProgressMonitor monitor)
        {
            return new ContentTransferDTO() { MaxThreads = State.MaxThreads };
        }

        public void postContentTransfer(ParmsContentTransfer parms, IProgressMonitor monitor)
        {
            if (parms.maxThreads < 1)
            {
                throw new TeamRepositoryException(String.Format("{0} is not a number of threads.", parms.maxThreads));
            }
            State.MaxThreads = parms.maxThreads;
        }

        public SyncViewFiltersDTO getSyncViewFilters(IProgressMonitor monitor)
        {
            ParmsSyncViewFilters filters = syncViewFilters;
            return new SyncViewFiltersDTO() {
                ShowAllBaselines = filters.showAllBaselines, MaxNumberChangesShownInChangeSet = filters.maxNumberChangesShownInChangeSet, AllFlowTargets = filters.allFlowTargets
            };
        }

        public void postSyncViewFilters(ParmsSyncViewFilters parms, IProgressMonitor monitor)
        {
            syncViewFilters = new ParmsSyncViewFilters() {
                showAllBaselines = parms.showAllBaselines, maxNumberChangesShownInChangeSet = parms.maxNumberChangesShownInChangeSet, allFlowTargets = parms.allFlowTargets
            };
        }

        public void postSetVersionablePermissions(ParmsSetVersionablePermissionsRequest parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspaceComponent entry = Entry(Workspace(server, parms.workspace.workspaceItemId), parms.componentItemId);
                foreach (string itemId in parms.versionableItemIds)
                {
                    RepoVersionable versionable = Versionable(entry, itemId);
                    versionable.ReadScope = parms.readScope == null ? null : parms.readScope.scope;
                    versionable.ReadScopeDefersToId = parms.readScope == null ? null : parms.readScope.defer_to;
                }
            }
        }

        /// <summary>The repositories logged in through this daemon and those of the workspaces of its sandbox.</summary>
        public TeamRepositoriesDTO getTeamRepositories(IProgressMonitor monitor)
        {
            IEnumerable<string> urls;
            lock (loggedIn)
            {
                urls = loggedIn.Keys.ToList();
            }
            urls = urls.Concat(State.Workspaces.Select(w => w.RepositoryUrl));
            List<TeamRepositoryDTO> repositories = new List<TeamRepositoryDTO>();
            foreach (RepositoryStandIn server in urls.Select(RepositoryStandIn.Find).Where(s => s != null).Distinct())
            {
                bool loggedInThere;
                lock (loggedIn)
                {
                    loggedInThere = loggedIn.Keys.Any(u => RepositoryStandIn.Find(u) == server);
                }
                repositories.Add(new TeamRepositoryDTO() { RepositoryId = server.RepositoryId, StateLoggedIn = loggedInThere });
            }
            return new TeamRepositoriesDTO() { Repositories = repositories.ToArray() };
        }
    }
}
