// Stand-in for the Jazz SDK's com.ibm.team.scm.common.events (SCM events: resources unlocked, workspaces and streams refreshed).
using System;
using System.Collections.Generic;
using com.ibm.team.repository.common;

namespace com.ibm.team.scm.common.events {

    public class ResourceUnlockEventArgs : EventArgs {
        /// <summary>A resource whose lock was released.</summary>
        public class ResourceData {
            public ResourceData(string repositoryUrl, string versionableItemId, string componentItemId, string workspaceItemId) {
                RepositoryUrl = repositoryUrl;
                VersionableItemId = versionableItemId;
                ComponentItemId = componentItemId;
                WorkspaceItemId = workspaceItemId;
            }

            public string RepositoryUrl { get; private set; }
            public string VersionableItemId { get; private set; }
            public string ComponentItemId { get; private set; }
            public string WorkspaceItemId { get; private set; }
        }

        public ResourceUnlockEventArgs(List<ResourceData> resources) {
            Resources = resources;
        }

        public List<ResourceData> Resources { get; private set; }
    }

    public class ScmEventMediator {
        private static readonly ScmEventMediator instance = new ScmEventMediator();

        public static ScmEventMediator DefaultInstance {
            get { return instance; }
        }

        public event EventHandler<ResourceUnlockEventArgs> ResourcesUnlocked;

        public void OnResourcesUnlocked(object sender, List<ResourceUnlockEventArgs.ResourceData> resources) {
            EventHandler<ResourceUnlockEventArgs> handler = ResourcesUnlocked;
            if (handler != null) {
                handler(sender, new ResourceUnlockEventArgs(resources));
            }
        }

        /// <summary>A workspace was read again from the repository (e.g. after new baselines).</summary>
        public event Action<WorkspaceWorkingCopy> WorkspaceRefreshed;

        /// <summary>A stream (repository, item id) was read again from the repository.</summary>
        public event Action<ITeamRepository, string> StreamRefreshed;

        public void OnWorkspaceRefreshed(WorkspaceWorkingCopy workspace) {
            Action<WorkspaceWorkingCopy> handler = WorkspaceRefreshed;
            if (handler != null) {
                handler(workspace);
            }
        }

        public void OnStreamRefreshed(ITeamRepository repository, string streamItemId) {
            Action<ITeamRepository, string> handler = StreamRefreshed;
            if (handler != null) {
                handler(repository, streamItemId);
            }
        }
    }
}
