// Stand-in for the Jazz SDK's com.ibm.team.filesystem.client.rest.parameters (daemon REST parameters for showing compares).
namespace com.ibm.team.filesystem.client.rest.parameters
{
    /// <summary>Two states of a versionable in the repository to compare.</summary>
    public class ParmsShowItemCompare
    {
        public string repositoryUrl;
        public string itemId;
        public string versionableItemType;
        public string beforeStateId;
        public string beforePathHint;
        public string afterStateId;
        public string afterPathHint;
        /// <summary>The external tool's command line ("executable" arguments); null for the daemon's own compare.</summary>
        public string externalCompareTool;
        public string compareProperties;
    }

    /// <summary>A state of a versionable in the repository to compare with the sandbox's file.</summary>
    public class ParmsShowLocalChangeCompare
    {
        public string repositoryUrl;
        public string itemId;
        public string stateId;
        public string sandboxPath;
        public string path;
        public string versionableItemType;
        public string externalCompareTool;
        public string compareProperties;
    }
}
