// Stand-in for the Jazz SDK's com.ibm.team.filesystem.client.rest.parameters (daemon REST parameters for workspaces, streams, components, flow targets and baselines).
namespace com.ibm.team.filesystem.client.rest.parameters
{
    public class ParmsWorkspace
    {
        public string repositoryUrl;
        public string workspaceItemId;
    }

    public class ParmsBaselineSet
    {
        public string repositoryUrl;
        public string baselineSetItemId;
    }

    public class ParmsActivate
    {
        public ParmsWorkspace[] workspaces;
    }

    public class ParmsDeactivate
    {
        public ParmsWorkspace[] workspaces;
    }

    public class ParmsGetWorkspace
    {
        public ParmsWorkspace workspace;
        public bool includeComponents;
        public bool includeFlowTargets;
        public bool refresh;
    }

    public class ParmsGetWorkspaceDetails
    {
        public ParmsGetWorkspace[] workspaces;
    }

    public class ParmsReadScope
    {
        public string scope;
        public string defer_to;
    }

    public class ParmsPostWorkspace
    {
        public string repositoryUrl;
        public string name;
        public string description;
        public bool isStream;
        public string processAreaId;
        public string processAreaType;
        public ParmsReadScope readScope;
        public ParmsWorkspace seed;
    }

    public class ParmsComponentSeed
    {
        public string repositoryUrl;
        public string itemId;
        public string itemTypeId;
    }

    public class ParmsComponentChange
    {
        public string cmd;
        public string componentItemId;
        public string name;
        public ParmsComponentSeed seed;
    }

    public class ParmsConfigurationChanges
    {
        public ParmsComponentChange[] components;
    }

    public class ParmsFlowTargetChange
    {
        public ParmsWorkspace workspace;
        public string[] scopedComponentItemIds;
    }

    public class ParmsPutWorkspace
    {
        public ParmsWorkspace workspace;
        public string name;
        public string description;
        public string newOwnerItemId;
        public string newOwnerItemType;
        public ParmsReadScope readScope;
        public ParmsConfigurationChanges configurationChanges;
        public ParmsWorkspace currentFlowTarget;
        public ParmsWorkspace defaultFlowTarget;
        public ParmsFlowTargetChange[] flowTargets;
        public ParmsWorkspace[] flowTargetsToRemove;
    }

    public class ParmsComponentTarget
    {
        public ParmsWorkspace activeWorkspace;
        public ParmsWorkspace targetWorkspace;
        public string[] activeComponentItemIds;
    }

    public class ParmsDeleteWorkspace
    {
        public ParmsWorkspace workspace;
        public ParmsWorkspace peerWorkspace;
    }

    public class ParmsPutComponent
    {
        public string repositoryUrl;
        public string componentItemId;
        public string name;
        public string newOwnerItemId;
        public string newOwnerItemType;
        public ParmsReadScope readScope;
    }

    public class ParmsWorkspaceComponent
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
    }

    public class ParmsContext
    {
        public string repositoryUrl;
        public string itemId;
        public string type;
    }

    public class ParmsGetBaselines
    {
        public string repositoryUrl;
        public string workspaceItemId;
        public string componentItemId;
        public string[] baselineItemIds;
        public int max;
    }

    public class ParmsCreateBaselineRequest
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string name;
        public string comment;
    }

    public class ParmsCreateBaselines
    {
        public ParmsCreateBaselineRequest[] requests;
        public ParmsPendingChangesDilemmaHandler pendingChangesDilemmaHandler;
        public ParmsOutOfSyncInstructions outOfSyncInstructions;
        public ParmsCreateBaselineDilemmaHandler createBaselineDilemmaHandler;
        public ParmsSandboxUpdateDilemmaHandler sandboxUpdateDilemmaHandler;
    }

    public class ParmsCreateBaselineSet
    {
        public ParmsWorkspace workspace;
        public string[] excludedComponentItemIds;
        public string name;
        public string comment;
        public bool createNewBaselines;
        public bool forceBaselineCreation;
    }

    public class ParmsRemoveBaselineSet
    {
        public ParmsBaselineSet baselineSet;
        public ParmsWorkspace workspace;
    }
}
