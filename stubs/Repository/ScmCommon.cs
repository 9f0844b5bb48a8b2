// Stand-in for the Jazz SDK's com.ibm.team.scm.common (working copies and edit changes of workspaces, streams, components, flow targets, baselines and snapshots; SCM preferences).
using System.Collections.Generic;
using com.ibm.team.process.common;
using com.ibm.team.repository.common;
using com.ibm.team.scm;

namespace com.ibm.team.scm.common {

    /// <summary>Who may read a workspace, stream or component.</summary>
    public class SourceArtifactVisibility {
        public SourceArtifactVisibility(string visibility, string projectAreaIdForVisibility) {
            Visibility = visibility;
            ProjectAreaIdForVisibility = projectAreaIdForVisibility;
        }

        /// <summary>The read scope ("public", "private", "process_area", ...).</summary>
        public string Visibility { get; set; }
        /// <summary>The process area the read access defers to (null when none).</summary>
        public string ProjectAreaIdForVisibility { get; set; }
        public string OptionalDeferToProjectAreaName { get; set; }
    }

    public partial class WorkspaceWorkingCopy {
        public WorkspaceWorkingCopy(ITeamRepository repository, Workspace workspace) {
            Repository = repository;
            Workspace = workspace;
        }

        public ITeamRepository Repository { get; private set; }
        public Workspace Workspace { get; private set; }
        public SourceArtifactVisibility WorkspaceVisibility { get; set; }
    }

    /// <summary>A stream with its owning project area or team area.</summary>
    public partial class StreamWorkingCopy {
        public StreamWorkingCopy(ProjectAreaWorkingCopy projectArea, Workspace stream) {
            ProjectArea = projectArea;
            Stream = stream;
        }

        public StreamWorkingCopy(TeamAreaWorkingCopy teamArea, Workspace stream) {
            TeamArea = teamArea;
            ProjectArea = teamArea.ProjectArea;
            Stream = stream;
        }

        public Workspace Stream { get; private set; }
        public ProjectAreaWorkingCopy ProjectArea { get; private set; }
        /// <summary>The owning team area; null when the project area owns the stream.</summary>
        public TeamAreaWorkingCopy TeamArea { get; private set; }
        public SourceArtifactVisibility StreamVisibility { get; set; }
    }

    public class ComponentOwner {
        public string OwnerId { get; set; }
    }

    /// <summary>A component of a workspace.</summary>
    public class ComponentWorkingCopy {
        public ComponentWorkingCopy(string itemId, string name, Workspace parent, ITeamRepository repository,
                string ownerId, int baselineId, string baselineName, SourceArtifactVisibility visibility) {
            ItemId = itemId;
            Name = name;
            Parent = parent;
            Repository = repository;
            Owner = new ComponentOwner { OwnerId = ownerId };
            BaselineId = baselineId;
            BaselineName = baselineName;
            ComponentVisibility = visibility;
            Visibility = visibility == null ? null : visibility.Visibility;
        }

        public string ItemId { get; set; }
        public string Name { get; set; }
        /// <summary>The workspace the component is in.</summary>
        public Workspace Parent { get; set; }
        public ITeamRepository Repository { get; set; }
        public ComponentOwner Owner { get; set; }
        public int BaselineId { get; set; }
        public string BaselineName { get; set; }
        public SourceArtifactVisibility ComponentVisibility { get; set; }
        /// <summary>The read scope of the component.</summary>
        public string Visibility { get; set; }
    }

    public interface IBaselineHandle {
        string ItemId { get; }
        string RepositoryURL { get; }
    }

    public class BaselineWorkingCopy : IBaselineHandle {
        public string ItemId { get; set; }
        public ITeamRepository Repository { get; set; }
        /// <summary>The workspace the baseline was read from.</summary>
        public Workspace Owner { get; set; }

        public string RepositoryURL {
            get { return Repository == null ? null : Repository.ConnectionInfo.RepositoryURI; }
        }
    }

    /// <summary>A snapshot.</summary>
    public class BaselineSet {
        public string ItemId { get; set; }
        public string Name { get; set; }
        public IBaselineHandle[] Baselines { get; set; }
    }

    /// <summary>A snapshot of a workspace with its baselines.</summary>
    public class BaselineSetWorkingCopy {
        public BaselineSetWorkingCopy(string itemId, string name, Workspace owner, ITeamRepository repository) {
            ItemId = itemId;
            Name = name;
            Baselines = new List<BaselineWorkingCopy>();
        }

