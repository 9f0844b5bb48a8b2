// Stand-in for the Jazz SDK's com.ibm.team.scm.rest.dto (the repository's SCM REST answers).

namespace com.ibm.team.scm.rest.dto
{
    /// <summary>A file or folder and, for a folder, its children.</summary>
    public class VersionableDTO
    {
        public com.ibm.team.scm.Versionable[] Children { get; set; }
    }

    /// <summary>A change of a file in a change set: its states before and after.</summary>
    public class ChangeDTO
    {
        public string ItemId { get; set; }
        public string BeforeStateId { get; set; }
        public string AfterStateId { get; set; }
        public string Path { get; set; }
    }

    /// <summary>A workspace as the repository returns it.</summary>
    public class WorkspaceDTO
    {
        public com.ibm.team.scm.Workspace Workspace { get; set; }
    }
}
