// The stand-in filesystem daemon: one in-process object per sandbox, answering the REST calls of the library (the real daemon is a server process).
using System;
using System.Collections.Generic;
using System.IO;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.common;
using com.ibm.team.filesystem.rest.client.lifecycle.core;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        /// <summary>The metadata folder of a registered sandbox.</summary>
        public const string METADATA_FOLDER = ".jazz5";

        private static readonly Dictionary<string, FilesystemDaemon> running = new Dictionary<string, FilesystemDaemon>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The service interface versions this daemon serves.</summary>
        public static readonly Dictionary<string, string> ServiceVersions = new Dictionary<string, string>() {
            { "com.ibm.team.filesystem.client.rest.IFilesystemRestClient", "2.0.0" },
            { "com.ibm.team.filesystem.client.rest.ILifecycleRestClient", "1.0.0" },
        };

        private readonly string sandbox;
        private readonly ClientNotificationChannel channel;
        private readonly List<string> sandboxes = new List<string>();
        private readonly Dictionary<string, string> loggedIn = new Dictionary<string, string>();

        private FilesystemDaemon(string sandbox, ClientNotificationChannel channel)
        {
            this.sandbox = sandbox;
            this.channel = channel;
        }

        public static FilesystemDaemon Start(string sandbox, ClientNotificationChannel channel)
        {
            FilesystemDaemon daemon = new FilesystemDaemon(sandbox, channel);
            if (!FileSystemConstants.NO_CFA.Equals(sandbox))
            {
                Directory.CreateDirectory(Path.Combine(sandbox, METADATA_FOLDER));
                daemon.sandboxes.Add(sandbox);
            }
            lock (running)
            {
                running[sandbox] = daemon;
            }
            return daemon;
        }

        /// <summary>The daemon running for that sandbox, or null.</summary>
        public static FilesystemDaemon Find(string sandbox)
        {
            lock (running)
            {
                FilesystemDaemon daemon;
                return running.TryGetValue(sandbox, out daemon) ? daemon : null;
            }
        }

        public void Stop()
        {
            lock (running)
            {
                FilesystemDaemon current;
                if (running.TryGetValue(sandbox, out current) && current == this)
                {
                    running.Remove(sandbox);
                }
            }
        }

        public string Sandbox
        {
            get { return sandbox; }
        }

        /// <summary>The sandboxes registered with this daemon.</summary>
        public IList<string> Sandboxes
        {
            get { lock (sandboxes) { return sandboxes.ToArray(); } }
        }

        /// <summary>The user logged in, by repository URL.</summary>
        public IDictionary<string, string> LoggedIn
        {
            get { lock (loggedIn) { return new Dictionary<string, string>(loggedIn); } }
        }

        public void postLogin(ParmsLogin parms, IProgressMonitor monitor)
        {
            if (RepositoryStandIn.Find(parms.repositoryUrl) == null)
            {
                throw new TeamRepositoryException(String.Format("No repository is at {0}.", parms.repositoryUrl));
            }
            lock (loggedIn)
            {
                loggedIn[parms.repositoryUrl] = parms.userId;
            }
        }

        public void postLogout(ParmsLogout parms, IProgressMonitor monitor)
        {
            lock (loggedIn)
            {
                loggedIn.Remove(parms.repositoryUrl);
            }
        }

        public void postShutdown(IProgressMonitor monitor)
        {
            lock (loggedIn)
            {
                loggedIn.Clear();
            }
            // Shutdown here only clears the logins and drops this object from the in-process
            // table, so nothing ends and the object stays usable, unlike the real daemon, which is
            // a server process that stops.
            Stop();
        }

        public void postDeregisterSandbox(ParmsSandboxes parms, IProgressMonitor monitor)
        {
            lock (sandboxes)
            {
                foreach (string path in parms.sandboxPaths)
                {
                    sandboxes.RemoveAll(s => String.Equals(Path.GetFullPath(s).TrimEnd(Path.DirectorySeparatorChar), Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        public CompatabilityDTO getVerifyVersions(ExpectedVersionParam parms, IProgressMonitor monitor)
        {
            List<ServiceEntry> entries = new List<ServiceEntry>();
            foreach (ServiceVersionParam service in parms.services)
            {
                string installed;
                ServiceVersions.TryGetValue(service.interfaceId, out installed);
                entries.Add(new ServiceEntry() {
                    Key = service.interfaceId,
                    Value = new ServiceCompatibilityDTO() {
                        InstalledVersion = installed,
                        Compatible = IsCompatible(service.expectedVersion, installed)
                    }
                });
            }
            return new CompatabilityDTO() { Services = entries.ToArray() };
        }

        /// <summary>An installed version serves an expected one when it has the same major version and is not older.</summary>
        private static bool IsCompatible(string expected, string installed)
        {
            if (installed == null)
            {
                return false;
            }
            Version want = new Version(expected);
            Version have = new Version(installed);
            return have.Major == want.Major && have >= want;
        }
    }
}
