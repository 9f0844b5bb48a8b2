// Stand-in for the Jazz SDK's com.ibm.team.repository.common.events (login, logout, domain and transport error events of the repositories).
using System;
using com.ibm.team.foundation.core.operationrunner;

namespace com.ibm.team.repository.common.events {

    public class RepositoryOperationEventArgs : EventArgs {
        public ITeamRepository repository;
        public IProgressMonitor monitor;

        public RepositoryOperationEventArgs(ITeamRepository repository, IProgressMonitor monitor) {
            this.repository = repository;
            this.monitor = monitor;
        }
    }

    /// <summary>Login and logout events of the team repositories.</summary>
    public interface ITeamRepositoryEventMediator {
        event EventHandler<RepositoryOperationEventArgs> RepositoryLogInPhase1;
        event EventHandler<RepositoryOperationEventArgs> RepositoryLoggedOut;
    }

    public class TeamRepositoryEventMediator : ITeamRepositoryEventMediator {
        private static readonly TeamRepositoryEventMediator instance = new TeamRepositoryEventMediator();

        public static TeamRepositoryEventMediator DefaultInstance {
            get { return instance; }
        }

        public event EventHandler<RepositoryOperationEventArgs> RepositoryLogInPhase1;
        public event EventHandler<RepositoryOperationEventArgs> RepositoryLoggedOut;

        /// <summary>Raises RepositoryLogInPhase1 (loggedIn) or RepositoryLoggedOut for the repository.</summary>
        public void Raise(bool loggedIn, ITeamRepository repository, IProgressMonitor monitor) {
            EventHandler<RepositoryOperationEventArgs> handler = loggedIn ? RepositoryLogInPhase1 : RepositoryLoggedOut;
            if (handler != null) {
                handler(this, new RepositoryOperationEventArgs(repository, monitor));
            }
        }
    }

    public class DomainUpdateEventArgs : EventArgs {
        public string domainName;

        public DomainUpdateEventArgs(string domainName) {
            this.domainName = domainName;
        }
    }

    /// <summary>Domains (like "SCM") added to or removed from the client.</summary>
    public class DomainUpdateEventMediator {
        private static readonly DomainUpdateEventMediator instance = new DomainUpdateEventMediator();

        public static DomainUpdateEventMediator DefaultInstance {
            get { return instance; }
        }

        public event EventHandler<DomainUpdateEventArgs> DomainRemoved;
    }

    public class ScmLoginErrorEventArgs : EventArgs {
        public ScmLoginErrorEventArgs(ITeamRepository repository, TeamRepositoryException exception) {
            Repository = repository;
            Exception = exception;
        }

        public ITeamRepository Repository { get; private set; }
        public TeamRepositoryException Exception { get; private set; }
    }

    /// <summary>Errors of the connection to a repository.</summary>
    public class TransportErrorEventMediator {
        private static readonly TransportErrorEventMediator instance = new TransportErrorEventMediator();

        public static TransportErrorEventMediator DefaultInstance {
            get { return instance; }
        }

        /// <summary>A daemon could not log in to a repository.</summary>
        public event EventHandler<ScmLoginErrorEventArgs> ScmLoginError;

        public void RaiseScmLoginError(ITeamRepository repository, TeamRepositoryException exception) {
            EventHandler<ScmLoginErrorEventArgs> handler = ScmLoginError;
            if (handler != null) {
                handler(this, new ScmLoginErrorEventArgs(repository, exception));
            }
        }
    }
}
