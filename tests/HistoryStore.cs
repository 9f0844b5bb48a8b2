using System;
using System.IO;
using com.ibm.team.filesystem.common.events;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler matches this attribute by name and namespace, so it must stay in
    /// System.Runtime.CompilerServices for [ModuleInitializer] to be honoured.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace FilesystemClient.Tests
{
    /// <summary>
    /// The sandbox history of a test run is kept in a folder of its own (not the user's), set before any test
    /// can open the history store, and removed when the run ends.
    /// </summary>
    internal static class HistoryStore
    {
        /// <summary>
        /// This runs once when the assembly loads, before any test, so the variable is set before
        /// the history store can read it.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseAFolderOfTheRun()
        {
            // A new GUID per run keeps concurrent or successive runs from sharing a folder.
            string folder = Path.Combine(Path.GetTempPath(), "fsclient-history-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(SandboxHistoryPersistenceManager.HistoryDirVariable, folder);
            EventHandler remove = (o, e) => {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            };
            // Both events are hooked and whichever fires second finds the folder gone, so the
            // Exists check keeps it from throwing.
            AppDomain.CurrentDomain.DomainUnload += remove;
            AppDomain.CurrentDomain.ProcessExit += remove;
        }
    }
}
