// Stand-in for the Jazz SDK's com.ibm.team.repository.common (the team repository as the client sees it: connection info, state).
using System;

namespace com.ibm.team.repository.common {

    /// <summary>A repository known to the client.</summary>
    public interface ITeamRepository {
        ConnectionInfo ConnectionInfo { get; }
        /// <summary>The repository's id (the id of the repository at ConnectionInfo.RepositoryURI).</summary>
        string RepositoryId { get; }
        TeamRepositoryState State { get; set; }
        TeamRepositoryErrorState ErrorState { get; set; }
        string ErrorMessage { get; set; }
    }

    /// <summary>How the client connects to a repository.</summary>
    public class ConnectionInfo {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string RepositoryURI { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsProxyEnabled { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
        /// <summary>In seconds; 0 or less means the default.</summary>
        public int ConnectionTimeout { get; set; }
    }

    public enum TeamRepositoryState {
        Offline,
        Login,
        Connected,
        LoggedIn,
        Live,
        Stale
    }

    public enum TeamRepositoryErrorState {
        None,
        ClientVersionMismatch,
        RepositoryConnectionLost
    }

    /// <summary>An item value of the repository, passed along untyped (no caller reads it).</summary>
    public class Value {
    }
}
