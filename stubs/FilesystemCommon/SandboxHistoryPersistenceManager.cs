// Stand-in for the Jazz SDK's com.ibm.team.filesystem.common.events.SandboxHistoryPersistenceManager (the sandbox history store).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.ibm.team.filesystem.common.events
{
    /// <summary>
    /// Keeps the sandbox history (sandboxes with their last use, tracked workspaces and filter data) in a plain
    /// text file, in the folder named by FILESYSTEMCLIENT_HISTORY_DIR or else under the user's application data folder.
    /// One record a line, fields separated by tabs and escaped: S (sandbox, last used), T (sandbox, repository, workspace),
    /// F (sandbox, filter data).
    /// </summary>
    public class SandboxHistoryPersistenceManager
    {
        public const string HistoryDirVariable = "FILESYSTEMCLIENT_HISTORY_DIR";
        public const string HistoryFileName = "SandboxHistory.txt";

        private static readonly object instanceLock = new object();
        private static SandboxHistoryPersistenceManager instance;

        private readonly object dataLock = new object();
        private readonly string filePath;
        private readonly List<SandboxWorkingCopy> sandboxes = new List<SandboxWorkingCopy>();
        private readonly List<TrackedWorkspaceData> trackedWorkspaces = new List<TrackedWorkspaceData>();
        private readonly List<FilterStorageData> filters = new List<FilterStorageData>();

        public static SandboxHistoryPersistenceManager DefaultInstance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new SandboxHistoryPersistenceManager(DefaultFilePath());
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// A store kept in the given file (read now if it exists).
        /// </summary>
        public SandboxHistoryPersistenceManager(string filePath)
        {
            this.filePath = filePath;
            Load();
        }

        public string FilePath
        {
            get { return filePath; }
        }

        private static string DefaultFilePath()
        {
            string dir = Environment.GetEnvironmentVariable(HistoryDirVariable);
            if (string.IsNullOrEmpty(dir))
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (string.IsNullOrEmpty(appData))
                {
                    appData = Path.GetTempPath();
                }
                dir = Path.Combine(Path.Combine(appData, "IBM"), "FilesystemClient");
            }
            return Path.Combine(dir, HistoryFileName);
        }

        private static bool SameSandbox(string a, string b)
        {
            if (a == null || b == null)
                return a == b;
            char[] seps = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            return string.Equals(a.TrimEnd(seps), b.TrimEnd(seps), StringComparison.OrdinalIgnoreCase);
        }

        private static bool SameTracked(TrackedWorkspaceData a, TrackedWorkspaceData b)
        {
            return SameSandbox(a.Sandbox, b.Sandbox)
                && string.Equals(a.RepositoryURI, b.RepositoryURI, StringComparison.OrdinalIgnoreCase)
                && string.Equals(a.WorkspaceId, b.WorkspaceId, StringComparison.Ordinal);
        }

        /// <summary>
        /// The sandboxes of the history, most recently stored first.
        /// </summary>
        public List<SandboxWorkingCopy> GetSandboxHistory()
        {
            lock (dataLock)
            {
                return new List<SandboxWorkingCopy>(sandboxes);
            }
        }

        /// <summary>
        /// Stores the sandbox at the top of the history (replacing an entry of the same sandbox) and saves.
        /// </summary>
        public void StoreSandboxHistoryEntry(SandboxWorkingCopy sandbox)
        {
            if (sandbox == null || string.IsNullOrEmpty(sandbox.DisplayName))
                return;
            lock (dataLock)
            {
                sandboxes.RemoveAll(s => SameSandbox(s.DisplayName, sandbox.DisplayName));
                sandboxes.Insert(0, sandbox);
                Save();
            }
        }

        /// <summary>
        /// Removes the sandbox from the history and saves.
        /// </summary>
        public void RemoveSandboxHistoryEntry(SandboxWorkingCopy sandbox)
        {
            if (sandbox == null)
                return;
            lock (dataLock)
            {
                if (sandboxes.RemoveAll(s => SameSandbox(s.DisplayName, sandbox.DisplayName)) > 0)
                {
                    Save();
                }
            }
        }

        public void AddTrackedWorkspaceToSandbox(TrackedWorkspaceData workspace)
        {
            if (workspace == null)
                return;
            lock (dataLock)
            {
                if (!trackedWorkspaces.Exists(t => SameTracked(t, workspace)))
                {
                    trackedWorkspaces.Add(workspace);
                    Save();
                }
            }
        }

        public void RemoveTrackedWorkspaceFromSandbox(TrackedWorkspaceData workspace)
        {
            if (workspace == null)
                return;
            lock (dataLock)
            {
                if (trackedWorkspaces.RemoveAll(t => SameTracked(t, workspace)) > 0)
                {
                    Save();
                }
            }
        }

        public List<TrackedWorkspaceData> GetAllTrackedWorkspacesForSandbox(string sandbox)
        {
            lock (dataLock)
            {
                return trackedWorkspaces.FindAll(t => SameSandbox(t.Sandbox, sandbox));
            }
        }

        public List<TrackedWorkspaceData> GetTrackedRepositoryWorkspacesForSandbox(string sandbox, string repositoryUri)
        {
            lock (dataLock)
            {
                return trackedWorkspaces.FindAll(t => SameSandbox(t.Sandbox, sandbox)
                    && string.Equals(t.RepositoryURI, repositoryUri, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Stores the filter data of its sandbox (replacing earlier data) and saves.
        /// </summary>
        public void AddFilterDataToSandbox(FilterStorageData filterData)
        {
            if (filterData == null)
                return;
            lock (dataLock)
            {
                filters.RemoveAll(f => SameSandbox(f.Sandbox, filterData.Sandbox));
                filters.Add(filterData);
                Save();
            }
        }

        public FilterStorageData GetFilterDataForSandbox(string sandbox)
        {
            lock (dataLock)
            {
                return filters.Find(f => SameSandbox(f.Sandbox, sandbox));
            }
        }

        /// <summary>
        /// Writes the whole history to the file.
        /// </summary>
        public void Save()
        {
            lock (dataLock)
            {
                StringBuilder text = new StringBuilder();
                foreach (SandboxWorkingCopy s in sandboxes)
                    AppendRecord(text, "S", s.DisplayName, s.LastUsedTime);
                foreach (TrackedWorkspaceData t in trackedWorkspaces)
                    AppendRecord(text, "T", t.Sandbox, t.RepositoryURI, t.WorkspaceId);
                foreach (FilterStorageData f in filters)
                    AppendRecord(text, "F", f.Sandbox, f.FilterData);

                string dir = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                string temp = filePath + ".tmp";
                File.WriteAllText(temp, text.ToString(), new UTF8Encoding(false));
                if (File.Exists(filePath))
                    File.Delete(filePath);
                File.Move(temp, filePath);
            }
        }

        private void Load()
        {
            lock (dataLock)
            {
                sandboxes.Clear();
                trackedWorkspaces.Clear();
                filters.Clear();
                if (!File.Exists(filePath))
                    return;
                foreach (string line in File.ReadAllLines(filePath, Encoding.UTF8))
                {
                    string[] fields = line.Split('\t');
                    for (int i = 0; i < fields.Length; i++)
                        fields[i] = Unescape(fields[i]);
                    if (fields[0] == "S" && fields.Length >= 3 && !string.IsNullOrEmpty(fields[1]))
                    {
                        long ignored;
                        string lastUsed = long.TryParse(fields[2], out ignored) ? fields[2] : DateTime.UtcNow.ToBinary().ToString();
                        sandboxes.Add(new SandboxWorkingCopy(fields[1], lastUsed));
                    }
                    else if (fields[0] == "T" && fields.Length >= 4)
                    {
                        trackedWorkspaces.Add(new TrackedWorkspaceData(fields[1], fields[2], fields[3]));
                    }
                    else if (fields[0] == "F" && fields.Length >= 3)
                    {
                        filters.Add(new FilterStorageData(fields[1], fields[2]));
                    }
                }
            }
        }

        private static void AppendRecord(StringBuilder text, string kind, params string[] fields)
        {
            text.Append(kind);
            foreach (string field in fields)
            {
                text.Append('\t').Append(Escape(field));
            }
            text.Append('\n');
        }

        // null is written as a lone "\0" marker; tabs, line breaks and backslashes are escaped
        private static string Escape(string value)
        {
            if (value == null)
                return "\\0";
            return value.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string value)
        {
            if (value == "\\0")
                return null;
            StringBuilder result = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (c == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    switch (next)
                    {
                        case 't': result.Append('\t'); break;
                        case 'n': result.Append('\n'); break;
                        case 'r': result.Append('\r'); break;
                        default: result.Append(next); break;
                    }
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
