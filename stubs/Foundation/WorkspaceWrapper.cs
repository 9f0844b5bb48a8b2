// Stand-in for the Jazz SDK's WorkspaceWrapper and ComponentWrapper (a workspace known by repository URL and item id, and a component of it).
namespace com.ibm.team.scm.common.wrappers {

    public class WorkspaceWrapper {
        public WorkspaceWrapper(string repositoryURL, string itemId, string name,
                com.ibm.team.scm.Workspace workspace, com.ibm.team.repository.common.Value value, bool isStream) {
            RepositoryURL = repositoryURL;
            ItemId = itemId;
            Value = value;
        }

        public string RepositoryURL { get; set; }
        public string ItemId { get; set; }
        public com.ibm.team.repository.common.Value Value { get; set; }
        /// <summary>The DTO the wrapper was made from (e.g. a WorkspaceSyncDTO of the sync view), or null.</summary>
        public object DescribingDTO { get; set; }
    }

    /// <summary>A component of a wrapped workspace, with the DTO it was made from (e.g. a ComponentSyncDTO).</summary>
    public class ComponentWrapper {
        public WorkspaceWrapper WorkspaceWrapper { get; set; }
        public object DescribingDTO { get; set; }
    }
}
