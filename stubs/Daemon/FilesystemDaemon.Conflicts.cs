// The stand-in filesystem daemon: conflict handlers (auto-resolve by a plain line based merge, resolve as merged, evaluate and resolve with proposed).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.conflict;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        /// <summary>
        /// Merges the workspace's content of each conflicting file with the proposed one (line based, from their common
        /// ancestor); a clean merge is checked in and resolves the conflict, the others are left. Pending changes of the
        /// files are dealt with as the instruction says (FollowPendingChanges).
        /// </summary>
        public ResolveAutoMergeResultDTO postAutoResolve(ParmsAutoMerge parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                var conflicts = FindConflicts(workspace, parms.conflictsToResolve.Select(c => new KeyValuePair<string, string>(c.componentItemId, c.versionableItemId)));
                List<string> kept = new List<string>();
                if (!CheckInConflictingChanges(server, workspace, conflicts, parms.pendingChangesDilemmaHandler, kept))
                {
                    return new ResolveAutoMergeResultDTO() { Cancelled = true };
                }
                int resolved = 0;
                foreach (var c in conflicts)
                {
                    RepoVersionable mine = c.Key.Find(c.Value.VersionableItemId);
                    byte[] merged = mine == null || mine.IsFolder || c.Value.Proposed == null ? null
                        : Merge(server.GetContent(c.Value.Ancestor == null ? null : c.Value.Ancestor.StateId), server.GetContent(mine.StateId), server.GetContent(c.Value.Proposed.StateId));
                    if (merged != null)
                    {
                        server.CheckIn(c.Key, ChangeSetFor(server, workspace, c.Key), mine.ItemId, mine, merged);
                        c.Key.Conflicts.Remove(c.Value);
                        UpdateSandboxes(server, workspace, c.Key, new[] { mine.ItemId }.Except(kept));
                        resolved++;
                    }
                }
                return new ResolveAutoMergeResultDTO() { NumberConflictsResolved = resolved };
            }
        }

        /// <summary>Resolves the conflicts with the workspace's own states (the sandbox's content, checked in when the instruction is to continue).</summary>
        public ResolveAsMergedResultDTO postResolveAsMerged(ParmsResolveAsMerged parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                var conflicts = FindConflicts(workspace, parms.conflictsToResolve.Select(c => new KeyValuePair<string, string>(c.componentItemId, c.versionableItemId)));
                if (!CheckInConflictingChanges(server, workspace, conflicts, parms.pendingChangesDilemmaHandler, new List<string>()))
                {
                    return new ResolveAsMergedResultDTO() { Cancelled = true };
                }
                conflicts.ForEach(c => c.Key.Conflicts.Remove(c.Value));
                return new ResolveAsMergedResultDTO();
            }
        }

        /// <summary>The conflicts that resolving with the proposed states would resolve.</summary>
        public ResolveWithProposedEvaluationDTO getResolveWithProposed(ParmsResolveWithProposed parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                var conflicts = FindConflicts(workspace, parms.conflictsToResolve.Select(c => new KeyValuePair<string, string>(c.componentItemId, c.versionableItemId)));
                return new ResolveWithProposedEvaluationDTO() { Conflicts = conflicts.Select(c => ToConflictSyncDTO(c.Key, c.Value)).ToArray() };
            }
        }

        /// <summary>Resolves the conflicts by checking in the proposed states; the sandboxes take them (local changes of those files are replaced).</summary>
        public ResolveWithProposedResultDTO postResolveWithProposed(ParmsResolveWithProposed parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                var conflicts = FindConflicts(workspace, parms.conflictsToResolve.Select(c => new KeyValuePair<string, string>(c.componentItemId, c.versionableItemId)));
                foreach (var c in conflicts)
                {
                    RepoVersionable proposed = c.Value.Proposed;
                    if (proposed != null || c.Key.Find(c.Value.VersionableItemId) != null)
                    {
                        server.CheckIn(c.Key, ChangeSetFor(server, workspace, c.Key), c.Value.VersionableItemId, proposed, proposed == null ? null : server.GetContent(proposed.StateId));
                    }
                    c.Key.Conflicts.Remove(c.Value);
                    UpdateSandboxes(server, workspace, c.Key, new[] { c.Value.VersionableItemId });
                }
                return new ResolveWithProposedResultDTO();
            }
        }

        private static List<KeyValuePair<RepoWorkspaceComponent, RepoConflict>> FindConflicts(RepoWorkspace workspace, IEnumerable<KeyValuePair<string, string>> componentAndVersionableIds)
        {
            var conflicts = new List<KeyValuePair<RepoWorkspaceComponent, RepoConflict>>();
            foreach (var ids in componentAndVersionableIds)
            {
                RepoWorkspaceComponent entry = Entry(workspace, ids.Key);
                RepoConflict conflict = entry.Conflicts.FirstOrDefault(c => c.VersionableItemId == ids.Value);
                if (conflict == null)
                {
                    throw new TeamRepositoryException(String.Format("{0} has no conflict on {1}.", workspace.Name, ids.Value));
                }
                conflicts.Add(new KeyValuePair<RepoWorkspaceComponent, RepoConflict>(entry, conflict));
            }
            return conflicts;
        }

        /// <summary>Follows the pending changes instruction for the local changes of the conflicting files; false when the resolve stops.</summary>
        private bool CheckInConflictingChanges(RepositoryStandIn server, RepoWorkspace workspace, List<KeyValuePair<RepoWorkspaceComponent, RepoConflict>> conflicts, ParmsPendingChangesDilemmaHandler pendingChanges, ICollection<string> kept)
        {
            return FollowPendingChanges(server, workspace, conflicts.Select(c => new KeyValuePair<RepoWorkspaceComponent, ICollection<string>>(c.Key, new[] { c.Value.VersionableItemId })), pendingChanges, kept);
        }

        internal static ConflictSyncDTO ToConflictSyncDTO(RepoWorkspaceComponent entry, RepoConflict conflict)
        {
            RepoVersionable mine = entry.Find(conflict.VersionableItemId);
            RepoVersionable any = conflict.Proposed ?? mine ?? conflict.Ancestor;
            return new ConflictSyncDTO() {
                Id = conflict.VersionableItemId, VersionableItemId = conflict.VersionableItemId, VersionableItemType = any != null && any.IsFolder ? "folder" : "file", PathHint = conflict.Path,
                CommonAncestorVersionableStateId = conflict.Ancestor == null ? null : conflict.Ancestor.StateId,
                Kind = conflict.Ancestor == null ? "add" : conflict.Proposed == null || mine == null ? "delete" : "content", ConflictType = "incoming"
            };
        }

        /// <summary>A changed region of a text: lines [Start, End) of the original replaced by Lines.</summary>
        private class Hunk
        {
            public int Start;
            public int End;
            public List<string> Lines;
        }

        /// <summary>
        /// Merges two texts that both started from an ancestor, line by line: the changes of both are taken when they touch
        /// different lines (or are the same); null when they overlap.
        /// </summary>
        internal static byte[] Merge(byte[] ancestor, byte[] mine, byte[] theirs)
        {
            string[] origin = Lines(ancestor), left = Lines(mine), right = Lines(theirs);
            List<Hunk> hunks = Diff(origin, left).Concat(Diff(origin, right)).OrderBy(h => h.Start).ThenBy(h => h.End).ToList();
            StringBuilder merged = new StringBuilder();
            int position = 0;
            Hunk previous = null;
            foreach (Hunk hunk in hunks)
            {
                if (previous != null && previous.Start == hunk.Start && previous.End == hunk.End && previous.Lines.SequenceEqual(hunk.Lines))
                {
                    continue;
                }
                if (previous != null && (hunk.Start < previous.End || hunk.Start == previous.Start))
                {
                    return null;
                }
                merged.Append(String.Concat(origin.Skip(position).Take(hunk.Start - position))).Append(String.Concat(hunk.Lines));
                position = hunk.End;
                previous = hunk;
            }
            return Encoding.UTF8.GetBytes(merged.Append(String.Concat(origin.Skip(position))).ToString());
        }

        /// <summary>The lines of a text, each with its line end.</summary>
        private static string[] Lines(byte[] content)
        {
            return Regex.Split(Encoding.UTF8.GetString(content ?? new byte[0]), "(?<=\n)").Where(l => l.Length > 0).ToArray();
        }

        /// <summary>The regions where b differs from a, from their longest common subsequence of lines.</summary>
        private static List<Hunk> Diff(string[] a, string[] b)
        {
            int[,] common = new int[a.Length + 1, b.Length + 1];
            for (int i = a.Length - 1; i >= 0; i--)
            {
                for (int j = b.Length - 1; j >= 0; j--)
                {
                    common[i, j] = a[i] == b[j] ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);
                }
            }
            List<Hunk> hunks = new List<Hunk>();
            Hunk open = null;
            int x = 0, y = 0;
            while (x < a.Length || y < b.Length)
            {
                if (x < a.Length && y < b.Length && a[x] == b[y])
                {
                    open = null;
                    x++;
                    y++;
                    continue;
                }
                if (open == null)
                {
                    hunks.Add(open = new Hunk() { Start = x, End = x, Lines = new List<string>() });
                }
                if (y < b.Length && (x == a.Length || common[x, y + 1] >= common[x + 1, y]))
                {
                    open.Lines.Add(b[y++]);
                }
                else
                {
                    open.End = ++x;
                }
            }
            return hunks;
        }
    }
}
