// Stand-in for the Jazz SDK's com.ibm.team.scm.dto (the repository's folder entry reports).

namespace com.ibm.team.scm.dto
{
    /// <summary>The entries of the root folder of a component.</summary>
    public class ComponentizedFolderEntryReport
    {
        public com.ibm.team.scm.Component Component { get; set; }
        public FolderEntryReport Report { get; set; }
    }

    /// <summary>The entries of a folder.</summary>
    public class FolderEntryReport
    {
        public FolderEntry[] Entries { get; set; }
    }

    /// <summary>An entry of a folder: the file or folder it names.</summary>
    public class FolderEntry
    {
        public com.ibm.team.scm.Versionable Value { get; set; }
    }
}
