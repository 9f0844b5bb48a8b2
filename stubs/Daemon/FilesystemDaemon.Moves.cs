// The stand-in filesystem daemon: move, rename and delete handlers (in the sandbox and in the repository workspace).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        /// <summary>Moves files and folders of a sandbox on disk; loaded ones move in their workspace too (checked into its current change set).</summary>
        public void postMoveResources(ParmsMoveResources parms, IProgressMonitor monitor)
        {
            // the paths are sandbox relative; a path the client could not place in the sandbox comes as null (or is the sandbox itself)
            // and a full path was not placed: nothing moves then
            foreach (ParmsMoveResource move in parms.moves)
            {
                SandboxState state = StateOf(move.sandboxPath ?? sandbox);
                if (move.source == null || move.dest == null || Path.IsPathRooted(move.source) || Path.IsPathRooted(move.dest)
                    || InSandbox(state, move.source).Length == 0 || InSandbox(state, move.dest).Length == 0)
                {
                    throw new TeamRepositoryException(String.Format("{0} -> {1} is not a move within the sandbox {2}.", move.source, move.dest, state.Root));
                }
            }
            foreach (ParmsMoveResource move in parms.moves)
            {
                SandboxState state = StateOf(move.sandboxPath ?? sandbox);
                string source = InSandbox(state, move.source);
                string dest = InSandbox(state, move.dest);
                string from = state.FullPath(source);
                string to = state.FullPath(dest);
                if (!File.Exists(from) && !Directory.Exists(from))
                {
                    throw new TeamRepositoryException(String.Format("{0} is not in the sandbox {1}.", source, state.Root));
                }
                if (File.Exists(to) || Directory.Exists(to))
                {
                    throw new TeamRepositoryException(String.Format("{0} already exists in the sandbox {1}.", dest, state.Root));
                }
                SandboxItem item;
                if (state.Items.TryGetValue(source, out item))
                {
                    MoveInWorkspace(state, item, dest);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                if (Directory.Exists(from))
                {
                    Directory.Move(from, to);
                }
                else
                {
                    File.Move(from, to);
                }
                state.Refresh(new[] { source, dest });
            }
        }

        /// <summary>Takes a loaded file or folder deleted from disk and one added on disk as a move of the first to the second.</summary>
        public void postCombineDeleteAdd(ParmsCombineDeleteAdd parms, IProgressMonitor monitor)
        {
            SandboxState state = StateOf(parms.sandboxPath ?? sandbox);
            string deletion = InSandbox(state, parms.deletion);
            string addition = InSandbox(state, parms.addition);
            SandboxItem item;
            if (!state.Items.TryGetValue(deletion, out item) || File.Exists(state.FullPath(deletion)) || Directory.Exists(state.FullPath(deletion)))
            {
                throw new TeamRepositoryException(String.Format("{0} is not a loaded file deleted from the sandbox {1}.", deletion, state.Root));
            }
            if (state.Items.ContainsKey(addition) || (!File.Exists(state.FullPath(addition)) && !Directory.Exists(state.FullPath(addition))))
            {
                throw new TeamRepositoryException(String.Format("{0} is not a file added to the sandbox {1}.", addition, state.Root));
            }
            MoveInWorkspace(state, item, addition);
            state.Refresh(new[] { deletion, addition });
        }

        /// <summary>
        /// Renames and moves folders and files of workspaces (within a component or to another one), each request in a new change set
        /// with its comment; the sandbox follows where they are loaded. Local changes there are dealt with as the pending changes
        /// instruction says (FollowPendingChanges).
        /// </summary>
        public MoveFoldersInWorkspaceResultDTO postMoveFoldersInWorkspace(ParmsMoveFoldersInWorkspace parms, IProgressMonitor monitor)
        {
            var renames = parms.renameFolderRequests ?? new ParmsRenameFolderRequest[0];
            var withins = parms.moveWithinComponentRequests ?? new ParmsMoveWithinComponentRequest[0];
            var acrosses = parms.moveAcrossComponentRequests ?? new ParmsMoveAcrossComponentRequest[0];
            if (renames.Any(r => r.newNames.Any(String.IsNullOrWhiteSpace)))
            {
                throw new TeamRepositoryException("A file or folder cannot be renamed to an empty name.");
            }
            var touched = renames.Select(r => Tuple.Create(r.workspace, r.componentItemId))
                .Concat(withins.Select(r => Tuple.Create(r.workspace, r.componentItemId)))
                .Concat(acrosses.Select(r => Tuple.Create(r.workspace, r.sourceComponentItemId)))
                .Concat(acrosses.Select(r => Tuple.Create(r.workspace, r.targetComponentItemId))).ToList();
            if (!CheckInPendingChanges(touched, parms.pendingChangesDilemmaHandler))
            {
                return new MoveFoldersInWorkspaceResultDTO() { Cancelled = true };
            }
            foreach (ParmsRenameFolderRequest request in renames)
            {
                ChangeInWorkspace(request.workspace, request.componentItemId, request.changeSetComment, request.renameFolderItemIds, (entry, v, i) => v.Name = request.newNames[i]);
            }
            foreach (ParmsMoveWithinComponentRequest request in withins)
            {
                ChangeInWorkspace(request.workspace, request.componentItemId, request.changeSetComment, request.toMoveFolderItemIds,
                    (entry, v, i) => v.ParentId = Folder(entry, request.parentFolderItemIds[i], v.ItemId).ItemId);
            }
            foreach (ParmsMoveAcrossComponentRequest request in acrosses)
            {
                MoveAcrossComponents(request);
            }
            return new MoveFoldersInWorkspaceResultDTO();
        }

        /// <summary>Deletes top-level folders of a sandbox from their workspace (checked into its current change set) and unloads them.</summary>
        public void postDeleteFoldersInWorkspace(ParmsDeleteFoldersInWorkspace parms, IProgressMonitor monitor)
        {
            SandboxState state = StateOf(parms.sandboxPath ?? sandbox);
            List<SandboxShare> shares = new List<SandboxShare>();
            foreach (string path in parms.projectsToDelete)
            {
                SandboxShare share = state.Shares.FirstOrDefault(s => s.Path == InSandbox(state, path));
                if (share == null)
                {
                    throw new TeamRepositoryException(String.Format("{0} is not a top-level folder of the sandbox {1}.", path, state.Root));
                }
                shares.Add(share);
            }
            foreach (SandboxShare share in shares)
            {
                RepositoryStandIn server = Server(share.Workspace.RepositoryUrl);
                lock (server)
                {
                    RepoWorkspace workspace = Workspace(server, share.Workspace.WorkspaceItemId);
                    RepoWorkspaceComponent entry = Entry(workspace, share.ComponentItemId);
                    RepoChangeSet changeSet = CurrentChangeSet(server, workspace, entry);
                    foreach (RepoVersionable versionable in Subtree(entry, Versionable(entry, share.RootItemId)).Reverse().ToList())
                    {
                        server.CheckIn(entry, changeSet, versionable.ItemId, null, null);
                    }
                }
                state.Unload(share, parms.deleteContent);
            }
        }

        /// <summary>A sandbox relative path ('/' separated) of a path given relative or full.</summary>
        /// <summary>Moves a loaded item to another sandbox path in its workspace: into a loaded folder of its component, or a share root to another name.</summary>
        private void MoveInWorkspace(SandboxState state, SandboxItem item, string dest)
        {
            SandboxShare share = item.Share;
            int slash = dest.LastIndexOf('/');
            string parentPath = slash < 0 ? String.Empty : dest.Substring(0, slash);
            SandboxItem parent = null;
            if (share.Path == item.Path ? parentPath != ParentPath(share.Path)
                : !state.Items.TryGetValue(parentPath, out parent) || !parent.IsFolder || parent.Share.Workspace != share.Workspace || parent.Share.ComponentItemId != share.ComponentItemId)
            {
                throw new TeamRepositoryException(String.Format("{0} cannot move to {1}: that is not a loaded folder of its component.", item.Path, dest));
            }
            if (SandboxState.IsUnder(dest, item.Path))
            {
                throw new TeamRepositoryException(String.Format("{0} cannot move into itself.", item.Path));
            }
            RepositoryStandIn server = Server(share.Workspace.RepositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, share.Workspace.WorkspaceItemId);
                RepoWorkspaceComponent entry = Entry(workspace, share.ComponentItemId);
                RepoVersionable after = Versionable(entry, item.ItemId).Copy();
                after.Name = dest.Substring(slash + 1);
                after.ParentId = parent == null ? after.ParentId : parent.ItemId;
                server.CheckIn(entry, CurrentChangeSet(server, workspace, entry), item.ItemId, after, server.GetContent(after.StateId));
                item.StateId = entry.Find(item.ItemId).StateId;
            }
            Rekey(state, item.Path, dest, parent == null ? share : parent.Share);
            if (parent == null)
            {
                share.Path = dest;
            }
        }

        /// <summary>Checks a change of each versionable into a new change set of the workspace's component; the sandbox follows.</summary>
        private void ChangeInWorkspace(ParmsWorkspace parmsWorkspace, string componentId, string comment, string[] itemIds, Action<RepoWorkspaceComponent, RepoVersionable, int> change)
        {
            RepositoryStandIn server = Server(parmsWorkspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parmsWorkspace.workspaceItemId);
                RepoWorkspaceComponent entry = Entry(workspace, componentId);
                RepoChangeSet changeSet = server.CreateChangeSet(workspace, componentId, AuthorId(server), comment, false);
                for (int i = 0; i < itemIds.Length; i++)
                {
                    RepoVersionable after = Versionable(entry, itemIds[i]).Copy();
                    change(entry, after, i);
                    server.CheckIn(entry, changeSet, itemIds[i], after, server.GetContent(after.StateId));
                    Relocate(State, server, workspace, itemIds[i]);
                }
            }
        }

        /// <summary>Moves folders (with what is below them) from one component of a workspace to another, keeping their item ids.</summary>
        private void MoveAcrossComponents(ParmsMoveAcrossComponentRequest request)
        {
            RepositoryStandIn server = Server(request.workspace.repositoryUrl);
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, request.workspace.workspaceItemId);
                RepoWorkspaceComponent source = Entry(workspace, request.sourceComponentItemId);
                RepoWorkspaceComponent target = Entry(workspace, request.targetComponentItemId);
                RepoChangeSet removed = server.CreateChangeSet(workspace, source.ComponentId, AuthorId(server), request.sourceChangeSetComment, false);
                RepoChangeSet added = server.CreateChangeSet(workspace, target.ComponentId, AuthorId(server), request.targetChangeSetComment, false);
                for (int i = 0; i < request.toMoveFolderItemIds.Length; i++)
                {
                    List<RepoVersionable> moved = Subtree(source, Versionable(source, request.toMoveFolderItemIds[i])).ToList();
                    string parentId = Folder(target, request.parentFolderItemIds[i], null).ItemId;
                    foreach (RepoVersionable versionable in moved)
                    {
                        RepoVersionable after = versionable.Copy();
                        after.ParentId = versionable == moved[0] ? parentId : versionable.ParentId;
                        server.CheckIn(target, added, versionable.ItemId, after, server.GetContent(versionable.StateId));
                    }
                    for (int j = moved.Count - 1; j >= 0; j--)
                    {
                        server.CheckIn(source, removed, moved[j].ItemId, null, null);
                    }
                    Relocate(State, server, workspace, moved[0].ItemId);
                }
            }
        }

        /// <summary>A folder of the component to move into; not the moved item or a folder below it.</summary>
        private static RepoVersionable Folder(RepoWorkspaceComponent entry, string folderId, string movedId)
        {
            RepoVersionable folder = Versionable(entry, folderId);
            for (RepoVersionable v = folder; v != null; v = v.ParentId == null ? null : entry.Find(v.ParentId))
            {
                if (v.ItemId == movedId)
                {
                    throw new TeamRepositoryException(String.Format("{0} cannot move into itself.", folder.Name));
                }
            }
            if (!folder.IsFolder)
            {
                throw new TeamRepositoryException(String.Format("{0} is not a folder.", folder.Name));
            }
            return folder;
        }

        /// <summary>Follows the pending changes instruction for the local changes of the touched components of workspaces; false when the work stops.</summary>
        private bool CheckInPendingChanges(IEnumerable<Tuple<ParmsWorkspace, string>> touched, ParmsPendingChangesDilemmaHandler handler)
        {
            return touched.GroupBy(t => t.Item1.workspaceItemId).All(g => {
                RepositoryStandIn server = Server(g.First().Item1.repositoryUrl);
                RepoWorkspace workspace = Workspace(server, g.Key);
                return FollowPendingChanges(server, workspace, g.Select(t => new KeyValuePair<RepoWorkspaceComponent, ICollection<string>>(Entry(workspace, t.Item2), null)), handler, new List<string>());
            });
        }

        /// <summary>
        /// Brings the sandbox in line with where a versionable (and what is below it) now is in the workspace: moved on disk into the
        /// share that now holds it, removed when no share does, loaded when it was not loaded before. A share root follows its name and component.
        /// </summary>
        private static void Relocate(SandboxState state, RepositoryStandIn server, RepoWorkspace workspace, string itemId)
        {
            Func<SandboxShare, bool> ofWorkspace = s => s.Workspace.WorkspaceItemId == workspace.ItemId && RepositoryStandIn.Find(s.Workspace.RepositoryUrl) == server;
            SandboxItem loaded = state.Items.Values.FirstOrDefault(i => i.ItemId == itemId && ofWorkspace(i.Share));
            RepoWorkspaceComponent entry = workspace.Components.FirstOrDefault(c => c.Find(itemId) != null);
            SandboxShare share = null;
            string path = null;
            SandboxShare root = state.Shares.FirstOrDefault(s => s.RootItemId == itemId && ofWorkspace(s));
            if (entry != null && root != null)
            {
                share = root;
                path = (ParentPath(root.Path).Length == 0 ? String.Empty : ParentPath(root.Path) + "/") + entry.Find(itemId).Name;
                root.ComponentItemId = entry.ComponentId;
                if (!root.Workspace.LoadedComponents.Contains(entry.ComponentId))
                {
                    root.Workspace.LoadedComponents.Add(entry.ComponentId);
                }
            }
            else if (entry != null)
            {
                foreach (SandboxShare candidate in state.Shares.Where(s => ofWorkspace(s) && s.ComponentItemId == entry.ComponentId))
                {
                    List<string> segments = new List<string>();
                    for (RepoVersionable v = entry.Find(itemId); v != null && v.ItemId != candidate.RootItemId; v = v.ParentId == null ? null : entry.Find(v.ParentId))
                    {
                        segments.Insert(0, v.ParentId == null ? null : v.Name);
                    }
                    if (!segments.Contains(null))
                    {
                        share = candidate;
                        path = candidate.Path + "/" + String.Join("/", segments);
                    }
                }
            }
            if (loaded == null && path != null)
            {
                state.Load(server, entry, entry.Find(itemId), path, share);
                return;
            }
            if (loaded == null)
            {
                return;
            }
            string from = state.FullPath(loaded.Path);
            if (path == null)
            {
                state.Items.Keys.Where(p => SandboxState.IsUnder(p, loaded.Path)).ToList().ForEach(p => state.Items.Remove(p));
                if (Directory.Exists(from))
                {
                    Directory.Delete(from, true);
                }
                else if (File.Exists(from))
                {
                    File.Delete(from);
                }
                return;
            }
            if (path != loaded.Path)
            {
                string to = state.FullPath(path);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                if (Directory.Exists(from))
                {
                    Directory.Move(from, to);
                }
                else if (File.Exists(from))
                {
                    File.Move(from, to);
                }
                Rekey(state, loaded.Path, path, share);
                if (root != null)
                {
                    root.Path = path;
                }
            }
            foreach (SandboxItem item in state.Items.Values.Where(i => SandboxState.IsUnder(i.Path, path)))
            {
                RepoVersionable now = entry.Find(item.ItemId);
                item.StateId = now == null ? item.StateId : now.StateId;
            }
        }

        /// <summary>Gives the loaded items at and below a sandbox path the new path (and share).</summary>
        private static void Rekey(SandboxState state, string from, string to, SandboxShare share)
        {
            foreach (SandboxItem item in state.Items.Values.Where(i => SandboxState.IsUnder(i.Path, from)).ToList())
            {
                state.Items.Remove(item.Path);
                item.Path = to + item.Path.Substring(from.Length);
                item.Share = share;
                state.Items[item.Path] = item;
            }
        }

        private static string ParentPath(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? String.Empty : path.Substring(0, slash);
        }
    }
}
