// Stand-in for the Jazz repository server: its locks (a file of a component locked in a stream by a contributor).
using System.Collections.Generic;
using System.Linq;
using com.ibm.team.repository;

namespace com.ibm.team.repository.service {

    public partial class RepositoryStandIn {
        public List<RepoLock> Locks = new List<RepoLock>();

        /// <summary>The lock on a versionable of a component in a stream; null when it is not locked.</summary>
        public RepoLock FindLock(string streamId, string componentId, string versionableId) {
            lock (this) {
                return Locks.FirstOrDefault(l => l.StreamId == streamId && l.ComponentId == componentId && l.VersionableId == versionableId);
            }
        }

        /// <summary>Locks a versionable of a component in a stream for a contributor; another contributor's lock is refused.</summary>
        public RepoLock Lock(string streamId, string componentId, string versionableId, string contributorId) {
            lock (this) {
                RepoLock existing = FindLock(streamId, componentId, versionableId);
                if (existing != null && existing.ContributorId != contributorId) {
                    RepoContributor owner = FindContributor(existing.ContributorId);
                    throw new TeamRepositoryException(string.Format("The versionable {0} is already locked by {1}.", versionableId, owner == null ? existing.ContributorId : owner.Name));
                }
                if (existing == null) {
                    existing = new RepoLock { StreamId = streamId, ComponentId = componentId, VersionableId = versionableId, ContributorId = contributorId };
                    Locks.Add(existing);
                }
                return existing;
            }
        }
    }

    public class RepoLock {
        public string StreamId;
        public string ComponentId;
        public string VersionableId;
        public string ContributorId;
    }
}
