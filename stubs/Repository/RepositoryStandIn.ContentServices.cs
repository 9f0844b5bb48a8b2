// Stand-in for the Jazz repository server: its file content and annotation (blame) services (IFilesystemContentService.getContent, IFilesystemRichClientRestService.getBlame).
using System;
using System.Linq;
using System.Text;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.service.@internal.rest;
using com.ibm.team.foundation.core.operationrunner;

namespace com.ibm.team.repository.service {

    public class RepositoryContentService {
        private readonly RepositoryStandIn server;

        public RepositoryContentService(RepositoryStandIn server) {
            this.server = server;
        }

        /// <summary>The bytes of a file state.</summary>
        public byte[] getContent(ParmsGetContentForFileState parms, string workspaceId, string componentId, IProgressMonitor monitor) {
            byte[] content = server.GetContent(parms.stateId);
            if (content == null) {
                throw new TeamRepositoryException(String.Format("The repository has no content for the state {0} of {1}.", parms.stateId, parms.itemId));
            }
            return content;
        }

        /// <summary>
        /// For each line of the file in the workspace's component, the item id of the change set of its history that
        /// last changed the line ("" for lines older than that history).
        /// </summary>
        public string[] getBlame(ParmsGetBlame parms, IProgressMonitor monitor) {
            lock (server) {
                RepoWorkspace workspace = server.FindWorkspace(parms.workspaceItemId);
                RepoWorkspaceComponent entry = workspace == null ? null : workspace.FindComponent(parms.componentItemId);
                RepoVersionable file = entry == null ? null : entry.Find(parms.fileItemId);
                if (file == null || file.IsFolder) {
                    throw new TeamRepositoryException(String.Format("The file {0} is not in that workspace's component.", parms.fileItemId));
                }
                var changes = entry.History.Select(server.FindChangeSet).Where(c => c != null && c.FindChange(file.ItemId) != null).ToList();
                string[] lines = Lines(changes.Count == 0 ? file.StateId : changes[0].FindChange(file.ItemId).BeforeStateId);
                string[] owners = lines.Select(l => String.Empty).ToArray();
                foreach (RepoChangeSet changeSet in changes) {
                    string[] after = Lines(changeSet.FindChange(file.ItemId).AfterStateId);
                    owners = Attribute(lines, owners, after, changeSet.ItemId);
                    lines = after;
                }
                return owners;
            }
        }

        private string[] Lines(string stateId) {
            byte[] content = server.GetContent(stateId);
            string text = content == null ? String.Empty : Encoding.UTF8.GetString(content);
            if (text.Length == 0) {
                return new string[0];
            }
            return text.TrimEnd('\n').Split('\n');
        }

        /// <summary>The owners of the lines after a change: kept for the lines of the longest common subsequence, the change set's for the others.</summary>
        private static string[] Attribute(string[] before, string[] owners, string[] after, string changeSetId) {
            int n = before.Length, m = after.Length;
            int[,] common = new int[n + 1, m + 1];
            for (int i = n - 1; i >= 0; i--) {
                for (int j = m - 1; j >= 0; j--) {
                    common[i, j] = before[i] == after[j] ? common[i + 1, j + 1] + 1 : Math.Max(common[i + 1, j], common[i, j + 1]);
                }
            }
            string[] result = new string[m];
            for (int i = 0, j = 0; j < m; ) {
                if (i < n && before[i] == after[j]) {
                    result[j++] = owners[i++];
                } else if (i < n && common[i + 1, j] >= common[i, j + 1]) {
                    i++;
                } else {
                    result[j++] = changeSetId;
                }
            }
            return result;
        }
    }
}
