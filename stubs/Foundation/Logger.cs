// Stand-in for the Jazz SDK's com.ibm.team.foundation.core.tracing.Logger (trace settings and the log files collected for a diagnostic zip).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace com.ibm.team.foundation.core.tracing {

    public class Logger {
        private static readonly Logger defaultInstance = new Logger();
        private static readonly List<string> logFilesToZip = new List<string>();

        /// <summary>Raised when the log files are collected: listeners then call AddLogFileToZip.</summary>
        public static event EventHandler FireContributePaths;

        private Logger() {
            Timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            LastKnownTraceSwitch = new TraceSwitch("RTCTraceLevel", "The trace level last set for the Jazz client");
        }

        public static Logger DefaultInstance {
            get { return defaultInstance; }
        }

        /// <summary>Time stamp of this logging session (used in log file names).</summary>
        public string Timestamp { get; private set; }

        /// <summary>The trace level last set for the client.</summary>
        public TraceSwitch LastKnownTraceSwitch { get; set; }

        /// <summary>Adds a log file (or folder) to those collected for the diagnostic zip.</summary>
        public static void AddLogFileToZip(string path) {
            if (string.IsNullOrEmpty(path)) {
                return;
            }
            lock (logFilesToZip) {
                if (!logFilesToZip.Contains(path)) {
                    logFilesToZip.Add(path);
                }
            }
        }

        /// <summary>Asks the listeners for their log paths and returns all paths collected.</summary>
        public static string[] CollectLogFiles() {
            EventHandler handler = FireContributePaths;
            if (handler != null) {
                handler(defaultInstance, EventArgs.Empty);
            }
            lock (logFilesToZip) {
                return logFilesToZip.ToArray();
            }
        }
    }
}
