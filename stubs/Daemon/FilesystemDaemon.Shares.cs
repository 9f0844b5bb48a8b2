// The stand-in filesystem daemon: share handlers (share, shares, find shareables, sandbox paths, resource properties).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.resource;
using com.ibm.team.filesystem.rest.client.share;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        private static readonly Regex MimeType = new Regex(@"^[\w.+-]+/[\w.+-]+(;\s*[\w.+-]+=[\w.+-]+)*$");

        public ShareResultDTO postShare(ParmsShare parms, IProgressMonitor monitor)
        {
            // a folder outside the sandbox is refused before anything is shared
            foreach (ParmsShareRequest request in parms.shareRequests)
            {
                request.itemsToShare.ToList().ForEach(i => InSandbox(StateOf(request.sandboxPath), i));
            }
            foreach (ParmsShareRequest request in parms.shareRequests)
            {
                SandboxState state = StateOf(request.sandboxPath);
                RepositoryStandIn server = Server(request.workspace.repositoryUrl);
                lock (server)
                {
                    RepoWorkspace workspace = Workspace(server, request.workspace.workspaceItemId);
                    string componentItemId = request.componentItemId;
                    if (componentItemId == null)
                    {
                        componentItemId = workspace.AddComponent(server.CreateComponent(request.componentName, workspace.OwnerId, workspace.OwnerType)).ComponentId;
                    }
                    RepoWorkspaceComponent entry = Entry(workspace, componentItemId);
                    RepoChangeSet changeSet = CurrentChangeSet(server, workspace, entry);
                    SandboxWorkspace sandboxWorkspace = state.Activate(server.Url, workspace.ItemId);
                    if (!sandboxWorkspace.LoadedComponents.Contains(componentItemId))
                    {
                        sandboxWorkspace.LoadedComponents.Add(componentItemId);
                    }
                    foreach (string item in request.itemsToShare)
                    {
                        string path = item.Replace('\\', '/').Trim('/');
                        string full = state.FullPath(path);
                        string name = path.Substring(path.LastIndexOf('/') + 1);
                        string parentId = request.parentFolderItemId ?? entry.Root.ItemId;
                        if (!File.Exists(full) && !Directory.Exists(full))
                        {
                            throw new TeamRepositoryException(String.Format("{0} is not in the sandbox {1}.", path, state.Root));
                        }
                        if (state.ShareOf(path) != null || entry.GetChildren(parentId).Any(v => v.Name == name))
                        {
                            throw new TeamRepositoryException(String.Format("{0} is already shared.", path));
                        }
                        SandboxShare share = new SandboxShare() { Path = path, Workspace = sandboxWorkspace, ComponentItemId = componentItemId };
                        RepoVersionable root = new RepoVersionable() { ItemId = RepositoryStandIn.NewItemId(), Name = name, ParentId = parentId, IsFolder = Directory.Exists(full) };
                        server.CheckIn(entry, changeSet, root.ItemId, root, root.IsFolder ? null : File.ReadAllBytes(full));
                        share.RootItemId = root.ItemId;
                        state.Shares.Add(share);
                        state.Items[path] = new SandboxItem() { Path = path, Share = share, ItemId = root.ItemId, StateId = entry.Find(root.ItemId).StateId, IsFolder = root.IsFolder };
                        if (parms.checkInNewShareChildren)
                        {
                            state.CheckIn(server, entry, changeSet, state.FindLocalChanges(new[] { share }));
                        }
                        state.Refresh(new[] { path });
                    }
                }
            }
            return new ShareResultDTO();
        }

        public ShareDTO[] getShares(ParmsGetShares parms, IProgressMonitor monitor)
        {
            SandboxState state = StateOf(parms.sandboxPath);
            return state.Shares.Select(s => ToShareDTO(state, s)).ToArray();
        }

        public FindShareablesDTO getFindShareables(ParmsFindShareablesList parms, IProgressMonitor monitor)
        {
            List<SandboxState> states;
            lock (sandboxStates)
            {
                states = sandboxStates.Values.ToList();
            }
            List<FindShareableDTO> results = new List<FindShareableDTO>();
            foreach (ParmsFindShareablesList.ParmsFindShareable entry in parms.entries)
            {
                results.Add(new FindShareableDTO() {
                    Shareables = states.SelectMany(state => state.Items.Values
                        .Where(i => i.ItemId == entry.versionableItemId && i.Share.ComponentItemId == entry.componentItemId && i.Share.Workspace.WorkspaceItemId == entry.workspace.workspaceItemId)
                        .Select(i => new ShareableDTO() { SandboxPath = state.Root, RelativePath = ToPathDTO(i.Path) })).ToArray()
                });
            }
            return new FindShareablesDTO() { Results = results.ToArray() };
        }

        public SandboxPathsResultDTO getSandboxPaths(ParmsSandboxPaths parms, IProgressMonitor monitor)
        {
            List<ShareableDTO> paths = new List<ShareableDTO>();
            foreach (string path in parms.pathsToResolve)
            {
                string root = SandboxContaining(path, parms.includeNonRegisteredSandboxes);
                paths.Add(root == null ? null : new ShareableDTO() { SandboxPath = root, RelativePath = ToPathDTO(new SandboxState(root).RelativePath(path)) });
            }
            return new SandboxPathsResultDTO() { Paths = paths.ToArray() };
        }

        public ResourcesDTO getResourceProperties(ParmsResourceProperties parms, IProgressMonitor monitor)
        {
            List<ResourcePropertiesDTO> properties = new List<ResourcePropertiesDTO>();
            foreach (string path in parms.fullResourcePaths)
            {
                ResourcePropertiesDTO dto = new ResourcePropertiesDTO() { FullPath = ToPathDTO(Path.GetFullPath(path).Replace('\\', '/')) };
                string root = SandboxContaining(path, false);
                if (root != null)
                {
                    SandboxState state = StateOf(root);
                    string relative = state.RelativePath(path);
                    SandboxShare share = state.ShareOf(relative);
                    SandboxItem item;
                    state.Items.TryGetValue(relative, out item);
                    dto.Path = new ShareableDTO() { SandboxPath = state.Root, RelativePath = ToPathDTO(relative) };
                    dto.Shared = share != null;
                    dto.Ignored = IsIgnored(state, relative);
                    dto.Share = share == null ? null : ToShareDTO(state, share);
                    if (item != null)
                    {
                        dto.ItemId = item.ItemId;
                        dto.StateId = item.StateId;
                        dto.VersionableItemType = item.IsFolder ? "folder" : "file";
                        dto.MimeType = item.MimeType;
                    }
                }
                properties.Add(dto);
            }
            return new ResourcesDTO() { ResourceProperties = properties.ToArray() };
        }

        public ResourcePropertyChangeResultDTO postResourceProperties(ParmsResourcePropertyUpdates parms, IProgressMonitor monitor)
        {
            List<SandboxItem> items = new List<SandboxItem>();
            List<ShareableDTO> invalid = new List<ShareableDTO>();
            foreach (ParmsResourcePropertyChange change in parms.resourcePropertyChanges)
            {
                SandboxState state = StateOf(change.sandboxPath);
                string relative = Path.IsPathRooted(change.filePath) ? state.RelativePath(change.filePath) : change.filePath.Replace('\\', '/').Trim('/');
                SandboxItem item;
                if (relative == null || !state.Items.TryGetValue(relative, out item))
                {
                    throw new TeamRepositoryException(String.Format("{0} is not a loaded file of {1}.", change.filePath, change.sandboxPath));
                }
                if (change.mimeType != null && !MimeType.IsMatch(change.mimeType))
                {
                    invalid.Add(new ShareableDTO() { SandboxPath = state.Root, RelativePath = ToPathDTO(relative) });
                }
                items.Add(item);
            }
            if (invalid.Count > 0 && !"continue".Equals(parms.invalidMimeTypeDilemmaHandler.generalInstruction))
            {
                return new ResourcePropertyChangeResultDTO() { Cancelled = true };
            }
            for (int i = 0; i < items.Count; i++)
            {
                items[i].MimeType = parms.resourcePropertyChanges[i].mimeType ?? items[i].MimeType;
                items[i].LineDelimiter = parms.resourcePropertyChanges[i].lineDelimiter ?? items[i].LineDelimiter;
            }
            return new ResourcePropertyChangeResultDTO();
        }

        /// <summary>The registered sandbox holding the path (the innermost); with unregistered ones, any folder with the metadata folder.</summary>
        private static string SandboxContaining(string path, bool includeNonRegistered)
        {
            string full = Path.GetFullPath(path);
            List<string> registered;
            lock (running)
            {
                registered = running.Keys.Where(k => !IsNoCfa(k)).ToList();
            }
            string root = registered.Where(r => new SandboxState(r).RelativePath(full) != null).OrderByDescending(r => r.Length).FirstOrDefault();
            for (string folder = full; root == null && includeNonRegistered && folder != null; folder = Path.GetDirectoryName(folder))
            {
                if (Directory.Exists(Path.Combine(folder, METADATA_FOLDER)))
                {
                    root = folder;
                }
            }
            return root;
        }

        /// <summary>The workspace component's current change set, or a new current one when it has none active.</summary>
        private RepoChangeSet CurrentChangeSet(RepositoryStandIn server, RepoWorkspace workspace, RepoWorkspaceComponent entry)
        {
            RepoChangeSet current = server.FindChangeSet(entry.CurrentChangeSetId);
            if (current != null && !current.Complete && entry.History.Contains(current.ItemId))
            {
                return current;
            }
            return server.CreateChangeSet(workspace, entry.ComponentId, AuthorId(server), null, true);
        }

        /// <summary>The contributor logged in to the repository through this daemon (null when nobody is).</summary>
        private string AuthorId(RepositoryStandIn server)
        {
            string userId;
            lock (loggedIn)
            {
                loggedIn.TryGetValue(server.Url, out userId);
            }
            RepoContributor contributor = userId == null ? null : server.FindContributorByUserId(userId);
            return contributor == null ? null : contributor.ItemId;
        }
    }
}
