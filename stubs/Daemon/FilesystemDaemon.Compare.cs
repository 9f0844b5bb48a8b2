// The stand-in filesystem daemon: compare handlers (write the states of a file to files and show them with the external compare tool given).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    /// <summary>
    /// The external tool is given as a command line: the executable (quoted) and its arguments, in which the daemon puts
    /// the files to compare for ${file1Path} and ${file2Path} (before and after, or the repository state and the local
    /// file; for a conflict the local file, which takes the merge, and the incoming state) and ${file3Path} (the common
    /// ancestor of a conflict). The daemon waits for the tool to end and answers the compare properties it was given.
    /// </summary>
    public partial class FilesystemDaemon
    {
        public string postShowFileItemCompare(ParmsShowItemCompare parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            string folder = CompareFolder();
            string before = WriteState(server, parms.beforeStateId, Path.Combine(folder, "before"), parms.beforePathHint ?? parms.itemId);
            string after = WriteState(server, parms.afterStateId, Path.Combine(folder, "after"), parms.afterPathHint ?? parms.beforePathHint ?? parms.itemId);
            RunCompareTool(parms.externalCompareTool, before, after, null);
            return parms.compareProperties;
        }

        public string postShowLocalFileChangeCompare(ParmsShowLocalChangeCompare parms, IProgressMonitor monitor)
        {
            RepositoryStandIn server = Server(parms.repositoryUrl);
            string local = Path.IsPathRooted(parms.path) ? parms.path : StateOf(parms.sandboxPath).FullPath(parms.path);
            string remote = WriteState(server, parms.stateId, Path.Combine(CompareFolder(), "remote"), parms.path);
            RunCompareTool(parms.externalCompareTool, remote, local, null);
            return parms.compareProperties;
        }

        public void postShowConflictCompare(ParmsSyncDescription parms, IProgressMonitor monitor)
        {
            foreach (SandboxWorkspace sandboxWorkspace in State.Workspaces)
            {
                RepositoryStandIn server = Server(sandboxWorkspace.RepositoryUrl);
                foreach (RepoWorkspaceComponent entry in Workspace(server, sandboxWorkspace.WorkspaceItemId).Components)
                {
                    RepoConflict conflict = entry.Conflicts.FirstOrDefault(c => c.VersionableItemId == parms.id);
                    if (conflict != null)
                    {
                        SandboxItem item = State.Items.Values.FirstOrDefault(i => i.ItemId == conflict.VersionableItemId);
                        string folder = CompareFolder();
                        string incoming = WriteState(server, conflict.Proposed == null ? null : conflict.Proposed.StateId, Path.Combine(folder, "incoming"), conflict.Path);
                        string ancestor = WriteState(server, conflict.Ancestor == null ? null : conflict.Ancestor.StateId, Path.Combine(folder, "ancestor"), conflict.Path);
                        RunCompareTool(parms.externalCompareTool, State.FullPath(item == null ? conflict.Path : item.Path), incoming, ancestor);
                        return;
                    }
                }
            }
            throw new TeamRepositoryException(String.Format("The sandbox {0} has no conflict {1}.", sandbox, parms.id));
        }

        private static string CompareFolder()
        {
            return Path.Combine(Path.GetTempPath(), "jazz-compare", Guid.NewGuid().ToString("N"));
        }

        /// <summary>Writes the content of a state (empty when there is none, as before an addition) to a file named as the path's last segment.</summary>
        private static string WriteState(RepositoryStandIn server, string stateId, string folder, string path)
        {
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, path.TrimEnd('/', '\\').Split('/', '\\').Last());
            File.WriteAllBytes(file, server.GetContent(stateId) ?? new byte[0]);
            return file;
        }

        private static void RunCompareTool(string commandLine, string file1, string file2, string file3)
        {
            if (String.IsNullOrEmpty(commandLine))
            {
                throw new TeamRepositoryException("No external compare tool is given; the stand-in daemon has no compare editor of its own.");
            }
            commandLine = commandLine.Trim();
            int end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) : commandLine.IndexOf(' ');
            string executable = end < 0 ? commandLine.Trim('"') : commandLine.Substring(0, end).Trim('"');
            string arguments = end < 0 ? String.Empty : commandLine.Substring(end + 1).Trim();
            arguments = arguments.Replace("${file1Path}", file1).Replace("${file2Path}", file2).Replace("${file3Path}", file3 ?? String.Empty);
            using (Process tool = Process.Start(new ProcessStartInfo(executable, arguments) { UseShellExecute = false }))
            {
                tool.WaitForExit();
            }
        }
    }
}
