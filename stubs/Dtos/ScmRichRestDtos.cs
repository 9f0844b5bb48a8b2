// Stand-in for the Jazz SDK's com.ibm.team.scm.rich.rest.dto (the repository's process area details for SCM).

namespace com.ibm.team.scm.rich.rest.dto
{
    /// <summary>A process area (project or team area) id with its name.</summary>
    public class ScmProcessArea
    {
        public string ItemId { get; set; }
        public string Name { get; set; }
        public string ProjectAreaId { get; set; }
    }

    /// <summary>Details of the process areas asked for.</summary>
    public class ScmProcessAreaResult
    {
        public ScmProcessArea[] ProcessAreas { get; set; }
    }

    /// <summary>Change sets with their links to change requests.</summary>
    public class ScmChangeSetList
    {
        public ScmChangeSet[] ChangeSets { get; set; }
    }

    public class ScmChangeSet
    {
        public string ItemId { get; set; }
        public ScmOslcLink[] OslcLinks { get; set; }
    }

    /// <summary>A link from a change set to an OSLC change request.</summary>
    public class ScmOslcLink
    {
        public string TargetUri { get; set; }
        public string TargetComment { get; set; }
    }
}
