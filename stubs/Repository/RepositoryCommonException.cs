// Stand-in for the Jazz SDK's com.ibm.team.repository.common.exception (no known repository has the id asked for).
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace com.ibm.team.repository.common.exception {

    [Serializable]
    public class UnknownRepositoryException : TeamRepositoryException {
        public UnknownRepositoryException(string repositoryId, ITeamRepository[] knownRepositories)
            : base(String.Format("No known repository has the id {0} (known: {1}).", repositoryId,
                knownRepositories == null || knownRepositories.Length == 0 ? "none"
                    : String.Join(", ", knownRepositories.Select(r => r.ConnectionInfo.RepositoryURI)))) {
            RepositoryId = repositoryId;
        }

        protected UnknownRepositoryException(SerializationInfo info, StreamingContext context) : base(info, context) {
            RepositoryId = info.GetString("RepositoryId");
        }

        public string RepositoryId { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("RepositoryId", RepositoryId);
        }
    }
}
