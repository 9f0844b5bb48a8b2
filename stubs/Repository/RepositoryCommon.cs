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
        Stale,
        /// <summary>Another name of Live: logged in and in use.</summary>
        Active = Live
    }

    public enum TeamRepositoryErrorState {
        None,
        ClientVersionMismatch,
        RepositoryConnectionLost
    }

    /// <summary>Repositories are the same when they have the same repository URI.</summary>
    public class RepositoryComparer : System.Collections.Generic.IEqualityComparer<ITeamRepository> {
        public bool Equals(ITeamRepository x, ITeamRepository y) {
            if (x == null || y == null) {
                return x == y;
            }
            return String.Equals(Key(x), Key(y), StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(ITeamRepository repository) {
            string key = repository == null ? null : Key(repository);
            return key == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(key);
        }

        private static string Key(ITeamRepository repository) {
            string uri = repository.ConnectionInfo.RepositoryURI;
            return uri == null ? null : uri.TrimEnd('/');
        }
    }

    /// <summary>An item value of the repository, passed along untyped (no caller reads it).</summary>
    public class Value {
    }
}
