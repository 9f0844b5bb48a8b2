// Stand-in for the Jazz SDK's com.ibm.team.filesystem.client.rest.parameters (daemon REST parameters for deliver, accept and conflict resolution).
namespace com.ibm.team.filesystem.client.rest.parameters
{
    public class ParmsDeliverWorkspace
    {
    }

    public class ParmsDeliverComponents
    {
    }

    public class ParmsDeliverChangeSetsOrBaselines
    {
        public ParmsWorkspace sourceWorkspace;
        public ParmsWorkspace targetWorkspace;
        public string[] changeSetItemIds;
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

    public class ParmsWorkspaceUpdate
    {
        public ParmsWorkspaceAccept[] workspaceAccept;
        public ParmsWorkspaceAcceptDetailed[] workspaceAcceptDetailed;
        public bool evaluateRequestOnly;
        public ParmsWorkspaceUpdateDilemmaHandler workspaceUpdateDilemmaHandler;
        public ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsAutoMerge
    {
    }

    public class ParmsResolveAsMerged
    {
    }

    public class ParmsResolveWithProposed
    {
    }
}
