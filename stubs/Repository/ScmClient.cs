// Stand-in for the Jazz SDK's com.ibm.team.scm.client (the SCM client: workspaces, streams, components and versionables read from the repository).
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.process.common;
using com.ibm.team.repository;
using com.ibm.team.repository.common;
using com.ibm.team.repository.service;
using com.ibm.team.scm.common;
using com.ibm.team.scm.dto;
using com.ibm.team.scm.rest.dto;
using com.ibm.team.scm.rich.rest.dto;

namespace com.ibm.team.scm.client {

    /// <summary>Reads the SCM items from the repository stand-in of the repository's URL.</summary>
    public partial class ScmClient {
        /// <summary>The owner type of a stream owned by a project area.</summary>
        public const string PROJECT_AREA = RepositoryStandIn.PROJECT_AREA;

        private static readonly ScmClient instance = new ScmClient();

        public static ScmClient DefaultInstance {
            get { return instance; }
        }

        /// <summary>The check-in options; by default check-ins are atomic.</summary>
        public ICheckinOptions CheckinOptions { get; set; } = new CheckinOptions();

        /// <summary>The workspace or stream with that id, null when the repository has none.</summary>
        public WorkspaceDTO GetWorkspace(ITeamRepository repository, string workspaceItemId, IProgressMonitor monitor) {
            RepositoryStandIn server = Server(repository);
            lock (server) {
                RepoWorkspace workspace = server.FindWorkspace(workspaceItemId);
                return workspace == null ? null : new WorkspaceDTO { Workspace = ToWorkspace(workspace) };
            }
        }

        /// <summary>The workspaces (not streams) owned by the user of the repository's connection.</summary>
        public Workspace[] GetCurrentContributorWorkspaces(ITeamRepository repository, IProgressMonitor monitor) {
            RepositoryStandIn server = Server(repository);
            RepoContributor contributor = server.FindContributorByUserId(repository.ConnectionInfo.UserName);
            if (contributor == null) {
                return new Workspace[0];
            }
            lock (server) {
                return server.Workspaces.Where(w => !w.IsStream && w.OwnerId == contributor.ItemId).Select(ToWorkspace).ToArray();
            }
        }

        /// <summary>The streams owned by the project area or by one of its team areas.</summary>
        public Workspace[] GetStreamsForProjectArea(ProjectAreaWorkingCopy projectArea, IProgressMonitor monitor) {
            RepositoryStandIn server = Server(projectArea.Parent);
            string projectAreaId = projectArea.DTO.ItemId;
            lock (server) {
                return server.Workspaces
                    .Where(w => w.IsStream && w.OwnerId != null)
                    .Where(w => {
                        RepoProjectArea owner = server.FindOwningProjectArea(w.OwnerId);
                        return owner != null && owner.ItemId == projectAreaId;
                    })
                    .Select(ToWorkspace).ToArray();
            }
        }

        /// <summary>The project areas with those ids (ids the repository does not have are left out).</summary>
        public ScmProcessAreaResult GetProjectAreaDetails(ITeamRepository repository, List<string> projectAreaIds, IProgressMonitor monitor) {
            RepositoryStandIn server = Server(repository);
            var areas = new List<ScmProcessArea>();
            foreach (string id in projectAreaIds) {
                RepoProjectArea projectArea = server.FindProjectArea(id);
                if (projectArea != null) {
                    areas.Add(new ScmProcessArea { ItemId = projectArea.ItemId, Name = projectArea.Name, ProjectAreaId = projectArea.ItemId });
                }
            }
            return new ScmProcessAreaResult { ProcessAreas = areas.ToArray() };
        }

        /// <summary>The team areas with those ids (ids the repository does not have are left out).</summary>
        public ScmProcessAreaResult GetTeamAreaDetails(ITeamRepository repository, List<string> teamAreaIds, IProgressMonitor monitor) {
            RepositoryStandIn server = Server(repository);
            var areas = new List<ScmProcessArea>();
            foreach (string id in teamAreaIds) {
                RepoTeamArea teamArea = server.FindTeamArea(id);
                if (teamArea != null) {
                    areas.Add(new ScmProcessArea { ItemId = teamArea.ItemId, Name = teamArea.Name, ProjectAreaId = teamArea.ProjectAreaId });
                }
            }
            return new ScmProcessAreaResult { ProcessAreas = areas.ToArray() };
        }

