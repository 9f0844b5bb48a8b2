/*
 * Checks that log collection lists the exact folder holding the sandbox daemon's configuration,
 * and that a debug log exists there. Reflection resets a private static flag, then the test gets
 * the ContributeLogPaths instance and registers its listener on the sandbox, before comparing
 * against the daemon found for that sandbox.
 */
using System.IO;
using System.Reflection;
using com.ibm.team.filesystem.client;
using com.ibm.team.filesystem.service.fsdaemon;
using com.ibm.team.foundation.core.tracing;
using Xunit;

namespace FilesystemClient.Tests
{
    public class DiagnosticsTests
    {
        [Fact]
        public void TheLogCollectionGetsTheDaemonConfigurationPath()
        {
            using (StandIn standIn = new StandIn())
            {
                // ContributeLogPaths binds to one daemon per process: let this test be the one it binds to
                typeof(ContributeLogPaths).GetField("bInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

                ContributeLogPaths paths = ContributeLogPaths.Instance;
                ContributeLogPaths.registerEventListener(standIn.Sandbox);

                string configuration = FilesystemDaemon.Find(standIn.Sandbox).ConfigurationPath;
                // The collected list must hold the configuration folder's own path, matched as a
                // whole string.
                Assert.Contains(configuration, Logger.CollectLogFiles());
                Assert.True(File.Exists(Path.Combine(configuration, FilesystemDaemon.DEBUG_LOG)));
            }
        }
    }
}