        public string ItemId { get; private set; }
        public string Name { get; private set; }
        public List<BaselineWorkingCopy> Baselines { get; private set; }
    }

    /// <summary>A component to add to a workspace from one of its baselines.</summary>
    public class BaselinedComponent {
        public string ComponentId { get; set; }
        public IBaselineHandle Baseline { get; set; }
    }

    /// <summary>A component whose owner is to change (the new owner is in Component.Owner).</summary>
    public class ComponentOwnerChange {
        public ComponentWorkingCopy Component { get; set; }
        /// <summary>Set when the new owner is a contributor.</summary>
        public ContributorWorkingCopy OwningContributor { get; set; }
        /// <summary>Set when the new owner is a team area.</summary>
        public TeamAreaWorkingCopy OwningTeamArea { get; set; }
    }

    /// <summary>The component changes made in a workspace editor, to be saved.</summary>
    public class ComponentEditChanges {
        public List<string> NewComponents { get; set; } = new List<string>();
        public List<ComponentWorkingCopy> RenamedComponents { get; set; } = new List<ComponentWorkingCopy>();
        public List<BaselinedComponent> BaselinedComponentsToBeAdded { get; set; } = new List<BaselinedComponent>();
        public List<ComponentWorkingCopy> ComponentsToBeAddedFromAnotherWorkspace { get; set; } = new List<ComponentWorkingCopy>();
        public List<ComponentOwnerChange> ComponentsThatChangedOwner { get; set; } = new List<ComponentOwnerChange>();
        public List<ComponentWorkingCopy> ComponentsToBeDeleted { get; set; } = new List<ComponentWorkingCopy>();

        public bool ComponentChangesPresent {
            get {
                return Any(NewComponents) || Any(RenamedComponents) || Any(BaselinedComponentsToBeAdded)
                    || Any(ComponentsToBeAddedFromAnotherWorkspace) || Any(ComponentsThatChangedOwner) || Any(ComponentsToBeDeleted);
            }
        }

        private static bool Any<T>(List<T> list) {
            return list != null && list.Count > 0;
        }
    }

    /// <summary>A flow target of a workspace.</summary>
    public class FlowTargetWorkingCopy {
        public string ItemId { get; set; }
        public string RepositoryUri { get; set; }
        /// <summary>Components the flow is limited to; empty means all components.</summary>
        public List<string> ScopedComponentItemIds { get; set; } = new List<string>();
    }

    /// <summary>The flow target changes made in a workspace editor, to be saved.</summary>
    public class FlowTargetEditChanges {
        public List<FlowTargetWorkingCopy> FlowTargetScopeChanges { get; set; } = new List<FlowTargetWorkingCopy>();
        public List<FlowTargetWorkingCopy> FlowTargetsToRemove { get; set; } = new List<FlowTargetWorkingCopy>();
        public FlowTargetWorkingCopy NewCurrentFlowTarget { get; set; }
        public FlowTargetWorkingCopy NewDefaultFlowTarget { get; set; }

        public bool FlowTargetChangesPresent {
            get {
                return (FlowTargetScopeChanges != null && FlowTargetScopeChanges.Count > 0)
                    || (FlowTargetsToRemove != null && FlowTargetsToRemove.Count > 0)
                    || NewCurrentFlowTarget != null || NewDefaultFlowTarget != null;
            }
        }
    }

    public interface ICheckinOptions {
        /// <summary>Whether a check-in may be committed in several parts.</summary>
        bool NonAtomicCommit { get; }
        /// <summary>The number of uploads after which a non-atomic check-in commits a part.</summary>
        int NonAtomicCommitThreshold { get; }
    }

    public class CheckinOptions : ICheckinOptions {
        public bool NonAtomicCommit { get; set; }
        public int NonAtomicCommitThreshold { get; set; }
    }

    /// <summary>The user's SCM preferences.</summary>
    public class ScmPreferences {
        private static readonly ScmPreferences instance = new ScmPreferences();

        public static ScmPreferences Instance {
            get { return instance; }
        }

        /// <summary>Refresh the sandbox completely before a check-in uploads.</summary>
        public bool CheckForChangesBeforeUpload { get; set; }
        /// <summary>Changes made outside the client are picked up as they happen.</summary>
        public bool SyncExternalChangesAutomatically { get; set; } = true;
    }
}
