/*
 * Prepares a sandbox folder, either the first argument or a temp folder, and registers two live
 * repositories with the shared client, only one of which RepositoryStandIn.Create sets up. It then
 * connects the folder through the filesystem service manager and lists the connected sandboxes and
 * each repository's login state. Finally it disconnects the folder and reports whether its daemon
 * still runs.
 */
using System;
using System.IO;
using com.ibm.team.filesystem.client;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository.client;
using com.ibm.team.repository.client.internalimpl;
using com.ibm.team.repository.common;
using com.ibm.team.repository.service;

namespace Example
{
    /// <summary>Connects a folder as a sandbox to its (stand-in) filesystem daemon, shows the login states, and disconnects.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // GetFullPath makes a relative argument absolute, so the manager receives the same
            // absolute path for connecting, querying and disconnecting.
            string sandbox = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Path.GetTempPath(), "fsclient-example");
            Directory.CreateDirectory(sandbox);

            // the repository stand-in holds one repository; the client also knows one that nobody serves
            RepositoryStandIn.Create("https://jazz.example/ccm");
            // AddTeamRepository replaces any known repository whose URI matches, ignoring case and
            // trailing slashes, so each URL yields one entry.
            foreach (string url in new[] { "https://jazz.example/ccm", "https://gone.example/ccm" })
            {
                TeamRepository repository = new TeamRepository(new ConnectionInfo() {
                    Name = url, DisplayName = url, RepositoryURI = url, UserName = "alice", Password = "alice"
                });
                // Setting State directly skips Login, so no login event goes through the mediator.
                repository.State = TeamRepositoryState.Live;
                TeamRepositoryClient.DefaultInstance.AddTeamRepository(repository);
            }

            FSServiceInterfaceManager manager = FSServiceInterfaceManager.DefaultInstance;
            // The returned client is not kept; this call connects the sandbox listed below.
            manager.GetFilesystemRestClient(sandbox, new NullProgressMonitor());

            Console.WriteLine("Connected sandboxes:");
            foreach (string area in manager.GetLocalFileAreas())
            {
                Console.WriteLine("  " + area + (manager.IsDaemonRunning(area) ? " (daemon running)" : ""));
            }
            Console.WriteLine("Repositories:");
            // GetTeamRepositories returns an array copied under the list's lock.
            foreach (ITeamRepository repository in TeamPlatform.GetTeamRepositoryClient().GetTeamRepositories())
            {
                // A null ErrorMessage is reported as logged in.
                Console.WriteLine("  {0}: {1}{2}", repository.ConnectionInfo.RepositoryURI, repository.State,
                    repository.ErrorMessage != null ? ", login failed: " + repository.ErrorMessage : ", logged in");
            }

            manager.Disconnect(sandbox, new NullProgressMonitor());
            Console.WriteLine("Disconnected; daemon running: " + manager.IsDaemonRunning(sandbox));
            return 0;
        }
    }
}
