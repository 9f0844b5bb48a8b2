// The stand-in filesystem daemon: its record of each sandbox (workspaces and components loaded, share roots, loaded states, settings) and the local changes found on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        private static readonly Dictionary<string, SandboxState> sandboxStates = new Dictionary<string, SandboxState>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The record of this daemon's own sandbox.</summary>
        public SandboxState State
        {
            get { return StateOf(sandbox); }
        }

        /// <summary>
        /// The record of a sandbox registered with a running daemon (it outlives the daemon, as the real one lives in the
        /// sandbox's metadata folder). Listeners of corruption are told when the metadata folder is gone.
        /// </summary>
        public static SandboxState StateOf(string sandboxPath)
        {
            FilesystemDaemon daemon;
            SandboxState state;
            lock (running)
            {
                daemon = running.Values.FirstOrDefault(d => SameSandbox(d.sandbox, sandboxPath));
            }
            if (daemon == null)
            {
                throw new TeamRepositoryException(String.Format("{0} is not a registered sandbox.", sandboxPath));
            }
            lock (sandboxStates)
            {
                if (!sandboxStates.TryGetValue(SandboxKey(daemon.sandbox), out state))
                {
                    state = sandboxStates[SandboxKey(daemon.sandbox)] = new SandboxState(daemon.sandbox);
                }
            }
            if (state.IsCorrupt)
            {
                foreach (string key in state.CorruptionListeners)
                {
                    daemon.channel.Notify(key, new com.ibm.team.filesystem.service.rest.RestCorruptCopyFileAreaEvent() { sandboxPath = daemon.sandbox, isCorrupt = true });
                }
            }
            return state;
        }

        private static string SandboxKey(string path)
        {
            return IsNoCfa(path) ? path : Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        private static bool SameSandbox(string a, string b)
        {
            return a != null && b != null && String.Equals(SandboxKey(a), SandboxKey(b), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNoCfa(string path)
        {
            return com.ibm.team.filesystem.common.FileSystemConstants.NO_CFA.Equals(path);
        }

        /// <summary>The repository stand-in of the URL; fails as the real daemon does when there is none.</summary>
        internal static RepositoryStandIn Server(string repositoryUrl)
        {
            RepositoryStandIn server = RepositoryStandIn.Find(repositoryUrl);
            if (server == null)
            {
                throw new TeamRepositoryException(String.Format("No repository is at {0}.", repositoryUrl));
            }
            return server;
        }

        internal static RepoWorkspace Workspace(RepositoryStandIn server, string workspaceItemId)
        {
            RepoWorkspace workspace = server.FindWorkspace(workspaceItemId);
            if (workspace == null)
            {
                throw new TeamRepositoryException(String.Format("The workspace {0} is not in the repository {1}.", workspaceItemId, server.Url));
            }
            return workspace;
        }

        internal static RepoWorkspaceComponent Entry(RepoWorkspace workspace, string componentItemId)
        {
            RepoWorkspaceComponent entry = workspace.FindComponent(componentItemId);
            if (entry == null)
            {
                throw new TeamRepositoryException(String.Format("The workspace {0} has no component {1}.", workspace.Name, componentItemId));
            }
            return entry;
        }
    }

    /// <summary>A workspace activated in a sandbox and its components loaded there.</summary>
    public class SandboxWorkspace
    {
        public string RepositoryUrl;
        public string WorkspaceItemId;
        public List<string> LoadedComponents = new List<string>();
    }

    /// <summary>A share root: a sandbox folder (or file) that is a versionable of a workspace's component.</summary>
    public class SandboxShare
    {
        /// <summary>Sandbox relative path, '/' separated.</summary>
        public string Path;
        public SandboxWorkspace Workspace;
        public string ComponentItemId;
        public string RootItemId;
    }

    /// <summary>A file or folder loaded in a sandbox, with the state it was loaded (or last checked in) as.</summary>
    public class SandboxItem
    {
        public string Path;
        public SandboxShare Share;
        public string ItemId;
        public string StateId;
        public bool IsFolder;
        public string MimeType;
        public string LineDelimiter;
    }

    public enum LocalChangeKind { Add, Modify, Delete }

    /// <summary>A difference between the disk and the loaded state.</summary>
    public class LocalChange
    {
        public string Path;
        public SandboxShare Share;
        /// <summary>The loaded item; null for an addition.</summary>
        public SandboxItem Item;
        /// <summary>The versionable's item id (for an addition the one it will have once checked in).</summary>
        public string ItemId;
        public bool IsFolder;
        public LocalChangeKind Kind;
    }

    /// <summary>What the daemon knows of one sandbox.</summary>
    public partial class SandboxState
    {
        public readonly string Root;
        public List<SandboxWorkspace> Workspaces = new List<SandboxWorkspace>();
        public List<SandboxShare> Shares = new List<SandboxShare>();
        /// <summary>The loaded files and folders by sandbox relative path.</summary>
        public Dictionary<string, SandboxItem> Items = new Dictionary<string, SandboxItem>();
        /// <summary>The local changes as last refreshed.</summary>
        public List<LocalChange> LocalChanges = new List<LocalChange>();
        /// <summary>The item ids given to files and folders added on disk, by sandbox relative path.</summary>
        public Dictionary<string, string> AddedItemIds = new Dictionary<string, string>();
        /// <summary>Pending patches (e.g. reversed change sets) waiting to be merged.</summary>
        public List<RepoChangeSet> Patches = new List<RepoChangeSet>();

        public bool AutoCheckin;
        public int MaxThreads = 4;
        public HashSet<string> CorruptionListeners = new HashSet<string>();

        public SandboxState(string root)
        {
            Root = root;
        }

        public bool IsCorrupt
        {
            get { return Directory.Exists(Root) && !Directory.Exists(System.IO.Path.Combine(Root, FilesystemDaemon.METADATA_FOLDER)); }
        }

        public string FullPath(string relativePath)
        {
            return System.IO.Path.Combine(Root, relativePath.Replace('/', System.IO.Path.DirectorySeparatorChar));
        }

        /// <summary>The sandbox relative path ('/' separated) of a full path; null when it is not in the sandbox.</summary>
        public string RelativePath(string fullPath)
        {
            string root = System.IO.Path.GetFullPath(Root).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            string path = System.IO.Path.GetFullPath(fullPath).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            if (String.Equals(root, path, StringComparison.OrdinalIgnoreCase))
            {
                return String.Empty;
            }
            if (!path.StartsWith(root + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return path.Substring(root.Length + 1).Replace(System.IO.Path.DirectorySeparatorChar, '/');
        }

        public static bool IsUnder(string path, string folder)
        {
            return path == folder || path.StartsWith(folder + "/", StringComparison.Ordinal);
        }

        /// <summary>The share holding a sandbox relative path; null when the path is not shared.</summary>
        public SandboxShare ShareOf(string path)
        {
            return Shares.FirstOrDefault(s => IsUnder(path, s.Path));
        }

        public SandboxWorkspace FindWorkspace(string repositoryUrl, string workspaceItemId)
        {
            return Workspaces.FirstOrDefault(w => w.WorkspaceItemId == workspaceItemId && String.Equals(w.RepositoryUrl, repositoryUrl, StringComparison.OrdinalIgnoreCase));
        }

        public SandboxWorkspace Activate(string repositoryUrl, string workspaceItemId)
        {
            SandboxWorkspace workspace = FindWorkspace(repositoryUrl, workspaceItemId);
            if (workspace == null)
            {
                workspace = new SandboxWorkspace() { RepositoryUrl = repositoryUrl, WorkspaceItemId = workspaceItemId };
                Workspaces.Add(workspace);
            }
            return workspace;
        }

        /// <summary>Writes a versionable and what is below it to disk at a sandbox relative path and records them as loaded.</summary>
        public void Load(RepositoryStandIn server, RepoWorkspaceComponent entry, RepoVersionable versionable, string path, SandboxShare share)
        {
            string full = FullPath(path);
            if (versionable.IsFolder)
            {
                Directory.CreateDirectory(full);
            }
            else
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
                File.WriteAllBytes(full, server.GetContent(versionable.StateId) ?? new byte[0]);
            }
            SandboxItem previous;
            Items.TryGetValue(path, out previous);
            Items[path] = new SandboxItem() {
                Path = path, Share = share, ItemId = versionable.ItemId, StateId = versionable.StateId, IsFolder = versionable.IsFolder,
                MimeType = previous == null ? null : previous.MimeType, LineDelimiter = previous == null ? null : previous.LineDelimiter
            };
            LocalChanges.RemoveAll(c => c.Path == path);
            foreach (RepoVersionable child in entry.GetChildren(versionable.ItemId))
            {
                Load(server, entry, child, path + "/" + child.Name, share);
            }
        }

        /// <summary>Forgets a share and its loaded items, deleting its files when asked.</summary>
        public void Unload(SandboxShare share, bool deleteContent)
        {
            Shares.Remove(share);
            foreach (string path in Items.Keys.Where(p => IsUnder(p, share.Path)).ToList())
            {
                Items.Remove(path);
            }
            LocalChanges.RemoveAll(c => c.Share == share);
            string full = FullPath(share.Path);
            if (deleteContent && Directory.Exists(full))
            {
                Directory.Delete(full, true);
            }
            else if (deleteContent && File.Exists(full))
            {
                File.Delete(full);
            }
        }

        /// <summary>Forgets the loaded items at and below a sandbox relative path and deletes them from disk.</summary>
        public void Forget(string path)
        {
            foreach (string loaded in Items.Keys.Where(p => IsUnder(p, path)).ToList())
            {
                Items.Remove(loaded);
            }
            string full = FullPath(path);
            if (Directory.Exists(full))
            {
                Directory.Delete(full, true);
            }
            else if (File.Exists(full))
            {
                File.Delete(full);
            }
        }

        /// <summary>
        /// Updates the sandbox to the states the workspace's component now has for those versionables (loading, moving
        /// and deleting them); versionables outside the loaded shares are left alone.
        /// </summary>
        public void Update(RepositoryStandIn server, string workspaceItemId, RepoWorkspaceComponent entry, IEnumerable<string> itemIds)
        {
            List<SandboxShare> shares = Shares.Where(s => s.Workspace.WorkspaceItemId == workspaceItemId && s.ComponentItemId == entry.ComponentId).ToList();
            List<string> ids = itemIds.Distinct().ToList();
            foreach (string itemId in ids)
            {
                SandboxItem item = Items.Values.FirstOrDefault(i => i.ItemId == itemId && shares.Contains(i.Share));
                RepoVersionable versionable = entry.Find(itemId);
                if (item != null && (versionable == null || item.Path != PathIn(shares, entry, versionable)))
                {
                    Forget(item.Path);
                }
            }
            foreach (RepoVersionable versionable in ids.Select(entry.Find).Where(v => v != null).OrderBy(v => entry.PathOf(v).Length).ToList())
            {
                string path = PathIn(shares, entry, versionable);
                if (path != null)
                {
                    Load(server, entry, versionable, path, shares.FirstOrDefault(s => s.RootItemId == versionable.ItemId) ?? Items[path.Substring(0, path.LastIndexOf('/'))].Share);
                }
            }
        }

        /// <summary>The sandbox path a versionable has under the shares (null when it is not below one of them).</summary>
        private string PathIn(List<SandboxShare> shares, RepoWorkspaceComponent entry, RepoVersionable versionable)
        {
            SandboxShare share = shares.FirstOrDefault(s => s.RootItemId == versionable.ItemId);
            if (share != null)
            {
                return share.Path;
            }
            SandboxItem parent = Items.Values.FirstOrDefault(i => i.ItemId == versionable.ParentId && shares.Contains(i.Share));
            return parent == null ? null : parent.Path + "/" + versionable.Name;
        }

        /// <summary>The differences between the disk and the loaded states under the shares.</summary>
        public List<LocalChange> FindLocalChanges(IEnumerable<SandboxShare> shares)
        {
            List<LocalChange> changes = new List<LocalChange>();
            foreach (SandboxShare share in shares)
            {
                RepositoryStandIn server = FilesystemDaemon.Server(share.Workspace.RepositoryUrl);
                string full = FullPath(share.Path);
                List<string> onDisk = new List<string>();
                if (Directory.Exists(full))
                {
                    onDisk.Add(full);
                    onDisk.AddRange(Directory.GetFileSystemEntries(full, "*", SearchOption.AllDirectories));
                }
                else if (File.Exists(full))
                {
                    onDisk.Add(full);
                }
                foreach (string file in onDisk.OrderBy(f => f, StringComparer.Ordinal))
                {
                    string path = RelativePath(file);
                    bool isFolder = Directory.Exists(file);
                    SandboxItem item;
                    if (!Items.TryGetValue(path, out item))
                    {
                        if (FilesystemDaemon.IsIgnored(this, path))
                        {
                            continue;
                        }
                        if (!AddedItemIds.ContainsKey(path))
                        {
                            AddedItemIds[path] = RepositoryStandIn.NewItemId();
                        }
                        changes.Add(new LocalChange() { Path = path, Share = share, ItemId = AddedItemIds[path], IsFolder = isFolder, Kind = LocalChangeKind.Add });
                    }
                    else if (!isFolder && !File.ReadAllBytes(file).SequenceEqual(server.GetContent(item.StateId) ?? new byte[0]))
                    {
                        changes.Add(new LocalChange() { Path = path, Share = share, Item = item, ItemId = item.ItemId, Kind = LocalChangeKind.Modify });
                    }
                }
                foreach (SandboxItem item in Items.Values.Where(i => i.Share == share).OrderByDescending(i => i.Path, StringComparer.Ordinal))
                {
                    if (!File.Exists(FullPath(item.Path)) && !Directory.Exists(FullPath(item.Path)))
                    {
                        changes.Add(new LocalChange() { Path = item.Path, Share = share, Item = item, ItemId = item.ItemId, IsFolder = item.IsFolder, Kind = LocalChangeKind.Delete });
                    }
                }
            }
            return changes;
        }

        /// <summary>
        /// Checks local changes into a change set of the workspace's component (additions parents first, deletions children
        /// first); the sandbox then has the new states as loaded.
        /// </summary>
        public void CheckIn(RepositoryStandIn server, RepoWorkspaceComponent entry, RepoChangeSet changeSet, IEnumerable<LocalChange> changes)
        {
            List<LocalChange> ordered = changes.Where(c => c.Kind != LocalChangeKind.Delete).OrderBy(c => c.Path, StringComparer.Ordinal)
                .Concat(changes.Where(c => c.Kind == LocalChangeKind.Delete).OrderByDescending(c => c.Path, StringComparer.Ordinal)).ToList();
            foreach (LocalChange change in ordered)
            {
                string full = FullPath(change.Path);
                if (change.Kind == LocalChangeKind.Delete)
                {
                    server.CheckIn(entry, changeSet, change.Item.ItemId, null, null);
                    Items.Remove(change.Path);
                }
                else if (change.Kind == LocalChangeKind.Modify)
                {
                    server.CheckIn(entry, changeSet, change.Item.ItemId, entry.Find(change.Item.ItemId), File.ReadAllBytes(full));
                    change.Item.StateId = entry.Find(change.Item.ItemId).StateId;
                }
                else
                {
                    int slash = change.Path.LastIndexOf('/');
                    SandboxItem parent;
                    if (slash < 0 || !Items.TryGetValue(change.Path.Substring(0, slash), out parent))
                    {
                        throw new TeamRepositoryException(String.Format("{0} is not in a loaded folder.", change.Path));
                    }
                    RepoVersionable added = new RepoVersionable() {
                        ItemId = change.ItemId, Name = change.Path.Substring(slash + 1), ParentId = parent.ItemId, IsFolder = change.IsFolder
                    };
                    server.CheckIn(entry, changeSet, added.ItemId, added, change.IsFolder ? null : File.ReadAllBytes(full));
                    Items[change.Path] = new SandboxItem() {
                        Path = change.Path, Share = change.Share, ItemId = added.ItemId, StateId = entry.Find(added.ItemId).StateId, IsFolder = change.IsFolder
                    };
                    AddedItemIds.Remove(change.Path);
                }
                LocalChanges.RemoveAll(c => c.Path == change.Path);
            }
        }

        /// <summary>Finds the local changes again under the paths (all of them when null).</summary>
        public void Refresh(string[] paths)
        {
            List<LocalChange> found = FindLocalChanges(Shares.ToList());
            if (paths == null)
            {
                LocalChanges = found;
                return;
            }
            Func<LocalChange, bool> refreshed = c => paths.Any(p => p != null && IsUnder(c.Path, p.Trim('/')));
            LocalChanges = LocalChanges.Where(c => !refreshed(c)).Concat(found.Where(refreshed)).ToList();
        }
    }
}
