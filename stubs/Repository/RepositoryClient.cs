// Stand-in for the Jazz SDK's com.ibm.team.repository.client (the client's team platform and its known repositories).
using System;
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.repository.client.internalimpl;
using com.ibm.team.repository.common;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository.common.events;
using com.ibm.team.repository.service;

namespace com.ibm.team.repository.client {

    /// <summary>The repositories known to the client.</summary>
    public interface ITeamRepositoryClient {
        ITeamRepository[] GetTeamRepositories();
        /// <summary>The known repository with that repository id, or null.</summary>
        ITeamRepository GetTeamRepositoryById(string repositoryId);
        /// <summary>The known repository at that URI, or null.</summary>
        ITeamRepository GetTeamRepository(string repositoryUri);
        void AddTeamRepository(ITeamRepository repository);
        void RemoveTeamRepository(ITeamRepository repository);
        /// <summary>The contributor the client is logged in as (the connection's user), null when the repository has no such user.</summary>
        Contributor GetCurrentLoggedInContributor(ITeamRepository repository);
    }

    public static class TeamPlatform {
        public static ITeamRepositoryClient GetTeamRepositoryClient() {
            return TeamRepositoryClient.DefaultInstance;
        }

        public static ITeamRepositoryEventMediator GetTeamRepositoryEventMediator() {
            return TeamRepositoryEventMediator.DefaultInstance;
        }
    }
}

namespace com.ibm.team.repository.client.internalimpl {

    public class TeamRepositoryClient : ITeamRepositoryClient {
        private static readonly TeamRepositoryClient instance = new TeamRepositoryClient();
        private readonly List<ITeamRepository> repositories = new List<ITeamRepository>();

        public static TeamRepositoryClient DefaultInstance {
            get { return instance; }
        }

        public ITeamRepository[] GetTeamRepositories() {
            lock (repositories) {
                return repositories.ToArray();
            }
        }

        public ITeamRepository GetTeamRepositoryById(string repositoryId) {
            if (repositoryId == null) {
                return null;
            }
            lock (repositories) {
                return repositories.FirstOrDefault(r => repositoryId.Equals(r.RepositoryId));
            }
        }

        public ITeamRepository GetTeamRepository(string repositoryUri) {
            if (repositoryUri == null) {
                return null;
            }
            string key = repositoryUri.TrimEnd('/');
            lock (repositories) {
                return repositories.FirstOrDefault(r => r.ConnectionInfo.RepositoryURI != null
                    && String.Equals(r.ConnectionInfo.RepositoryURI.TrimEnd('/'), key, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>Makes a repository known to the client (replacing a known one with the same URI).</summary>
        public void AddTeamRepository(ITeamRepository repository) {
            lock (repositories) {
                ITeamRepository known = GetTeamRepository(repository.ConnectionInfo.RepositoryURI);
                if (known != null) {
                    repositories.Remove(known);
                }
                repositories.Add(repository);
            }
        }

        public void RemoveTeamRepository(ITeamRepository repository) {
            lock (repositories) {
                repositories.Remove(repository);
            }
        }

        public Contributor GetCurrentLoggedInContributor(ITeamRepository repository) {
            RepositoryStandIn server = RepositoryStandIn.Find(repository.ConnectionInfo.RepositoryURI);
            RepoContributor contributor = server == null ? null : server.FindContributorByUserId(repository.ConnectionInfo.UserName);
            if (contributor == null) {
                return null;
            }
            return new Contributor { ItemId = contributor.ItemId };
        }
    }

    /// <summary>A repository known to the client; its id is the one of the repository at its URI.</summary>
    public class TeamRepository : ITeamRepository {
        private string repositoryId;

        public TeamRepository(ConnectionInfo connectionInfo) {
            if (connectionInfo == null) {
                throw new ArgumentNullException("connectionInfo");
            }
            ConnectionInfo = connectionInfo;
        }

        public ConnectionInfo ConnectionInfo { get; private set; }

        public string RepositoryId {
            get {
                if (repositoryId != null) {
                    return repositoryId;
                }
                RepositoryStandIn server = RepositoryStandIn.Find(ConnectionInfo.RepositoryURI);
                return server == null ? null : server.RepositoryId;
            }
            set { repositoryId = value; }
        }

        public TeamRepositoryState State { get; set; }
        public TeamRepositoryErrorState ErrorState { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>Logs in: the repository is live and the client is told (RepositoryLogInPhase1).</summary>
        public void Login(IProgressMonitor monitor) {
            State = TeamRepositoryState.Live;
            TeamRepositoryEventMediator.DefaultInstance.Raise(true, this, monitor);
        }

        /// <summary>Logs out: the repository is offline and the client is told (RepositoryLoggedOut).</summary>
        public void Logout() {
            State = TeamRepositoryState.Offline;
            TeamRepositoryEventMediator.DefaultInstance.Raise(false, this, new NullProgressMonitor());
        }

        public override string ToString() {
            return ConnectionInfo.DisplayName ?? ConnectionInfo.RepositoryURI;
        }
    }
}
