// The stand-in filesystem daemon: ignore handlers (the rules in the .jazzignore files of the sandbox's folders: get, add and remove them; the files and folders they ignore).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.dtos;
using com.ibm.team.repository;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        public const string IGNORE_FILE = ".jazzignore";
        public const string IGNORED_RESOURCES_NOTIFICATION = "IgnoredResourcesDTORefreshNotification";
        private const string IGNORE_KEY = "core.ignore";
        private const string RECURSIVE_IGNORE_KEY = "core.ignore.recursive";

        /// <summary>The rules that hold for the paths: those of their folder and the recursive ones of the folders above (and those of the subfolders when asked).</summary>
        public IgnoreRulesDTO getIgnorePatterns(ParmsIgnoreLocationList parms, IProgressMonitor monitor)
        {
            SandboxState state = StateOf(parms.sandboxRoot ?? sandbox);
            List<IgnoreRuleDTO> rules = new List<IgnoreRuleDTO>();
            foreach (string path in (parms.paths ?? new string[0]).Select(p => InSandbox(state, p)))
            {
                string folder = Directory.Exists(state.FullPath(path)) ? path : ParentOf(path);
                for (string above = folder; above != null; above = ParentOf(above))
                {
                    rules.AddRange(ReadIgnoreRules(state, above).Where(r => r.Recursive || above == folder));
                }
                if (parms.recurseIntoSubdirectories && Directory.Exists(state.FullPath(folder)))
                {
                    foreach (string subfolder in Directory.GetDirectories(state.FullPath(folder), "*", SearchOption.AllDirectories))
                    {
                        rules.AddRange(ReadIgnoreRules(state, state.RelativePath(subfolder)));
                    }
                }
            }
            return new IgnoreRulesDTO() {
                Rules = rules.GroupBy(r => PathUtil.GetResourcePath(r.Path) + "|" + r.Pattern + "|" + r.Recursive).Select(g => g.First()).ToArray()
            };
        }

        public void postAddIgnorePatterns(ParmsIgnoreRuleList parms, IProgressMonitor monitor)
        {
            ChangeIgnoreRules(parms, true);
        }

        public void postRemoveIgnorePatterns(ParmsIgnoreRuleList parms, IProgressMonitor monitor)
        {
            ChangeIgnoreRules(parms, false);
        }

        /// <summary>The ignored files and folders at and below the roots (an ignored folder is given, not what is in it).</summary>
        public IgnoredResourcesDTO getIgnoredResources(ParmsGetIgnoredResourcesPaths parms, IProgressMonitor monitor)
        {
            SandboxState state = StateOf(parms.sandboxRoot ?? sandbox);
            List<string> files = new List<string>(), folders = new List<string>();
            foreach (string root in parms.roots ?? new string[0])
            {
                FindIgnored(state, InSandbox(state, root), parms.depth, files, folders);
            }
            return new IgnoredResourcesDTO() {
                IgnoredFiles = files.Distinct().Select(p => new PathDTO() { Segments = p.Split('/') }).ToArray(),
                IgnoredFolders = folders.Distinct().Select(p => new PathDTO() { Segments = p.Split('/') }).ToArray()
            };
        }

        /// <summary>Whether a sandbox relative path or a folder above it is ignored by the rules of the folders above it.</summary>
        internal static bool IsIgnored(SandboxState state, string path)
        {
            for (string current = path; !String.IsNullOrEmpty(current); current = ParentOf(current))
            {
                string name = current.Substring(current.LastIndexOf('/') + 1);
                string folder = ParentOf(current);
                for (string above = folder; above != null; above = ParentOf(above))
                {
                    if (ReadIgnoreRules(state, above).Any(r => (r.Recursive || above == folder) && Matches(r.Pattern, name)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void ChangeIgnoreRules(ParmsIgnoreRuleList parms, bool add)
        {
            List<SandboxState> changed = new List<SandboxState>();
            foreach (ParmsJazzIgnoreRule rule in parms.rules ?? new ParmsJazzIgnoreRule[0])
            {
                SandboxState state = StateOf(rule.sandboxPath ?? sandbox);
                string folder = InSandbox(state, rule.path);
                SandboxShare share = state.ShareOf(folder);
                if (share == null || share.Workspace.WorkspaceItemId != parms.workspace.workspaceItemId || !Directory.Exists(state.FullPath(folder)))
                {
                    throw new TeamRepositoryException(String.Format("{0} is not a folder shared from the workspace {1}.", rule.path, parms.workspace.workspaceItemId));
                }
                List<IgnoreRuleDTO> rules = ReadIgnoreRules(state, folder);
                rules.RemoveAll(r => r.Pattern == rule.pattern && r.Recursive == rule.recursive);
                if (add)
                {
                    rules.Add(new IgnoreRuleDTO() { Pattern = rule.pattern, Recursive = rule.recursive });
                }
                StringBuilder text = new StringBuilder("### Jazz Ignore 0").AppendLine();
                text.Append(RECURSIVE_IGNORE_KEY).Append(" =").AppendLine(String.Concat(rules.Where(r => r.Recursive).Select(r => " {" + r.Pattern + "}")));
                text.Append(IGNORE_KEY).Append(" =").AppendLine(String.Concat(rules.Where(r => !r.Recursive).Select(r => " {" + r.Pattern + "}")));
                File.WriteAllText(state.FullPath(IgnoreFileOf(folder)), text.ToString());
                state.Refresh(new[] { folder });
                changed.Add(state);
            }
            foreach (SandboxState state in changed.Distinct())
            {
                FilesystemDaemon[] daemons;
                lock (running)
                {
                    daemons = running.Values.Where(d => SameSandbox(d.sandbox, state.Root)).Distinct().ToArray();
                }
                foreach (FilesystemDaemon daemon in daemons)
                {
                    daemon.channel.Notify(IGNORED_RESOURCES_NOTIFICATION, null);
                }
            }
        }

        private static void FindIgnored(SandboxState state, string path, int depth, List<string> files, List<string> folders)
        {
            string full = state.FullPath(path);
            bool isFolder = Directory.Exists(full);
            if (path.Length > 0 && IsIgnored(state, path))
            {
                (isFolder ? folders : files).Add(path);
            }
            else if (isFolder && depth != 0)
            {
                foreach (string child in Directory.GetFileSystemEntries(full).Select(Path.GetFileName).Where(n => path.Length > 0 || n != METADATA_FOLDER))
                {
                    FindIgnored(state, path.Length == 0 ? child : path + "/" + child, depth - 1, files, folders);
                }
            }
        }

        /// <summary>The rules in the ignore file of a sandbox relative folder ("" is the sandbox root).</summary>
        private static List<IgnoreRuleDTO> ReadIgnoreRules(SandboxState state, string folder)
        {
            List<IgnoreRuleDTO> rules = new List<IgnoreRuleDTO>();
            string file = state.FullPath(IgnoreFileOf(folder));
            if (!File.Exists(file))
            {
                return rules;
            }
            // a value may go on over several lines, each but the last ending with a backslash
            string text = Regex.Replace(File.ReadAllText(file), @"\\\r?\n", " ");
            foreach (Match line in Regex.Matches(text, @"^\s*(core\.ignore(?:\.recursive)?)\s*=(.*)$", RegexOptions.Multiline))
            {
                foreach (Match pattern in Regex.Matches(line.Groups[2].Value, @"\{([^}]*)\}"))
                {
                    rules.Add(new IgnoreRuleDTO() {
                        SandboxPath = state.Root, Path = new PathDTO() { Segments = folder.Length == 0 ? new string[0] : folder.Split('/') },
                        Pattern = pattern.Groups[1].Value, Recursive = line.Groups[1].Value == RECURSIVE_IGNORE_KEY
                    });
                }
            }
            return rules;
        }

        /// <summary>Whether a name matches a pattern ('*' any characters, '?' one character; case sensitive).</summary>
        private static bool Matches(string pattern, string name)
        {
            return Regex.IsMatch(name, "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
        }

        private static string IgnoreFileOf(string folder)
        {
            return folder.Length == 0 ? IGNORE_FILE : folder + "/" + IGNORE_FILE;
        }

        /// <summary>The sandbox relative path ('/' separated) of a full or relative path.</summary>
        private static string InSandbox(SandboxState state, string path)
        {
            string relative = path == null ? String.Empty : state.RelativePath(Path.IsPathRooted(path) ? path : state.FullPath(path.Replace('\\', '/').Trim('/')));
            if (relative == null)
            {
                throw new TeamRepositoryException(String.Format("{0} is not in the sandbox {1}.", path, state.Root));
            }
            return relative;
        }

        /// <summary>The folder holding a sandbox relative path: "" for a top level one, null for the sandbox root.</summary>
        private static string ParentOf(string path)
        {
            return path.Length == 0 ? null : path.Contains("/") ? path.Substring(0, path.LastIndexOf('/')) : String.Empty;
        }
    }
}
