// Stand-in for the Jazz SDK's com.ibm.team.filesystem.client.rest.parameters (daemon REST parameters for login, settings, sync view, corruption listeners and blame).
namespace com.ibm.team.filesystem.client.rest.parameters
{
    public class ParmsLogin
    {
        public string repositoryUrl;
        public string userId;
        public string password;
        public string name;
        public int connectionTimeoutInSeconds;
        public string proxyHost;
        public int proxyPort;
        public string proxyUserName;
        public string proxyPassword;
    }

    public class ParmsLogout
    {
        public string repositoryUrl;
    }

    public class ParmsCheckinPolicy
    {
        public bool autoCheckin;
    }

    public class ParmsContentTransfer
    {
        public int maxThreads;
    }

    public class ParmsSyncViewFilters
    {
        public bool allFlowTargets;
        public bool showAllBaselines;
        public int maxNumberChangesShownInChangeSet;
    }

    public class ParmsSyncDescription
    {
        public string id;
        public string externalCompareTool;
    }

    public class ParmsCorruptionListener
    {
        public bool addListener;
        public string listenerKey;
    }

    public class ParmsGetBlame
    {
        public string workspaceItemId;
        public string componentItemId;
        public string fileItemId;
    }
}
