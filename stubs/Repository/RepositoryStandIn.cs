// Stand-in for the Jazz repository server (the in-memory Jazz repository server: one per repository URL, shared by the SDK client stand-ins and the daemon stand-in).
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.ibm.team.repository.service {

    /// <summary>
    /// The in-memory repository of one repository URL: project areas, team areas, contributors,
    /// components and workspaces/streams (with their components, versionables and flow targets).
    /// The collections are public and plain; lock the stand-in object while changing them.
    /// </summary>
    public partial class RepositoryStandIn {
        public const string PROJECT_AREA = "ProjectArea";
        public const string TEAM_AREA = "TeamArea";
        public const string CONTRIBUTOR = "Contributor";

        private static readonly Dictionary<string, RepositoryStandIn> repositories =
            new Dictionary<string, RepositoryStandIn>(StringComparer.OrdinalIgnoreCase);

        public string Url { get; private set; }
        public string RepositoryId { get; private set; }

        public List<RepoProjectArea> ProjectAreas = new List<RepoProjectArea>();
        public List<RepoTeamArea> TeamAreas = new List<RepoTeamArea>();
        public List<RepoContributor> Contributors = new List<RepoContributor>();
        public List<RepoComponent> Components = new List<RepoComponent>();
        public List<RepoWorkspace> Workspaces = new List<RepoWorkspace>();

        /// <summary>
        /// The server side REST services of this repository: objects whose public methods are called by
        /// name and parameter types through ServiceInterfaceManager (see com.ibm.team.repository.service.rest).
        /// </summary>
        public List<object> Services = new List<object>();

        private RepositoryStandIn(string url) {
            Url = url;
            RepositoryId = NewItemId();
            Services.Add(new RepositoryContentService(this));
            Services.Add(new RepositoryWebContentService(this));
        }

        private static string Key(string url) {
            return url == null ? null : url.Trim().TrimEnd('/');
        }

        /// <summary>Creates the (empty) repository of the URL, replacing any previous one.</summary>
        public static RepositoryStandIn Create(string url) {
            if (string.IsNullOrEmpty(url)) {
                throw new ArgumentException("A repository needs a URL", "url");
            }
            var repository = new RepositoryStandIn(url);
            lock (repositories) {
                repositories[Key(url)] = repository;
            }
            return repository;
        }

        /// <summary>The repository of the URL, null when no repository has that URL.</summary>
        public static RepositoryStandIn Find(string url) {
            if (string.IsNullOrEmpty(url)) {
                return null;
            }
            lock (repositories) {
                RepositoryStandIn repository;
                return repositories.TryGetValue(Key(url), out repository) ? repository : null;
            }
        }

        /// <summary>The repository with that repository id, null when there is none.</summary>
        public static RepositoryStandIn FindById(string repositoryId) {
            lock (repositories) {
                return repositories.Values.FirstOrDefault(r => r.RepositoryId == repositoryId);
            }
        }

        public static void Remove(string url) {
            if (string.IsNullOrEmpty(url)) {
                return;
            }
            lock (repositories) {
                repositories.Remove(Key(url));
            }
        }

        public static string NewItemId() {
            return "_" + Guid.NewGuid().ToString("N");
        }

        #region Setting up and finding items

        public RepoProjectArea CreateProjectArea(string name) {
            var projectArea = new RepoProjectArea { ItemId = NewItemId(), Name = name };
            lock (this) {
                ProjectAreas.Add(projectArea);
            }
            return projectArea;
        }

        public RepoTeamArea CreateTeamArea(string projectAreaId, string name) {
            if (FindProjectArea(projectAreaId) == null) {
                throw new ArgumentException("No project area " + projectAreaId + " in " + Url);
            }
            var teamArea = new RepoTeamArea { ItemId = NewItemId(), Name = name, ProjectAreaId = projectAreaId };
            lock (this) {
                TeamAreas.Add(teamArea);
            }
            return teamArea;
        }

        public RepoContributor CreateContributor(string userId, string name) {
            var contributor = new RepoContributor { ItemId = NewItemId(), UserId = userId, Name = name ?? userId };
            lock (this) {
                Contributors.Add(contributor);
            }
            return contributor;
        }

        public RepoComponent CreateComponent(string name, string ownerId, string ownerType) {
            var component = new RepoComponent {
                ItemId = NewItemId(), Name = name, OwnerId = ownerId, OwnerType = ownerType, RootFolderId = NewItemId()
            };
            lock (this) {
                Components.Add(component);
            }
            return component;
        }

        /// <summary>Creates a workspace (owned by a contributor) or a stream (owned by a project or team area).</summary>
        public RepoWorkspace CreateWorkspace(string name, bool isStream, string ownerId, string ownerType) {
            var workspace = new RepoWorkspace {
                ItemId = NewItemId(), Name = name, IsStream = isStream, OwnerId = ownerId, OwnerType = ownerType,
                ReadScope = isStream ? "public" : "private"
            };
            lock (this) {
                Workspaces.Add(workspace);
            }
            return workspace;
        }

        public RepoProjectArea FindProjectArea(string itemId) {
            lock (this) {
                return ProjectAreas.FirstOrDefault(p => p.ItemId == itemId);
            }
        }

        public RepoTeamArea FindTeamArea(string itemId) {
            lock (this) {
                return TeamAreas.FirstOrDefault(t => t.ItemId == itemId);
            }
        }

        public RepoContributor FindContributor(string itemId) {
            lock (this) {
                return Contributors.FirstOrDefault(c => c.ItemId == itemId);
            }
        }

        public RepoContributor FindContributorByUserId(string userId) {
            lock (this) {
                return Contributors.FirstOrDefault(c => string.Equals(c.UserId, userId, StringComparison.OrdinalIgnoreCase));
            }
        }

        public RepoComponent FindComponent(string itemId) {
            lock (this) {
                return Components.FirstOrDefault(c => c.ItemId == itemId);
            }
        }

        public RepoWorkspace FindWorkspace(string itemId) {
            lock (this) {
                return Workspaces.FirstOrDefault(w => w.ItemId == itemId);
            }
        }

        /// <summary>The project area that owns a project area or team area id (null when neither).</summary>
        public RepoProjectArea FindOwningProjectArea(string processAreaId) {
            RepoProjectArea projectArea = FindProjectArea(processAreaId);
            if (projectArea != null) {
                return projectArea;
            }
            RepoTeamArea teamArea = FindTeamArea(processAreaId);
            return teamArea == null ? null : FindProjectArea(teamArea.ProjectAreaId);
        }

        #endregion
    }

    public class RepoProjectArea {
        public string ItemId;
        public string Name;
        public bool Archived;
    }

    public class RepoTeamArea {
        public string ItemId;
        public string Name;
        public string ProjectAreaId;
    }

    public class RepoContributor {
        public string ItemId;
        public string UserId;
        public string Name;
    }

    public partial class RepoComponent {
        public string ItemId;
        public string Name;
        /// <summary>Item id of the owning contributor, project area or team area.</summary>
        public string OwnerId;
        /// <summary>RepositoryStandIn.CONTRIBUTOR, PROJECT_AREA or TEAM_AREA.</summary>
        public string OwnerType;
        public string RootFolderId;
        public string ReadScope = "public";
        public string ReadScopeDefersToId;
    }

    /// <summary>A workspace or (IsStream) a stream.</summary>
    public partial class RepoWorkspace {
        public string ItemId;
        public string Name;
        public string Description;
        public bool IsStream;
        public string OwnerId;
        public string OwnerType;
        public string ReadScope;
        public string ReadScopeDefersToId;
        public List<RepoWorkspaceComponent> Components = new List<RepoWorkspaceComponent>();
        public List<RepoFlowTarget> FlowTargets = new List<RepoFlowTarget>();
        /// <summary>Item id of the default flow target workspace (null when none).</summary>
        public string DefaultFlowTargetId;
        /// <summary>Item id of the current flow target workspace (null when none).</summary>
        public string CurrentFlowTargetId;
        /// <summary>Item ids of the components removed from the workspace.</summary>
        public List<string> RemovedComponentIds = new List<string>();

        public RepoWorkspaceComponent FindComponent(string componentId) {
            return Components.FirstOrDefault(c => c.ComponentId == componentId);
        }

        /// <summary>Adds a component to the workspace's configuration, with an empty root folder.</summary>
        public RepoWorkspaceComponent AddComponent(RepoComponent component) {
            RepoWorkspaceComponent entry = FindComponent(component.ItemId);
            if (entry == null) {
                entry = new RepoWorkspaceComponent { ComponentId = component.ItemId };
                entry.Versionables.Add(new RepoVersionable {
                    ItemId = component.RootFolderId, StateId = RepositoryStandIn.NewItemId(), Name = string.Empty, IsFolder = true
                });
                Components.Add(entry);
            }
            return entry;
        }
    }

    /// <summary>A component as configured in one workspace: its files and folders there.</summary>
    public partial class RepoWorkspaceComponent {
        public string ComponentId;
        /// <summary>Item id of the baseline the component was last replaced with (null when none).</summary>
        public string BaselineId;
        public List<RepoVersionable> Versionables = new List<RepoVersionable>();

        public RepoVersionable Root {
            get { return Versionables.FirstOrDefault(v => v.ParentId == null); }
        }

        public List<RepoVersionable> GetChildren(string folderId) {
            return Versionables.Where(v => v.ParentId == folderId).ToList();
        }

        /// <summary>The versionable at a component relative path ("/" or "" is the root folder); null when none.</summary>
        public RepoVersionable FindByPath(string path) {
            RepoVersionable current = Root;
            foreach (string segment in SplitPath(path)) {
                if (current == null) {
                    return null;
                }
                string parentId = current.ItemId;
                current = Versionables.FirstOrDefault(v => v.ParentId == parentId && v.Name == segment);
            }
            return current;
        }

        /// <summary>Adds a file or folder at a component relative path, creating missing parent folders.</summary>
        public RepoVersionable AddVersionable(string path, bool isFolder) {
            string[] segments = SplitPath(path);
            if (segments.Length == 0) {
                throw new ArgumentException("A versionable needs a name", "path");
            }
            RepoVersionable parent = Root;
            for (int i = 0; i < segments.Length; i++) {
                bool last = i == segments.Length - 1;
                string parentId = parent.ItemId;
                RepoVersionable child = Versionables.FirstOrDefault(v => v.ParentId == parentId && v.Name == segments[i]);
                if (child == null) {
                    child = new RepoVersionable {
                        ItemId = RepositoryStandIn.NewItemId(), StateId = RepositoryStandIn.NewItemId(),
                        Name = segments[i], ParentId = parentId, IsFolder = !last || isFolder
                    };
                    Versionables.Add(child);
                }
                parent = child;
            }
            return parent;
        }

        private static string[] SplitPath(string path) {
            return (path ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    /// <summary>A file or folder of a component in a workspace.</summary>
    public partial class RepoVersionable {
        public string ItemId;
        public string StateId;
        public string Name;
        /// <summary>Item id of the parent folder; null for the component's root folder.</summary>
        public string ParentId;
        public bool IsFolder;
    }

    public class RepoFlowTarget {
        public string WorkspaceItemId;
        public string RepositoryUrl;
        /// <summary>Components the flow is limited to; empty means all components.</summary>
        public List<string> ScopedComponentItemIds = new List<string>();
    }
}
