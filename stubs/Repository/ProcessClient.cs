// Stand-in for the Jazz SDK's com.ibm.team.process.client.internalimpl (the process client: project and team areas of a repository).
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.process.common;
using com.ibm.team.repository.common;
using com.ibm.team.repository.service;

namespace com.ibm.team.process.client.internalimpl {

    /// <summary>Reads the process areas from the repository stand-in of the repository's URL.</summary>
    public partial class ProcessClient {
        private static readonly ProcessClient instance = new ProcessClient();

        public static ProcessClient DefaultInstance {
            get { return instance; }
        }

        /// <summary>
        /// The monitor is ignored in this stub, while the Jazz client reports progress through it
        /// and stops when it is cancelled.
        /// </summary>
        public ProjectAreaWorkingCopy GetProjectAreaByUUID(ITeamRepository repository, string projectAreaId, IProgressMonitor monitor) {
            RepositoryStandIn server = com.ibm.team.scm.client.ScmClient.Server(repository);
            RepoProjectArea projectArea = server.FindProjectArea(projectAreaId);
            if (projectArea == null) {
                throw new com.ibm.team.repository.TeamRepositoryException(String.Format("The project area {0} is not in the repository {1}.",
                    projectAreaId, repository.ConnectionInfo.RepositoryURI));
            }
            return new ProjectAreaWorkingCopy {
                Parent = repository,
                DTO = new RepoItemDTO { ItemId = projectArea.ItemId, Name = projectArea.Name },
                State = projectArea.Archived ? ProjectAreaState.ARCHIVED : ProjectAreaState.STARTED
            };
        }

        public List<TeamAreaWorkingCopy> GetTeamAreasForProjectArea(ProjectAreaWorkingCopy projectArea, IProgressMonitor monitor) {
            RepositoryStandIn server = com.ibm.team.scm.client.ScmClient.Server(projectArea.Parent);
            string projectAreaId = projectArea.DTO.ItemId;
            lock (server) {
                return server.TeamAreas
                    .Where(t => t.ProjectAreaId == projectAreaId)
                    .Select(t => new TeamAreaWorkingCopy { ItemId = t.ItemId, Name = t.Name, ProjectArea = projectArea })
                    .ToList();
            }
        }
    }
}
