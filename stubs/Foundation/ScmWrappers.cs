// Stand-in for the Jazz SDK's com.ibm.team.scm.common.wrappers component and snapshot wrappers (as the host's views show them).
namespace com.ibm.team.scm.common.wrappers {

    public class ComponentWrapper {
        /// <summary>The DTO the component was read from (e.g. a ComponentSyncDTO of the sync view).</summary>
        public object DescribingDTO { get; set; }
    }

    public class SnapshotWrapper {
        public string RepositoryURL { get; set; }
        public string ItemId { get; set; }
        /// <summary>The workspace the snapshot belongs to.</summary>
        public WorkspaceWrapper WorkspaceWrapper { get; set; }
    }
}
