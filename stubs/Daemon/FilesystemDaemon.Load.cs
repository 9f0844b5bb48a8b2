// The stand-in filesystem daemon: load handlers (activate, evaluate and load, load files, load rules, unload, deactivate, verify in sync).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        /// <summary>A versionable to load as a share at a sandbox relative path.</summary>
        private class LoadTarget
        {
            public SandboxState State;
            public ParmsWorkspace Workspace;
            public string ComponentItemId;
            public RepoVersionable Versionable;
            public string Path;
        }

        public void postActivate(ParmsActivate parms, IProgressMonitor monitor)
        {
            foreach (ParmsWorkspace workspace in parms.workspaces)
            {
                Workspace(Server(workspace.repositoryUrl), workspace.workspaceItemId);
                State.Activate(workspace.repositoryUrl, workspace.workspaceItemId);
            }
        }

        public void postDeactivate(ParmsDeactivate parms, IProgressMonitor monitor)
        {
            SandboxState state = State;
            foreach (ParmsWorkspace parmsWorkspace in parms.workspaces)
            {
                SandboxWorkspace workspace = state.FindWorkspace(parmsWorkspace.repositoryUrl, parmsWorkspace.workspaceItemId);
                if (workspace != null)
                {
                    state.Shares.Where(s => s.Workspace == workspace).ToList().ForEach(s => state.Unload(s, false));
                    state.Workspaces.Remove(workspace);
                }
            }
        }

        public LoadEvaluationDTO getLoadCFA(ParmsLoad parms, IProgressMonitor monitor)
        {
            List<ShareDTO> shares = new List<ShareDTO>();
            foreach (LoadTarget target in LoadTargets(parms, new List<ParmsWorkspaceComponent>()))
            {
                SandboxWorkspace workspace = new SandboxWorkspace() { RepositoryUrl = target.Workspace.repositoryUrl, WorkspaceItemId = target.Workspace.workspaceItemId };
                shares.Add(ToShareDTO(target.State, NewShare(target, workspace)));
            }
            return new LoadEvaluationDTO() { SharesToLoad = shares.ToArray() };
        }

        public LoadResultDTO postLoadCFA(ParmsLoad parms, IProgressMonitor monitor)
        {
            List<ParmsWorkspaceComponent> components = new List<ParmsWorkspaceComponent>();
            List<LoadTarget> targets = LoadTargets(parms, components);
            foreach (ParmsWorkspaceComponent component in components)
            {
                SandboxWorkspace workspace = State.Activate(component.workspace.repositoryUrl, component.workspace.workspaceItemId);
                if (!workspace.LoadedComponents.Contains(component.componentItemId))
                {
                    workspace.LoadedComponents.Add(component.componentItemId);
                }
            }
            foreach (LoadTarget target in targets)
            {
                RepositoryStandIn server = Server(target.Workspace.repositoryUrl);
                SandboxShare share = target.State.Shares.FirstOrDefault(s => s.Path == target.Path);
                if (share != null)
                {
                    target.State.Unload(share, false);
                }
                share = NewShare(target, target.State.Activate(target.Workspace.repositoryUrl, target.Workspace.workspaceItemId));
                target.State.Shares.Add(share);
                lock (server)
                {
                    target.State.Load(server, Entry(Workspace(server, target.Workspace.workspaceItemId), target.ComponentItemId), target.Versionable, target.Path, share);
                }
            }
            return new LoadResultDTO();
        }

        public LoadFileOperationResultDTO postLoadFiles(ParmsLoadFiles parms, IProgressMonitor monitor)
        {
            SandboxState state = State;
            RepositoryStandIn server = Server(parms.repositoryUrl);
            List<LoadFileResultDTO> results = new List<LoadFileResultDTO>();
            foreach (ParmsLoadFileRequest request in parms.toLoad)
            {
                SandboxItem item = state.Items.Values.FirstOrDefault(i => i.ItemId == request.versionableItemId && i.Share.ComponentItemId == request.componentItemId);
                byte[] content = server.GetContent(request.versionableItemStateId);
                StatusDTO status = new StatusDTO() { Severity = 0, Message = String.Empty };
                if (item == null)
                {
                    status = new StatusDTO() { Severity = 4, Message = String.Format("The file {0} is not loaded in {1}.", request.versionableItemId, state.Root) };
                }
                else if (content == null)
                {
                    status = new StatusDTO() { Severity = 4, Message = String.Format("The repository has no content for the state {0}.", request.versionableItemStateId) };
                }
                else
                {
                    File.WriteAllBytes(state.FullPath(item.Path), content);
                    item.StateId = request.versionableItemStateId;
                    state.LocalChanges.RemoveAll(c => c.Path == item.Path);
                }
                results.Add(new LoadFileResultDTO() { FailureStatus = status });
            }
            return new LoadFileOperationResultDTO() { FileResults = results.ToArray() };
        }

        public SandboxLoadRulesResultDTO getSandboxLoadRules(ParmsSandboxLoadRules parms, IProgressMonitor monitor)
        {
            SandboxState state = StateOf(parms.sandboxPath);
            List<SandboxLoadRuleDTO> rules = new List<SandboxLoadRuleDTO>();
            foreach (SandboxWorkspace workspace in state.Workspaces)
            {
                if (parms.workspace != null && workspace.WorkspaceItemId != parms.workspace.workspaceItemId)
                {
                    continue;
                }
                XNamespace scm = "http://com.ibm.team.scm";
                XElement root = new XElement(scm + "sourceControlLoadRule", new XAttribute("version", "1"), new XAttribute(XNamespace.Xmlns + "scm", scm.NamespaceName));
                RepositoryStandIn server = Server(workspace.RepositoryUrl);
                foreach (SandboxShare share in state.Shares.Where(s => s.Workspace == workspace))
                {
                    RepoWorkspaceComponent entry = Entry(Workspace(server, workspace.WorkspaceItemId), share.ComponentItemId);
                    int slash = share.Path.LastIndexOf('/');
                    XElement rule = new XElement("loadRule",
                        new XElement("component", new XAttribute("itemId", share.ComponentItemId)),
                        new XElement("item", new XAttribute("repositoryPath", "/" + entry.PathOf(entry.Find(share.RootItemId)))));
                    if (slash > 0)
                    {
                        rule.Add(new XElement("sandboxRelativePath", new XAttribute("pathPrefix", share.Path.Substring(0, slash))));
                    }
                    root.Add(rule);
                }
                rules.Add(new SandboxLoadRuleDTO() { LoadRule = root.ToString() });
            }
            return new SandboxLoadRulesResultDTO() { LoadRules = rules.ToArray() };
        }

        public UnLoadResultDTO postUnloadCFA(ParmsUnload parms, IProgressMonitor monitor)
        {
            SandboxState state = State;
            foreach (ParmsWorkspaceComponent request in parms.unloadRequests ?? new ParmsWorkspaceComponent[0])
            {
                SandboxWorkspace workspace = state.FindWorkspace(request.workspace.repositoryUrl, request.workspace.workspaceItemId);
                if (workspace != null)
                {
                    state.Shares.Where(s => s.Workspace == workspace && s.ComponentItemId == request.componentItemId).ToList().ForEach(s => state.Unload(s, parms.deleteContent));
                    workspace.LoadedComponents.Remove(request.componentItemId);
                }
            }
            foreach (ParmsPath path in parms.fullSharePaths ?? new ParmsPath[0])
            {
                SandboxState pathState = StateOf(path.sandboxPath);
                SandboxShare share = pathState.Shares.FirstOrDefault(s => s.Path == (path.relativePath ?? String.Empty).Trim('/'));
                if (share == null)
                {
                    throw new TeamRepositoryException(String.Format("{0} is not a share root of {1}.", path.relativePath, path.sandboxPath));
                }
                pathState.Unload(share, parms.deleteContent);
                if (!pathState.Shares.Any(s => s.Workspace == share.Workspace && s.ComponentItemId == share.ComponentItemId))
                {
                    share.Workspace.LoadedComponents.Remove(share.ComponentItemId);
                }
            }
            return new UnLoadResultDTO();
        }

        public VerifyInSyncResultDTO getVerifyInSync(ParmsVerifyInSync parms, IProgressMonitor monitor)
        {
            SandboxState state = State;
            RepositoryStandIn server = Server(parms.workspace.repositoryUrl);
            List<ShareDTO> outOfSync = new List<ShareDTO>();
            lock (server)
            {
                RepoWorkspace workspace = Workspace(server, parms.workspace.workspaceItemId);
                foreach (SandboxShare share in state.Shares.Where(s => s.Workspace.WorkspaceItemId == workspace.ItemId).ToList())
                {
                    if (parms.componentItemIds != null && !parms.componentItemIds.Contains(share.ComponentItemId))
                    {
                        continue;
                    }
                    RepoWorkspaceComponent entry = workspace.FindComponent(share.ComponentItemId);
                    RepoVersionable root = entry == null ? null : entry.Find(share.RootItemId);
                    var inRepository = new HashSet<string>(root == null ? new string[0] : Subtree(entry, root).Select(v => v.ItemId + "@" + v.StateId));
                    var loaded = new HashSet<string>(state.Items.Values.Where(i => i.Share == share).Select(i => i.ItemId + "@" + i.StateId));
                    if (inRepository.SetEquals(loaded))
                    {
                        continue;
                    }
                    outOfSync.Add(ToShareDTO(state, share));
                    bool pending = state.FindLocalChanges(new[] { share }).Count > 0;
                    string instruction = pending ? parms.outOfSyncInstructions.outOfSyncWithPendingChanges : parms.outOfSyncInstructions.outOfSyncNoPendingChanges;
                    if ("load".Equals(instruction) && (root != null || parms.outOfSyncInstructions.deleteRemovedShares))
                    {
                        Reload(state, server, entry, root, share);
                    }
                }
            }
            return new VerifyInSyncResultDTO() { OutOfSyncShares = outOfSync.ToArray() };
        }

        /// <summary>Loads a share again as the workspace now has it; files the workspace no longer has go from disk.</summary>
        private static void Reload(SandboxState state, RepositoryStandIn server, RepoWorkspaceComponent entry, RepoVersionable root, SandboxShare share)
        {
            List<string> previous = state.Items.Keys.Where(p => SandboxState.IsUnder(p, share.Path)).ToList();
            previous.ForEach(p => state.Items.Remove(p));
            if (root != null)
            {
                state.Load(server, entry, root, share.Path, share);
            }
            else
            {
                state.Shares.Remove(share);
            }
            foreach (string path in previous.Where(p => !state.Items.ContainsKey(p)).OrderByDescending(p => p, StringComparer.Ordinal))
            {
                string full = state.FullPath(path);
                if (File.Exists(full))
                {
                    File.Delete(full);
                }
                else if (Directory.Exists(full))
                {
                    Directory.Delete(full, true);
                }
            }
        }

        private static IEnumerable<RepoVersionable> Subtree(RepoWorkspaceComponent entry, RepoVersionable root)
        {
            return new[] { root }.Concat(entry.GetChildren(root.ItemId).SelectMany(c => Subtree(entry, c)));
        }

        /// <summary>What a load request loads; components asked for whole are added to <paramref name="components"/>.</summary>
        private List<LoadTarget> LoadTargets(ParmsLoad parms, List<ParmsWorkspaceComponent> components)
        {
            List<LoadTarget> targets = new List<LoadTarget>();
            foreach (ParmsWorkspaceComponent component in parms.componentsToLoad ?? new ParmsWorkspaceComponent[0])
            {
                components.Add(component);
                RepoWorkspaceComponent entry = Entry(Workspace(Server(component.workspace.repositoryUrl), component.workspace.workspaceItemId), component.componentItemId);
                foreach (RepoVersionable child in entry.GetChildren(entry.Root.ItemId))
                {
                    targets.Add(Target(State, component.workspace, component.componentItemId, child, null, null));
                }
            }
            foreach (ParmsLoadComponentVersionables load in parms.componentVersionablesToLoad ?? new ParmsLoadComponentVersionables[0])
            {
                components.Add(new ParmsWorkspaceComponent() { workspace = load.workspace, componentItemId = load.componentItemId });
                RepoWorkspaceComponent entry = Entry(Workspace(Server(load.workspace.repositoryUrl), load.workspace.workspaceItemId), load.componentItemId);
                foreach (string itemId in load.folderItemIds)
                {
                    targets.Add(Target(StateOf(load.sandboxPath ?? sandbox), load.workspace, load.componentItemId, Versionable(entry, itemId), null, null));
                }
            }
            foreach (ParmsLoadVersionable load in parms.versionablesToLoad ?? new ParmsLoadVersionable[0])
            {
                components.Add(new ParmsWorkspaceComponent() { workspace = load.workspace, componentItemId = load.componentItemId });
                RepoWorkspaceComponent entry = Entry(Workspace(Server(load.workspace.repositoryUrl), load.workspace.workspaceItemId), load.componentItemId);
                targets.Add(Target(StateOf(load.sandboxPath ?? sandbox), load.workspace, load.componentItemId, Versionable(entry, load.versionableItemId), load.relativeLoadPath, load.alternativeName));
            }
            if (parms.loadRule != null)
            {
                targets.AddRange(LoadRuleTargets(parms.loadRule, components));
            }
            return targets;
        }

        /// <summary>
        /// The targets of a load rule file (its contents, a local file or a file of a component): each loadRule element loads
        /// an item, each parentLoadRule element the children of a folder, optionally under a sandboxRelativePath pathPrefix.
        /// </summary>
        private List<LoadTarget> LoadRuleTargets(ParmsLoadRule loadRule, List<ParmsWorkspaceComponent> components)
        {
            RepositoryStandIn server = Server(loadRule.workspace.repositoryUrl);
            RepoWorkspace workspace = Workspace(server, loadRule.workspace.workspaceItemId);
            string contents = loadRule.loadRuleFileContents;
            if (contents == null && loadRule.loadRuleFileItemId != null)
            {
                RepoVersionable file = Versionable(Entry(workspace, loadRule.componentItemId), loadRule.loadRuleFileItemId);
                contents = System.Text.Encoding.UTF8.GetString(server.GetContent(file.StateId) ?? new byte[0]);
            }
            else if (contents == null)
            {
                contents = File.ReadAllText(loadRule.loadRuleFile);
            }
            XElement root;
            try
            {
                root = XElement.Parse(contents);
            }
            catch (System.Xml.XmlException e)
            {
                throw new TeamRepositoryException("The load rule file is not valid: " + e.Message);
            }
            SandboxState state = StateOf(loadRule.sandboxPath ?? sandbox);
            List<LoadTarget> targets = new List<LoadTarget>();
            foreach (XElement rule in root.Elements().Where(e => e.Name.LocalName == "loadRule" || e.Name.LocalName == "parentLoadRule"))
            {
                XElement component = rule.Element("component");
                string componentId = (string)component.Attribute("itemId");
                if (componentId == null)
                {
                    RepoComponent named = workspace.Components.Select(c => server.FindComponent(c.ComponentId)).FirstOrDefault(c => c != null && c.Name == (string)component.Attribute("name"));
                    componentId = named == null ? (string)component.Attribute("name") : named.ItemId;
                }
                RepoWorkspaceComponent entry = Entry(workspace, componentId);
                XElement item = rule.Element("item") ?? rule.Element("parentFolder");
                RepoVersionable versionable = item.Attribute("itemId") != null ? Versionable(entry, (string)item.Attribute("itemId")) : entry.FindByPath((string)item.Attribute("repositoryPath"));
                if (versionable == null)
                {
                    throw new TeamRepositoryException(String.Format("The load rule names {0}, which the component does not have.", item));
                }
                XElement prefix = rule.Element("sandboxRelativePath");
                string pathPrefix = prefix == null ? null : (string)prefix.Attribute("pathPrefix");
                components.Add(new ParmsWorkspaceComponent() { workspace = loadRule.workspace, componentItemId = componentId });
                IEnumerable<RepoVersionable> toLoad = rule.Name.LocalName == "loadRule" ? new[] { versionable } : entry.GetChildren(versionable.ItemId).AsEnumerable();
                targets.AddRange(toLoad.Select(v => Target(state, loadRule.workspace, componentId, v, pathPrefix, null)));
            }
            return targets;
        }

        private static LoadTarget Target(SandboxState state, ParmsWorkspace workspace, string componentItemId, RepoVersionable versionable, string relativePath, string alternativeName)
        {
            string name = alternativeName ?? versionable.Name;
            string folder = (relativePath ?? String.Empty).Replace('\\', '/').Trim('/');
            return new LoadTarget() { State = state, Workspace = workspace, ComponentItemId = componentItemId, Versionable = versionable, Path = folder.Length == 0 ? name : folder + "/" + name };
        }

        private static RepoVersionable Versionable(RepoWorkspaceComponent entry, string itemId)
        {
            RepoVersionable versionable = entry.Find(itemId);
            if (versionable == null)
            {
                throw new TeamRepositoryException(String.Format("The component {0} has no versionable {1}.", entry.ComponentId, itemId));
            }
            return versionable;
        }

        private static SandboxShare NewShare(LoadTarget target, SandboxWorkspace workspace)
        {
            return new SandboxShare() { Path = target.Path, Workspace = workspace, ComponentItemId = target.ComponentItemId, RootItemId = target.Versionable.ItemId };
        }

        internal static PathDTO ToPathDTO(string path)
        {
            return new PathDTO() { Segments = (path ?? String.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries) };
        }

        internal static ShareDTO ToShareDTO(SandboxState state, SandboxShare share)
        {
            RepositoryStandIn server = Server(share.Workspace.RepositoryUrl);
            RepoWorkspace workspace = server.FindWorkspace(share.Workspace.WorkspaceItemId);
            RepoWorkspaceComponent entry = workspace == null ? null : workspace.FindComponent(share.ComponentItemId);
            RepoVersionable root = entry == null ? null : entry.Find(share.RootItemId);
            RepoComponent component = server.FindComponent(share.ComponentItemId);
            return new ShareDTO() {
                SandboxPath = state.Root, Path = ToPathDTO(share.Path), RepositoryId = server.RepositoryId,
                ContextItemId = share.Workspace.WorkspaceItemId, ContextName = workspace == null ? null : workspace.Name,
                IsWorkspaceContext = workspace != null && !workspace.IsStream, ComponentItemId = share.ComponentItemId,
                ComponentName = component == null ? null : component.Name, RootVersionableItemId = share.RootItemId,
                IsLoadedWithAnotherName = root != null && root.Name != share.Path.Substring(share.Path.LastIndexOf('/') + 1)
            };
        }
    }
}
