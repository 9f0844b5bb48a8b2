// Stand-in for the Jazz SDK's com.ibm.team.scm.rest.dto (the repository's SCM REST answers).

namespace com.ibm.team.scm.rest.dto
{
    /// <summary>A file or folder and, for a folder, its children.</summary>
    public class VersionableDTO
    {
        public com.ibm.team.scm.Versionable[] Children { get; set; }
    }

    /// <summary>A workspace as the repository returns it.</summary>
    public class WorkspaceDTO
    {
        public com.ibm.team.scm.Workspace Workspace { get; set; }
    }
}
