// Stand-in for the Jazz repository server: file contents by state id, change sets, and the change set history of each workspace's components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.ibm.team.repository.service {

    public partial class RepositoryStandIn {
        /// <summary>File contents by state id (folders have none).</summary>
        public Dictionary<string, byte[]> Contents = new Dictionary<string, byte[]>();
        public List<RepoChangeSet> ChangeSets = new List<RepoChangeSet>();

        /// <summary>Adds a file with that content at a component relative path, creating missing parent folders.</summary>
        public RepoVersionable AddFile(RepoWorkspaceComponent component, string path, byte[] content) {
            lock (this) {
                RepoVersionable file = component.AddVersionable(path, false);
                Contents[file.StateId] = content;
                return file;
            }
        }

        /// <summary>The content of a file state; null for folders and unknown states.</summary>
        public byte[] GetContent(string stateId) {
            lock (this) {
                byte[] content;
                return stateId != null && Contents.TryGetValue(stateId, out content) ? content : null;
            }
        }

        public RepoChangeSet FindChangeSet(string itemId) {
            lock (this) {
                return ChangeSets.FirstOrDefault(c => c.ItemId == itemId);
            }
        }

        /// <summary>Creates an active change set at the end of the history of the workspace's component.</summary>
        public RepoChangeSet CreateChangeSet(RepoWorkspace workspace, string componentId, string authorId, string comment, bool current) {
            lock (this) {
                RepoWorkspaceComponent entry = workspace.FindComponent(componentId);
                if (entry == null) {
                    throw new TeamRepositoryException(string.Format("The workspace {0} has no component {1}.", workspace.Name, componentId));
                }
                var changeSet = new RepoChangeSet {
                    ItemId = NewItemId(), ComponentId = componentId, WorkspaceId = workspace.ItemId, AuthorId = authorId, Comment = comment ?? string.Empty
                };
                ChangeSets.Add(changeSet);
                entry.History.Add(changeSet.ItemId);
                if (current) {
                    entry.CurrentChangeSetId = changeSet.ItemId;
                }
                return changeSet;
            }
        }

        /// <summary>The change sets of the component's history that are not complete, in order.</summary>
        public List<RepoChangeSet> ActiveChangeSets(RepoWorkspaceComponent entry) {
            lock (this) {
                return entry.History.Select(FindChangeSet).Where(c => c != null && !c.Complete).ToList();
            }
        }

        /// <summary>
        /// Checks a new state of a versionable (null: its deletion) into an active change set of the workspace's component:
        /// the change set records it (joined with an earlier change of that versionable there) and the component takes the state.
        /// </summary>
        public RepoChange CheckIn(RepoWorkspaceComponent entry, RepoChangeSet changeSet, string itemId, RepoVersionable after, byte[] content) {
            lock (this) {
                if (changeSet.Complete || !entry.History.Contains(changeSet.ItemId)) {
                    throw new TeamRepositoryException(string.Format("The change set {0} is not active in this workspace.", changeSet.ItemId));
                }
                RepoVersionable current = entry.Find(itemId);
                RepoChange change = changeSet.FindChange(itemId);
                if (change == null) {
                    change = new RepoChange { VersionableItemId = itemId, Before = current == null ? null : current.Copy() };
                    changeSet.Changes.Add(change);
                }
                change.Path = entry.PathOf(current ?? after);
                if (after != null) {
                    after = after.Copy();
                    after.ItemId = itemId;
                    after.StateId = NewItemId();
                    if (content != null) {
                        Contents[after.StateId] = content;
                    }
                    change.Path = entry.PathOf(after);
                }
                change.After = after;
                entry.SetState(itemId, after);
                if (change.Before == null && change.After == null) {
                    changeSet.Changes.Remove(change);
                }
                return change;
            }
        }
    }

    /// <summary>A change set: the changes of one component, made in one workspace.</summary>
    public class RepoChangeSet {
        public string ItemId;
        public string ComponentId;
        /// <summary>Item id of the workspace the change set was created in.</summary>
        public string WorkspaceId;
        public string AuthorId;
        public string Comment = string.Empty;
        public bool Complete;
        public List<RepoChange> Changes = new List<RepoChange>();

        public RepoChange FindChange(string versionableItemId) {
            return Changes.FirstOrDefault(c => c.VersionableItemId == versionableItemId);
        }
    }

    public enum RepoChangeKind { Add, Modify, Delete, Move }

    /// <summary>A change of one versionable: its state before and after (null before an addition and after a deletion).</summary>
    public class RepoChange {
        public string VersionableItemId;
        public RepoVersionable Before;
        public RepoVersionable After;
        /// <summary>The component relative path of the versionable ('/' separated).</summary>
        public string Path;

        public string BeforeStateId {
            get { return Before == null ? null : Before.StateId; }
        }

        public string AfterStateId {
            get { return After == null ? null : After.StateId; }
        }

        public RepoChangeKind Kind {
            get {
                if (Before == null) {
                    return RepoChangeKind.Add;
                }
                if (After == null) {
                    return RepoChangeKind.Delete;
                }
                return Before.Name == After.Name && Before.ParentId == After.ParentId ? RepoChangeKind.Modify : RepoChangeKind.Move;
            }
        }
    }

    public partial class RepoVersionable {
        /// <summary>Who may read the versionable (null: as its component); the item id of the process area it defers to.</summary>
        public string ReadScope;
        public string ReadScopeDefersToId;
    }

    public partial class RepoWorkspaceComponent {
        /// <summary>Item ids of the change sets in the component's history here, oldest first.</summary>
        public List<string> History = new List<string>();
        /// <summary>Item ids of the change sets suspended from this component.</summary>
        public List<string> Suspended = new List<string>();
        /// <summary>The change set that check-ins go to when none is named (null when none).</summary>
        public string CurrentChangeSetId;

        public RepoVersionable Find(string itemId) {
            return Versionables.FirstOrDefault(v => v.ItemId == itemId);
        }

        /// <summary>The component relative path of a versionable ('/' separated; "" for the root folder).</summary>
        public string PathOf(RepoVersionable versionable) {
            var segments = new List<string>();
            for (RepoVersionable v = versionable; v != null && v.ParentId != null; v = Find(v.ParentId)) {
                segments.Insert(0, v.Name);
            }
            return string.Join("/", segments);
        }

        /// <summary>Gives the versionable that state (null removes it).</summary>
        public void SetState(string itemId, RepoVersionable state) {
            int index = Versionables.FindIndex(v => v.ItemId == itemId);
            if (index >= 0 && state == null) {
                Versionables.RemoveAt(index);
            } else if (index >= 0) {
                Versionables[index] = state.Copy();
            } else if (state != null) {
                Versionables.Add(state.Copy());
            }
        }

        /// <summary>Takes the states after the change set's changes.</summary>
        public void Apply(RepoChangeSet changeSet) {
            foreach (RepoChange change in changeSet.Changes) {
                SetState(change.VersionableItemId, change.After);
            }
        }

        /// <summary>Takes back the change set's changes (the states before them).</summary>
        public void Revert(RepoChangeSet changeSet) {
            for (int i = changeSet.Changes.Count - 1; i >= 0; i--) {
                SetState(changeSet.Changes[i].VersionableItemId, changeSet.Changes[i].Before);
            }
        }

        /// <summary>The same configuration (versionables and history) for another workspace.</summary>
        public RepoWorkspaceComponent Copy() {
            return new RepoWorkspaceComponent {
                ComponentId = ComponentId, BaselineId = BaselineId,
                Versionables = Versionables.Select(v => v.Copy()).ToList(), History = new List<string>(History)
            };
        }
    }
}
