// Stand-in for the Jazz SDK's com.ibm.team.foundation.core.EnvironmentUtil (where the client keeps its files under the user's profile).
using System;
using System.IO;

namespace com.ibm.team.foundation.core {

    public static class EnvironmentUtil {
        /// <summary>The client's folder under the user's application data folder (the temp folder when there is none), ending with a separator.</summary>
        public static string GetRelativeApplicationDirectory() {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(appData)) {
                appData = Path.GetTempPath();
            }
            return Path.Combine(Path.Combine(appData, "IBM"), "FilesystemClient") + Path.DirectorySeparatorChar;
        }
    }
}