        public Component[] GetComponentsByWorkspace(ITeamRepository repository, string workspaceItemId, IProgressMonitor monitor) {
            RepositoryStandIn server = Server(repository);
            lock (server) {
                RepoWorkspace workspace = FindWorkspace(server, workspaceItemId);
                return workspace.Components.Select(c => ToComponent(server, c.ComponentId)).Where(c => c != null).ToArray();
            }
        }

        /// <summary>The component of the workspace with that id, null when the workspace does not have it.</summary>
        public Component GetComponentByIdFromWorkspace(ITeamRepository repository, string workspaceItemId, string componentItemId, IProgressMonitor monitor) {
            RepositoryStandIn server = Server(repository);
            lock (server) {
                RepoWorkspace workspace = FindWorkspace(server, workspaceItemId);
                return workspace.FindComponent(componentItemId) == null ? null : ToComponent(server, componentItemId);
            }
        }

        /// <summary>The file or folder at a component relative path in the workspace, with its children; null when there is none.</summary>
        public VersionableDTO GetVersionableForPath(ITeamRepository repository, string workspaceItemId, string componentItemId, string path, IProgressMonitor monitor) {
            RepositoryStandIn server = Server(repository);
            lock (server) {
                RepoWorkspaceComponent component = FindWorkspaceComponent(server, workspaceItemId, componentItemId);
                RepoVersionable versionable = component.FindByPath(path);
                if (versionable == null) {
                    return null;
                }
                return new VersionableDTO {
                    Children = component.GetChildren(versionable.ItemId).Select(ToVersionable).ToArray()
                };
            }
        }

        /// <summary>For each component of the workspace, the entries of its root folder.</summary>
        public ComponentizedFolderEntryReport[] GetBatchChildEntriesForRoot(ITeamRepository repository, string workspaceItemId, IProgressMonitor monitor) {
            RepositoryStandIn server = Server(repository);
            lock (server) {
                RepoWorkspace workspace = FindWorkspace(server, workspaceItemId);
                var reports = new List<ComponentizedFolderEntryReport>();
                foreach (RepoWorkspaceComponent entry in workspace.Components) {
                    RepoVersionable root = entry.Root;
                    FolderEntry[] entries = root == null ? new FolderEntry[0]
                        : entry.GetChildren(root.ItemId).Select(v => new FolderEntry { Value = ToVersionable(v) }).ToArray();
                    reports.Add(new ComponentizedFolderEntryReport {
                        Component = ToComponent(server, entry.ComponentId),
                        Report = new FolderEntryReport { Entries = entries }
                    });
                }
                return reports.ToArray();
            }
        }

        internal static RepositoryStandIn Server(ITeamRepository repository) {
            RepositoryStandIn server = RepositoryStandIn.Find(repository.ConnectionInfo.RepositoryURI);
            if (server == null) {
                throw new TeamRepositoryException(String.Format("No repository is at {0}.", repository.ConnectionInfo.RepositoryURI));
            }
            return server;
        }

        private static RepoWorkspace FindWorkspace(RepositoryStandIn server, string workspaceItemId) {
            RepoWorkspace workspace = server.FindWorkspace(workspaceItemId);
            if (workspace == null) {
                throw new TeamRepositoryException(String.Format("The workspace {0} is not in the repository {1}.", workspaceItemId, server.Url));
            }
            return workspace;
        }

        private static RepoWorkspaceComponent FindWorkspaceComponent(RepositoryStandIn server, string workspaceItemId, string componentItemId) {
            RepoWorkspaceComponent component = FindWorkspace(server, workspaceItemId).FindComponent(componentItemId);
            if (component == null) {
                throw new TeamRepositoryException(String.Format("The workspace {0} has no component {1}.", workspaceItemId, componentItemId));
            }
            return component;
        }

        private static Workspace ToWorkspace(RepoWorkspace workspace) {
            return new Workspace {
                ItemId = workspace.ItemId,
                Name = workspace.Name,
                Description = workspace.Description,
                Stream = workspace.IsStream,
                Owner = workspace.OwnerId == null ? null : new ItemHandle { ItemId = workspace.OwnerId, ItemType = workspace.OwnerType }
            };
        }

        private static Component ToComponent(RepositoryStandIn server, string componentItemId) {
            RepoComponent component = server.FindComponent(componentItemId);
            if (component == null) {
                return null;
            }
            return new Component {
                ItemId = component.ItemId,
                Name = component.Name,
                RootFolder = new FolderHandle { ItemId = component.RootFolderId }
            };
        }

        private static Versionable ToVersionable(RepoVersionable versionable) {
            return new Versionable {
                ItemId = versionable.ItemId, Name = versionable.Name
            };
        }
    }
}
