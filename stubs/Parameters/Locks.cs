// Stand-in for the Jazz SDK's com.ibm.team.filesystem.client.rest.parameters (daemon REST parameters for locks and versionable permissions).
namespace com.ibm.team.filesystem.client.rest.parameters
{
    public class ParmsVersionable
    {
        public string itemId;
    }

    public class ParmsUnlock
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public ParmsVersionable versionable;
    }

    public class ParmsUnlockResources
    {
        public ParmsUnlock[] locks;
    }

    public class ParmsLockResources
    {
    }

    public class ParmsSetVersionablePermissionsRequest
    {
        public ParmsWorkspace workspace;
        public string componentItemId;
        public string[] versionableItemIds;
        public ParmsReadScope readScope;
    }
}
