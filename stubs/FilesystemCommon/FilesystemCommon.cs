// Stand-in for the Jazz SDK's com.ibm.team.filesystem.common (filesystem constants and the sandbox working copy).
using System;

namespace com.ibm.team.filesystem.common
{
    /// <summary>
    /// Constants shared by the filesystem client and the daemon.
    /// </summary>
    public static class FileSystemConstants
    {
        /// <summary>
        /// Key of the daemon that runs without a sandbox (copy file area).
        /// </summary>
        public const string NO_CFA = "<no-copy-file-area>";
    }

    /// <summary>
    /// A sandbox as remembered in the sandbox history: its path and when it was last used.
    /// </summary>
    public class SandboxWorkingCopy
    {
        public SandboxWorkingCopy(string sandbox)
            : this(sandbox, DateTime.UtcNow.ToBinary().ToString())
        {
        }

        public SandboxWorkingCopy(string sandbox, string lastUsedTime)
        {
            DisplayName = sandbox;
            LastUsedTime = lastUsedTime;
        }

        /// <summary>
        /// The sandbox path.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Last use, as the string of DateTime.ToBinary() (UTC).
        /// </summary>
        public string LastUsedTime { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
