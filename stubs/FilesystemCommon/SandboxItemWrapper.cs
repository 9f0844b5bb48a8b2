// Stand-in for the Jazz SDK's com.ibm.team.filesystem.common.wrappers.SandboxItemWrapper (a file or folder of a sandbox with its share details, as the host's views show it).
using System.IO;
using com.ibm.team.repository.common;

namespace com.ibm.team.filesystem.common.wrappers
{
    public class SandboxItemWrapper
    {
        public SandboxItemWrapper(FileSystemInfo handle)
        {
            Handle = handle;
        }

        public FileSystemInfo Handle { get; private set; }
        public bool IsShared { get; set; }
        public bool IsIgnored { get; set; }
        public bool IsLocked { get; set; }
        public bool IsSymLink { get; set; }
        public ITeamRepository Repository { get; set; }
        public string ComponentItemId { get; set; }
        public string ComponentName { get; set; }
        public string ContextItemId { get; set; }
        public string ContextName { get; set; }
        public bool IsWorkspaceContext { get; set; }
        /// <summary>The path of the share root inside the sandbox.</summary>
        public string ShareRoot { get; set; }
        public string FileId { get; set; }
        public string StateId { get; set; }
    }
}
