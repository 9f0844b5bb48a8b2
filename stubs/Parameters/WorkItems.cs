// Stand-in for the Jazz SDK's com.ibm.team.filesystem.client.workitems.rest.parameters (daemon REST parameters for work items linked to change sets).
using com.ibm.team.filesystem.client.rest.parameters;

namespace com.ibm.team.filesystem.client.workitems.rest.parameters
{
    public class ParmsPostChangeSetWorkItem
    {
        public string repositoryUrl;
        public string workspaceId;
        public string changeSetId;
        public string workItemItemId;
    }

    public class ParmsWorkItem
    {
        public string repositoryUri;
        /// <summary>The work item's item id or its number.</summary>
        public string workItemId;
    }

    public class ParmsWorkItemHierarchy
    {
        public string repositoryUrl;
        /// <summary>How many levels of children to include; -1 for all.</summary>
        public int searchDepth;
        public ParmsWorkItem[] workItems;
        /// <summary>Change sets whose work items are included.</summary>
        public ParmsChangeSet[] changeSets;
    }

    /// <summary>Completes the change sets, links them to the work item and asks the reviewers for their review.</summary>
    public class ParmsPostSubmitForReview
    {
        public string repositoryUrl;
        public string workspaceItemId;
        public string[] changeSetItemIds;
        public string workItemItemId;
        /// <summary>Item ids of the contributors asked to review.</summary>
        public string[] reviewerIds;
    }

    /// <summary>Delivers the change sets of a workspace to its flow target and resolves the work items.</summary>
    public class ParmsPostDeliverAndResolve
    {
        public string repositoryUrl;
        public string workspaceItemId;
        public string[] changeSetItemIds;
        public string[] workItemItemIds;
    }
}
