// Stand-in for the Jazz SDK's com.ibm.team.foundation.core.events (events whose handlers get a progress monitor).
using System;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.status;

namespace com.ibm.team.foundation.core.events {

    public delegate void ProgressMonitorEventHandler<T>(object sender, T e, com.ibm.team.foundation.core.operationrunner.IProgressMonitor monitor);

    public static class ProgressMonitorEvents {
        /// <summary>
        /// Calls each handler with its share of the monitor. A handler that throws does not stop the others:
        /// its exception is added to <paramref name="status"/> as an error.
        /// </summary>
        public static void RaiseEvent<T>(Delegate[] handlers, object sender, T args, IProgressMonitor monitor, MultiStatus status) {
            if (handlers == null || handlers.Length == 0) {
                ProgressMonitorUtil.Done(monitor);
                return;
            }
            monitor = ProgressMonitorUtil.BeginWork(monitor, string.Empty, handlers.Length);
            try {
                foreach (Delegate handler in handlers) {
                    IProgressMonitor sub = new SubProgressMonitor(monitor, 1);
                    try {
                        ProgressMonitorEventHandler<T> typed = handler as ProgressMonitorEventHandler<T>;
                        if (typed != null) {
                            typed(sender, args, sub);
                        } else {
                            handler.DynamicInvoke(sender, args, sub);
                        }
                    } catch (Exception e) {
                        Exception cause = (e is System.Reflection.TargetInvocationException && e.InnerException != null) ? e.InnerException : e;
                        if (status != null) {
                            status.Add(new Status(Severity.ERROR, cause.Message, cause));
                        }
                    } finally {
                        sub.Done();
                    }
                }
            } finally {
                monitor.Done();
            }
        }
    }
}
