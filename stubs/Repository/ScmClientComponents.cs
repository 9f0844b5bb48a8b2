// Stand-in for the Jazz SDK's com.ibm.team.scm.client (the SCM client: the components owned by a contributor or a project area).
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.process.common;
using com.ibm.team.repository;
using com.ibm.team.repository.common;
using com.ibm.team.repository.service;
using com.ibm.team.scm.common;

namespace com.ibm.team.scm.client {

    public partial class ScmClient {
        /// <summary>The components the contributor owns.</summary>
        public List<ComponentWorkingCopy> GetComponentsForContributor(ITeamRepository repository, Contributor contributor, IProgressMonitor monitor) {
            RepositoryStandIn server = Server(repository);
            if (contributor == null) {
                return new List<ComponentWorkingCopy>();
            }
            lock (server) {
                return server.Components.Where(c => c.OwnerId == contributor.ItemId).Select(c => ToComponentWorkingCopy(repository, c)).ToList();
            }
        }

        /// <summary>The components owned by the project area or by one of its team areas.</summary>
        public List<ComponentWorkingCopy> GetComponentsForProjectArea(ITeamRepository repository, ProjectAreaWorkingCopy projectArea, IProgressMonitor monitor) {
            RepositoryStandIn server = Server(repository);
            string projectAreaId = projectArea.DTO.ItemId;
            lock (server) {
                return server.Components
                    .Where(c => c.OwnerId != null && c.OwnerType != RepositoryStandIn.CONTRIBUTOR)
                    .Where(c => {
                        RepoProjectArea owner = server.FindOwningProjectArea(c.OwnerId);
                        return owner != null && owner.ItemId == projectAreaId;
                    })
                    .Select(c => ToComponentWorkingCopy(repository, c)).ToList();
            }
        }

        private static ComponentWorkingCopy ToComponentWorkingCopy(ITeamRepository repository, RepoComponent component) {
            return new ComponentWorkingCopy(component.ItemId, component.Name, null, repository, component.OwnerId, 0, null,
                new SourceArtifactVisibility(component.ReadScope, component.ReadScopeDefersToId));
        }
    }
}
