/*
 * Asks the filesystem daemon, through a lifecycle REST client, whether its installed service
 * interfaces match the versions this client expects, and gathers each mismatch into one combined
 * status. A static table maps interface ids to expected versions. CheckVersion turns that table
 * into a request, sends it with the given progress monitor, and walks the daemon's reply.
 */
using System.Collections.Generic;
using com.ibm.team.foundation.core.status;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.filesystem.rest.client.lifecycle.core;
using com.ibm.team.filesystem.service.rest;

namespace com.ibm.team.filesystem.client
{
    public class FSDaemonVersionChecker
    {
        /// <summary>
        /// Static field initializers run before this body, so versionsToCheck already exists when
        /// the entry is added.
        /// </summary>
        static FSDaemonVersionChecker()
        {
            versionsToCheck["com.ibm.team.filesystem.client.rest.IFilesystemRestClient"] = "2.0.0";
        }

        static readonly Dictionary<string, string> versionsToCheck = new Dictionary<string, string>();

        public static MultiStatus CheckVersion(ILifecycleRestClient client, IProgressMonitor monitor)
        {
            // The array is sized to the table and filled in dictionary enumeration order, one
            // entry per expected interface.
            ServiceVersionParam[] services = new ServiceVersionParam[versionsToCheck.Keys.Count];
            
            int i = 0;
            foreach (string key in versionsToCheck.Keys)
            {
                ServiceVersionParam param = new ServiceVersionParam();
                param.interfaceId = key;
                param.expectedVersion = versionsToCheck[key];
                services[i++] = param;
            }

            ExpectedVersionParam vers = new ExpectedVersionParam();
            vers.services = services;

            // The combined status is returned whether or not any error is added, so callers must
            // inspect its children.
            MultiStatus result = new MultiStatus("Filesystem daemon installation has incompatible service interface versions.");

            CompatabilityDTO status = client.getVerifyVersions(vers, monitor);
            // A null reply or a null service list adds nothing, and the result stays without
            // children.
            if (status != null && status.Services != null)
            {
                foreach (ServiceEntry service in status.Services)
                {
                    string k = service.Key;
                    // Reply entries for interfaces missing from the table are skipped, as are
                    // compatible ones; only known, incompatible interfaces add an error.
                    if (versionsToCheck.ContainsKey(k) && !service.Value.Compatible)
                    {
                        string expected = versionsToCheck[k];
                        string installed = service.Value.InstalledVersion;
                        result.Add(new Status(Severity.ERROR, string.Format("Interface {0} is not compatible. Expected {1}, is {2}", k, expected, installed)));
                    } 
                }
            }

            return result;
        }
    }
}
