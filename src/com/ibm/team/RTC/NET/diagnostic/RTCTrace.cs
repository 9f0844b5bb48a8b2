/*
 * Writes timestamped diagnostic lines for the executing assembly to System.Diagnostics.Trace. The
 * static constructor creates a TraceSwitch named after the assembly, whose level
 * AssemblyTraceLevel reads and sets, and copies the Logger's default Timestamp. Msg writes when
 * this switch or the Logger's last known switch allows the level; Exception writes regardless of
 * level.
 */
#region

using System;
using System.Diagnostics;
using System.Reflection;

using com.ibm.team.foundation.core.tracing;

#endregion

namespace com.ibm.team.RTC.NET.diagnostic
{
    /// <summary>
    /// Summary description for RTCTrace.
    /// </summary>
    internal class RTCTrace
    {
        #region Members

        private static readonly string switchName;
        private static readonly AssemblyName assemblyName;
        private static readonly TraceSwitch traceSwitch;
        #endregion
        #region Static Methods

        public static String Timestamp
        {
            get;
            set;
        }
        static RTCTrace()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            assemblyName = assembly.GetName();
            // An assembly named "X" gets a switch named "XTraceLevel".
            switchName = assemblyName.Name + "TraceLevel";
            traceSwitch = new TraceSwitch(switchName, "The Switch for assemly" + assemblyName.FullName);
            Timestamp = Logger.DefaultInstance.Timestamp;
        }

        #endregion
        #region Static Properties

        internal static TraceLevel AssemblyTraceLevel
        {
            get { return traceSwitch.Level; }
            set { traceSwitch.Level = value; }
        }

        #endregion
        #region Static Methods

        internal static void Exception(Exception ex)
        {
            // The prefix is local time as month/day/year with 24-hour clock, then the assembly's
            // short name; the Timestamp property plays no part here.
            string timestamp = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
            string prefix = timestamp + " " + assemblyName.Name;

            string sTrace = String.Format("Exception {0} occurred; Message: {1}; Stack Trace: {2}", ex.GetType().ToString(),
                ex.Message, ex.StackTrace);

            // No level check, so exceptions are traced even when both switches are Off.
            Trace.WriteLine(sTrace, prefix);
        }

        internal static void Msg(TraceLevel level, string s)
        {
            string timestamp = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
            string prefix = timestamp + " " + assemblyName.Name;

            // TraceLevel rises Off, Error, Warning, Info, Verbose, so a switch at Info passes
            // Error to Info but not Verbose; Error messages pass even with both switches Off.
            Trace.WriteLineIf(traceSwitch.Level >= level || Logger.DefaultInstance.LastKnownTraceSwitch.Level >= level || level == TraceLevel.Error, s, prefix);
        }

        internal static void Msg(TraceLevel level, object o)
        {
            string timestamp = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
            string prefix = timestamp + " " + assemblyName.Name;

            Trace.WriteLineIf(traceSwitch.Level >= level || Logger.DefaultInstance.LastKnownTraceSwitch.Level >= level || level == TraceLevel.Error, o, prefix);
        }
        #endregion
    }
}
