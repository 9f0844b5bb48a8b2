// Stand-in for the Jazz SDK's com.ibm.team.filesystem.workitems.rest and .hierarchy (the daemon's answers of the work item calls).
namespace com.ibm.team.filesystem.workitems.rest
{
    /// <summary>Result of submitting change sets for review.</summary>
    public class SubmitForReviewResultDTO
    {
    }

    /// <summary>Result of delivering change sets and resolving work items.</summary>
    public class DeliverAndResolveResultDTO
    {
    }
}

namespace com.ibm.team.filesystem.workitems.hierarchy
{
    /// <summary>Work items with their change sets and, below them, their child work items.</summary>
    public class WorkItemHierarchyRootDTO
    {
        public WorkItemHierarchyNodeDTO[] Children { get; set; }
    }

    public class WorkItemHierarchyNodeDTO
    {
        public string WorkItemItemId { get; set; }
        public string[] ChangeSetItemIds { get; set; }
        public WorkItemHierarchyNodeDTO[] Children { get; set; }
    }
}
