// Stand-in for the Jazz repository server: its baselines (a component's versionable states) and snapshots (named sets of baselines).
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.ibm.team.repository.service {

    public partial class RepositoryStandIn {
        public const string INITIAL_BASELINE = "Initial Baseline";

        public List<RepoBaseline> Baselines = new List<RepoBaseline>();
        public List<RepoSnapshot> Snapshots = new List<RepoSnapshot>();

        public RepoBaseline FindBaseline(string itemId) {
            lock (this) {
                return Baselines.FirstOrDefault(b => b.ItemId == itemId);
            }
        }

        public RepoSnapshot FindSnapshot(string itemId) {
            lock (this) {
                return Snapshots.FirstOrDefault(s => s.ItemId == itemId);
            }
        }

        /// <summary>The component's first baseline (number 1, holding its empty root folder), made when first asked for.</summary>
        public RepoBaseline InitialBaseline(string componentId) {
            lock (this) {
                RepoBaseline initial = Baselines.FirstOrDefault(b => b.ComponentId == componentId && b.Id == 1);
                if (initial == null) {
                    RepoComponent component = FindComponent(componentId);
                    if (component == null) {
                        throw new ArgumentException("No component " + componentId + " in " + Url);
                    }
                    initial = new RepoBaseline {
                        ItemId = NewItemId(), Id = 1, Name = INITIAL_BASELINE, ComponentId = componentId, CreationDate = DateTime.UtcNow
                    };
                    initial.Versionables.Add(new RepoVersionable {
                        ItemId = component.RootFolderId, StateId = NewItemId(), Name = string.Empty, IsFolder = true
                    });
                    Baselines.Add(initial);
                }
                return initial;
            }
        }

        /// <summary>The baseline a component of a workspace is at: the one it was last set to, else the component's initial baseline.</summary>
        public RepoBaseline CurrentBaseline(RepoWorkspaceComponent entry) {
            return (entry.BaselineId == null ? null : FindBaseline(entry.BaselineId)) ?? InitialBaseline(entry.ComponentId);
        }

        /// <summary>Makes a baseline of the states of a component in a workspace; the component is then at that baseline.</summary>
        public RepoBaseline CreateBaseline(RepoWorkspace workspace, string componentId, string name) {
            lock (this) {
                RepoWorkspaceComponent entry = workspace.FindComponent(componentId);
                if (entry == null) {
                    throw new ArgumentException("The workspace " + workspace.Name + " has no component " + componentId);
                }
                InitialBaseline(componentId);
                var baseline = new RepoBaseline {
                    ItemId = NewItemId(), Name = name, ComponentId = componentId, CreationDate = DateTime.UtcNow,
                    Id = Baselines.Where(b => b.ComponentId == componentId).Max(b => b.Id) + 1,
                    Versionables = entry.Versionables.Select(v => v.Copy()).ToList(), History = new List<string>(entry.History)
                };
                Baselines.Add(baseline);
                entry.BaselineId = baseline.ItemId;
                return baseline;
            }
        }

        public RepoSnapshot CreateSnapshot(string name, IEnumerable<RepoBaseline> baselines) {
            var snapshot = new RepoSnapshot { ItemId = NewItemId(), Name = name, BaselineIds = baselines.Select(b => b.ItemId).ToList() };
            lock (this) {
                Snapshots.Add(snapshot);
            }
            return snapshot;
        }
    }

    /// <summary>A baseline: the states of a component's files and folders and its change set history, kept as they were.</summary>
    public class RepoBaseline {
        public string ItemId;
        /// <summary>The baseline's number within its component (1 is the initial baseline).</summary>
        public int Id;
        public string Name;
        public string Comment;
        public string ComponentId;
        public DateTime CreationDate;
        public List<RepoVersionable> Versionables = new List<RepoVersionable>();
        public List<string> History = new List<string>();
    }

    /// <summary>A snapshot (baseline set): a name and baselines.</summary>
    public class RepoSnapshot {
        public string ItemId;
        public string Name;
        public string Comment;
        /// <summary>Item id of the workspace the snapshot was made of (null when none).</summary>
        public string OwnerWorkspaceId;
        public List<string> BaselineIds = new List<string>();
    }

    public partial class RepoVersionable {
        /// <summary>A copy of this state (for a baseline or another workspace).</summary>
        public RepoVersionable Copy() {
            return (RepoVersionable)MemberwiseClone();
        }
    }
}
