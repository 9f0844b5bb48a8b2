/*
 * Plain data carriers for one sync step: outgoing and incoming file change sets, and incoming
 * baselines. Each carries source and target repository and workspace ids, plus the sync DTOs the
 * step was built from, so a handler can go back to the full server data. WorkItemInfo turns
 * work-item sync DTOs into id and label pairs that can be attached to outgoing change sets.
 */
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.rest.client.sync;

namespace com.ibm.team.filesystem.client
{
    #region Sync File System types
    /// <summary>
    /// Describes a change set travelling from the source workspace to the target. It holds its
    /// comment, its active flag and its linked work items as well as the affected versionables.
    /// </summary>
    public class OutgoingFileSyncInformation
    {
        public string sourceRepositoryURI;
        public string sourceWorkspaceId;
        public string targetRepositoryURI;
        public string targetWorkspaceId;
        /// <summary>
        /// versionableIds, versionableNames and pathHints are three independent lists. Nothing in
        /// this class keeps their lengths or order in step.
        /// </summary>
        public List<string> versionableIds;
        public List<string> versionableNames;
        public List<string> pathHints;
        public string changesetId;
        public bool isActive;
        public string changeSetComment;
        public WorkItemInfo[] workItemInfos;
        public WorkspaceSyncDTO wkspSyncDTO;
        public ComponentSyncDTO compSyncDTO;
        public ChangeSetSyncDTO changeSetSyncDTO;
    }

    /// <summary>
    /// Mirror of the outgoing record for a change set arriving from the source workspace, keyed by
    /// sourceChangesetId.
    /// </summary>
    public class IncomingFileSyncInformation
    {
        public string sourceRepositoryURI;
        public string sourceWorkspaceId;
        public string sourceChangesetId;
        public string targetRepositoryURI;
        public string targetWorkspaceId;
        public List<string> versionableIds;
        public List<string> versionableNames;
        public List<string> pathHints;
        public WorkspaceSyncDTO wkspSyncDTO;
        public ComponentSyncDTO compSyncDTO;
        public ChangeSetSyncDTO changeSetSyncDTO;
    }
    #endregion

    #region Sync FileSystemBuildSupport types
    /// <summary>
    /// A baseline of one component arriving from the source workspace. The component and baseline
    /// ids sit beside the DTOs they came from.
    /// </summary>
    public class IncomingBaselineInformation
    {
        public string componentItemId;
        public string baselineItemId;
        public string sourceRepositoryURI;
        public string sourceWorkspaceId;
        public string targetRepositoryURI;
        public string targetWorkspaceId;
        public WorkspaceSyncDTO wkspSyncDTO;
        public ComponentSyncDTO compSyncDTO;
        public BaselineSyncDTO baselineSyncDTO;
    }
    #endregion

    #region Common Types

    /// <summary>
    /// Id and label pair for a work item. The setters are private, so the values are fixed once
    /// constructed.
    /// </summary>
    public class WorkItemInfo
    {
        public string WorkItemId { get; private set; }
        public string Label { get; private set; }

        public WorkItemInfo(string workItemId, string label)
        {
            WorkItemId = workItemId;
            Label = label;
        }

        /// <summary>
        /// Builds one WorkItemInfo per DTO, in array order; for example, two DTOs yield a
        /// two-element array with the same order. A null input yields an empty array rather than
        /// null, so callers can iterate the result directly. Each element must be non-null, since
        /// its fields are read.
        /// </summary>
        public static WorkItemInfo[] GetWorkItemInfo(WorkItemSyncDTO[] syncDtos)
        {
            List<WorkItemInfo> workItemInfos = new List<WorkItemInfo>();
            if (syncDtos == null) return workItemInfos.ToArray();

            foreach (WorkItemSyncDTO syncDto in syncDtos)
            {
                WorkItemInfo info = new WorkItemInfo(syncDto.WorkItemItemId, syncDto.Label);
                workItemInfos.Add(info);
            }

            return workItemInfos.ToArray();
        }


    }
    #endregion
}
