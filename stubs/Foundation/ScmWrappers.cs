// Stand-in for the Jazz SDK's com.ibm.team.scm.common.wrappers snapshot wrapper (as the host's views show it).
namespace com.ibm.team.scm.common.wrappers {

    public class SnapshotWrapper {
        public string RepositoryURL { get; set; }
        public string ItemId { get; set; }
        /// <summary>The workspace the snapshot belongs to.</summary>
        public WorkspaceWrapper WorkspaceWrapper { get; set; }
    }
}
