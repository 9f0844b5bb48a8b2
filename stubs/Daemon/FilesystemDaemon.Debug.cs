// The stand-in filesystem daemon: debug service handlers (postInstall, getDebugInformation).
using System;
using System.IO;
using com.ibm.team.filesystem.common;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        /// <summary>The log file the debug service writes into the configuration folder.</summary>
        public const string DEBUG_LOG = "daemon.log";

        private bool debugInstalled;

        /// <summary>
        /// The daemon's configuration folder: in the sandbox's metadata folder, or for the daemon without a sandbox
        /// a folder under the temp folder.
        /// </summary>
        public string ConfigurationPath
        {
            get
            {
                if (FileSystemConstants.NO_CFA.Equals(sandbox))
                {
                    return Path.Combine(Path.GetTempPath(), "fsdaemon-config");
                }
                return Path.Combine(Path.Combine(sandbox, METADATA_FOLDER), "config");
            }
        }

        /// <summary>Installs the debug service: creates the configuration folder and starts its log.</summary>
        public void postInstall(IProgressMonitor monitor)
        {
            Directory.CreateDirectory(ConfigurationPath);
            File.AppendAllText(Path.Combine(ConfigurationPath, DEBUG_LOG),
                String.Format("{0:o} debug service installed for {1}{2}", DateTime.Now, sandbox, Environment.NewLine));
            debugInstalled = true;
        }

        public DebugInformationDTO getDebugInformation(IProgressMonitor monitor)
        {
            if (!debugInstalled)
            {
                throw new TeamRepositoryException(String.Format("The debug service of the filesystem daemon of {0} is not installed.", sandbox));
            }
            return new DebugInformationDTO() { UserConfigurationPath = ConfigurationPath };
        }
    }
}
