// Stand-in for the Jazz SDK's com.ibm.team.filesystem.client.rest.parameters (daemon REST parameters for locks and versionable permissions).
namespace com.ibm.team.filesystem.client.rest.parameters
{
    public class ParmsVersionable
    {
        public string itemId;
        public string versionableItemType;
    }

    public class ParmsUnlock
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public ParmsVersionable versionable;
        public string contributorItemId;
    }

    public class ParmsLockDilemmaHandler
    {
        /// <summary>For a lock held by another contributor: "continue" releases it, "no" keeps it, "cancel" stops.</summary>
        public string currentUserDoesntOwnLock;
    }

    public class ParmsUnlockResources
    {
        public ParmsUnlock[] locks;
        public ParmsLockDilemmaHandler lockDilemmaHandler;
    }

    public class ParmsLock
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public ParmsVersionable versionable;
    }

    public class ParmsLockResources
    {
        public ParmsLock[] locks;
    }

    public class ParmsSetVersionablePermissionsRequest
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string[] versionableItemIds;
        public ParmsReadScope readScope;
    }
}
