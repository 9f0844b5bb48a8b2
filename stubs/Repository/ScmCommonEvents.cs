// Stand-in for the Jazz SDK's com.ibm.team.scm.common.events (SCM events: resources unlocked, workspaces and streams refreshed, components deleted).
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

    /// <summary>A workspace or stream that changed in the repository (and the components deleted from it, if any).</summary>
    public class WorkspaceEventArgs : EventArgs {
        public WorkspaceEventArgs(ITeamRepository repository, string workspaceItemId, List<string> componentItemIds) {
            Repository = repository;
            WorkspaceItemId = workspaceItemId;
            ComponentItemIds = componentItemIds;
        }

        public ITeamRepository Repository { get; private set; }
        public string WorkspaceItemId { get; private set; }
        public List<string> ComponentItemIds { get; private set; }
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

        public event EventHandler<WorkspaceEventArgs> WorkspaceRefreshed;
        public event EventHandler<WorkspaceEventArgs> StreamRefreshed;
        public event EventHandler<WorkspaceEventArgs> ComponentDeleted;

        public void OnWorkspaceRefreshed(WorkspaceWorkingCopy workspace) {
            Raise(WorkspaceRefreshed, new WorkspaceEventArgs(workspace.Repository, workspace.Workspace.ItemId, null));
        }

        public void OnStreamRefreshed(ITeamRepository repository, string streamItemId) {
            Raise(StreamRefreshed, new WorkspaceEventArgs(repository, streamItemId, null));
        }

        public void OnComponentDeleted(ITeamRepository repository, com.ibm.team.scm.Workspace workspace, List<string> componentItemIds) {
            Raise(ComponentDeleted, new WorkspaceEventArgs(repository, workspace.ItemId, componentItemIds));
        }

        private void Raise(EventHandler<WorkspaceEventArgs> handler, WorkspaceEventArgs args) {
            if (handler != null) {
                handler(this, args);
            }
        }
    }
}
