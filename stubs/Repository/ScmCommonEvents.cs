// Stand-in for the Jazz SDK's com.ibm.team.scm.common.events (SCM events: resources unlocked).
using System;
using System.Collections.Generic;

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

    public partial class ScmEventMediator {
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
    }
}
