// Stand-in for the Jazz SDK's com.ibm.team.filesystem.rest.client.locks (the daemon's answer listing the locked resources).
using com.ibm.team.filesystem.rest.client.core;

namespace com.ibm.team.filesystem.rest.client.locks
{
    /// <summary>The locked resources of a sandbox, their owners and the lock reports per stream.</summary>
    public class LockedResourcesDTO
    {
        public ContributorNameDTO[] Owners { get; set; }
        public LockedShareableDTO[] LockedShareables { get; set; }
        public StreamLockReportDTO[] UserLocks { get; set; }
        public StreamLockReportDTO[] TeamLocks { get; set; }
    }
}
