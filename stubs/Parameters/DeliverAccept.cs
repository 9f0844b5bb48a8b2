// Stand-in for the Jazz SDK's com.ibm.team.filesystem.client.rest.parameters (daemon REST parameters for deliver, accept and conflict resolution).
namespace com.ibm.team.filesystem.client.rest.parameters
{
    public class ParmsDeliverWorkspace
    {
        public ParmsWorkspace sourceWorkspace;
        public ParmsWorkspace targetWorkspace;
    }

    public class ParmsDeliverComponents
    {
        public ParmsWorkspace sourceWorkspace;
        public ParmsWorkspace targetWorkspace;
        public string[] componentItemIds;
    }

    public class ParmsDeliverChangeSetsOrBaselines
    {
        public ParmsWorkspace sourceWorkspace;
        public ParmsWorkspace targetWorkspace;
        public string[] changeSetItemIds;
        public string[] baselineItemIds;
    }

    public class ParmsDeliver
    {
        public ParmsDeliverWorkspace[] deliverWorkspaces;
        public ParmsDeliverComponents[] deliverComponents;
        public ParmsDeliverChangeSetsOrBaselines[] deliverChangeSetsOrBaselines;
        public ParmsDeliverDilemmaHandler deliverDilemmaHandler;
        public ParmsDeliveryRequiresHistoryReorderingDilemmaHandler deliveryRequiresHistoryReorderingDilemmaHandler;
        public ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsWorkspaceAccept
    {
    }

    public class ParmsWorkspaceAcceptDetailed
    {
        public ParmsWorkspace workspace;
        public ParmsWorkspace sourceWorkspace;
        public string[] changeSetItemIds;
        public string[] baselineItemIds;
    }

    public class ParmsAcceptChangeSets
    {
        public ParmsWorkspace workspace;
        public string[] changeSetItemIds;
    }

    public class ParmsWorkspaceComponentReplaceWithBaseline
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string baselineItemId;
    }

    public class ParmsWorkspaceReplaceWithWorkspace
    {
        public ParmsWorkspace workspace;
        public ParmsWorkspace sourceWorkspace;
        /// <summary>The components to replace; all of the source's when null.</summary>
        public string[] componentItemIds;
    }

    public class ParmsWorkspaceReplaceWithSnapshot
    {
        public ParmsWorkspace workspace;
        public ParmsBaselineSet baselineSet;
    }

    public class ParmsWorkspaceUpdate
    {
        public ParmsWorkspaceAccept[] workspaceAccept;
        public ParmsWorkspaceAcceptDetailed[] workspaceAcceptDetailed;
        public ParmsAcceptChangeSets[] acceptChangeSets;
        public ParmsWorkspaceComponentReplaceWithBaseline[] workspaceReplaceWithBaseline;
        public ParmsWorkspaceReplaceWithWorkspace[] workspaceReplaceWithWorkspace;
        public ParmsWorkspaceReplaceWithSnapshot[] workspaceReplaceWithSnapshot;
        public bool? evaluateRequestOnly;
        public ParmsWorkspaceUpdateDilemmaHandler workspaceUpdateDilemmaHandler;
        public ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsConflictsToResolve
    {
        public string componentItemId;
        public string versionableItemId;
        public string kind;
        public string conflictType;
    }

    public class ParmsConflictsToResolveWithProposed
    {
        public string componentItemId;
        public string versionableItemId;
        public string kind;
        public string conflictType;
    }

    public class ParmsAutoMerge
    {
        public ParmsWorkspace workspace;
        public ParmsConflictsToResolve[] conflictsToResolve;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler;
        public string missingRequiredChangesDilemmaHandler;
        public ParmsMissingStorageMergerDilemmaHandler missingStorageMergerDilemmaHandler;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsResolveAsMerged
    {
        public ParmsWorkspace workspace;
        public ParmsConflictsToResolve[] conflictsToResolve;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
        public string missingRequiredChangesDilemmaHandler;
        public string unmergedChangesDilemmaHandler;
    }

    public class ParmsResolveWithProposed
    {
        public ParmsWorkspace workspace;
        public ParmsConflictsToResolveWithProposed[] conflictsToResolve;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
        public string missingRequiredChangesDilemmaHandler;
    }
}
