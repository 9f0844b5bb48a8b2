/*
 * Holds the settings for a workspace query: the repository URL, the workspace id, and two flags
 * saying whether components and flow targets are included.
 */
using System;

namespace com.ibm.team.filesystem.client
{
    public class QueryWorkspace
    {
        public String RepositoryUrl { get; set; }
        public String WorkspaceId { get; set; }

        public bool IncludeComponents { get; set; }
        public bool IncludeFlowTargets { get; set; }

        /// <summary>
        /// The constructor copies each argument into its property as given, with no checks.
        /// </summary>
        public QueryWorkspace(String repositoryUrl, String workspaceId, 
            bool includeComponents, bool includeFlowTargets)
        {
            RepositoryUrl = repositoryUrl;
            WorkspaceId = workspaceId;
            IncludeComponents = includeComponents;
            IncludeFlowTargets = includeFlowTargets;
        }
    }
}
