// Stand-in for the Jazz repository server: change sets flowing between workspaces (deliver, accept with its conflicts, replace) and the locks held on a stream's files.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.ibm.team.repository.service {

    public partial class RepositoryStandIn {
        /// <summary>
        /// Delivers change sets (in order) to a workspace's component: each must fit the states the component has there
        /// (its changes start from them), else nothing is delivered. Delivered change sets are complete.
        /// </summary>
        public void Deliver(RepoWorkspaceComponent target, IList<RepoChangeSet> changeSets) {
            lock (this) {
                RepoWorkspaceComponent trial = target.Copy();
                foreach (RepoChangeSet changeSet in changeSets.Where(c => !target.History.Contains(c.ItemId))) {
                    RepoChange misfit = changeSet.Changes.FirstOrDefault(c => !SameState(trial.Find(c.VersionableItemId), c.Before));
                    if (misfit != null) {
                        throw new TeamRepositoryException(string.Format("{0} has changed in the target since the change set {1}: accept the incoming changes first.", misfit.Path, changeSet.ItemId));
                    }
                    trial.Apply(changeSet);
                }
                foreach (RepoChangeSet changeSet in changeSets.Where(c => !target.History.Contains(c.ItemId))) {
                    target.History.Add(changeSet.ItemId);
                    target.Apply(changeSet);
                    changeSet.Complete = true;
                }
            }
        }

        /// <summary>
        /// Accepts a change set into a workspace's component: each change whose starting state the component still has is
        /// taken; a change of a versionable the component has changed otherwise leaves a conflict (the component keeps its state).
        /// </summary>
        public void Accept(RepoWorkspaceComponent entry, RepoChangeSet changeSet) {
            lock (this) {
                if (entry.History.Contains(changeSet.ItemId)) {
                    return;
                }
                entry.History.Add(changeSet.ItemId);
                foreach (RepoChange change in changeSet.Changes) {
                    RepoVersionable current = entry.Find(change.VersionableItemId);
                    if (SameState(current, change.Before)) {
                        entry.SetState(change.VersionableItemId, change.After);
                    } else if (!SameState(current, change.After)) {
                        entry.Conflicts.RemoveAll(c => c.VersionableItemId == change.VersionableItemId);
                        entry.Conflicts.Add(new RepoConflict {
                            VersionableItemId = change.VersionableItemId, ChangeSetId = changeSet.ItemId, Path = change.Path,
                            Ancestor = change.Before, Proposed = change.After
                        });
                    }
                }
            }
        }

        /// <summary>Gives a workspace's component the states (and history) of another configuration; its conflicts are gone.</summary>
        public void Replace(RepoWorkspaceComponent entry, IEnumerable<RepoVersionable> versionables, IEnumerable<string> history, string baselineId) {
            lock (this) {
                entry.Versionables = versionables.Select(v => v.Copy()).ToList();
                entry.History = history.ToList();
                entry.BaselineId = baselineId;
                entry.Conflicts.Clear();
                if (entry.CurrentChangeSetId != null && !entry.History.Contains(entry.CurrentChangeSetId)) {
                    entry.CurrentChangeSetId = null;
                }
            }
        }

        private static bool SameState(RepoVersionable a, RepoVersionable b) {
            return a == null ? b == null : b != null && a.StateId == b.StateId;
        }
    }

    public partial class RepoWorkspaceComponent {
        /// <summary>The conflicts left by accepting change sets.</summary>
        public List<RepoConflict> Conflicts = new List<RepoConflict>();
    }

    /// <summary>An incoming change that met another change of the same versionable: the common ancestor and the proposed state.</summary>
    public class RepoConflict {
        public string VersionableItemId;
        public string ChangeSetId;
        /// <summary>The component relative path of the versionable ('/' separated).</summary>
        public string Path;
        /// <summary>The state both sides started from (null when both added it).</summary>
        public RepoVersionable Ancestor;
        /// <summary>The state the incoming change set proposes (null for a deletion).</summary>
        public RepoVersionable Proposed;
    }
}
