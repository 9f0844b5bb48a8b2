// Stand-in for the Jazz SDK's com.ibm.team.filesystem.common.wrappers file and lock wrappers (a file of a component in a workspace, a lock on a file in a stream, as the host's views show them).
using com.ibm.team.scm.common.wrappers;

namespace com.ibm.team.filesystem.common.wrappers
{
    public class FileItemWrapper
    {
        public string Name { get; set; }
        public string FileItemId { get; set; }
        public string ComponentId { get; set; }
        public string WorkspaceId { get; set; }
        public string RepositoryURL { get; set; }
        /// <summary>The component the file was shown under (its DTO tells a remote file from a local one).</summary>
        public ComponentWrapper ComponentWrapper { get; set; }
    }

    public class LockWrapper
    {
        public string RepositoryURL { get; set; }
        public string StreamItemId { get; set; }
        public string ComponentItemId { get; set; }
        public string FileItemId { get; set; }
    }
}
