// Stand-in for the Jazz SDK's com.ibm.team.process.ProcessFactory and com.ibm.team.process.client.IProcessClient (the project areas the client is connected to).
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.process.client;
using com.ibm.team.process.client.internalimpl;
using com.ibm.team.process.common;
using com.ibm.team.repository.client;
using com.ibm.team.repository.common;
using com.ibm.team.repository.service;

namespace com.ibm.team.process {

    public static class ProcessFactory {
        public static IProcessClient GetProcessClient() {
            return ProcessClient.DefaultInstance;
        }
    }
}

namespace com.ibm.team.process.client {

    public interface IProcessClient {
        /// <summary>The project areas of every repository the client is logged in to.</summary>
        List<ProjectAreaWorkingCopy> GetConnectedProjectAreas();
        /// <summary>The project areas of the repository, when the client is logged in to it.</summary>
        List<ProjectAreaWorkingCopy> GetConnectedProjectAreas(ITeamRepository repository);
    }
}

namespace com.ibm.team.process.client.internalimpl {

    public partial class ProcessClient : IProcessClient {
        public List<ProjectAreaWorkingCopy> GetConnectedProjectAreas() {
            return TeamPlatform.GetTeamRepositoryClient().GetTeamRepositories().SelectMany(GetConnectedProjectAreas).ToList();
        }

        public List<ProjectAreaWorkingCopy> GetConnectedProjectAreas(ITeamRepository repository) {
            RepositoryStandIn server = RepositoryStandIn.Find(repository.ConnectionInfo.RepositoryURI);
            if (server == null || repository.State != TeamRepositoryState.Live) {
                return new List<ProjectAreaWorkingCopy>();
            }
            lock (server) {
                return server.ProjectAreas.Select(p => GetProjectAreaByUUID(repository, p.ItemId, null)).ToList();
            }
        }
    }
}
