// Stand-in for the Jazz SDK's operation runner (com.ibm.team.foundation.core.operationrunner: OperationRunner, IProgressViewer, HiddenProgressViewer).
using System;
using System.Diagnostics;
using System.Threading;

namespace com.ibm.team.foundation.core.operationrunner {

    /// <summary>Shows the progress of the operations of a runner: it hands out the monitor they report to.</summary>
    public interface IProgressViewer {
        IProgressMonitor CreateProgressMonitor(string operationName);
    }

    /// <summary>A viewer that shows nothing.</summary>
    public class HiddenProgressViewer : IProgressViewer {
        public IProgressMonitor CreateProgressMonitor(string operationName) {
            return new NullProgressMonitor();
        }
    }

    /// <summary>Runs a delegate with an argument and a progress monitor on a background thread.</summary>
    public class OperationRunner<TArg, TResult> {
        public delegate TResult RunWithProgress(TArg arg, IProgressMonitor monitor);

        /// <summary>Called on the background thread when the operation ended: its result, or the exception it threw.</summary>
        public delegate void RunCompleted(TResult result, Exception error);

        private readonly IProgressViewer viewer;

        public OperationRunner(IProgressViewer viewer) {
            this.viewer = viewer;
        }

        /// <summary>Runs the operation now on a background thread.</summary>
        public Thread Run(RunWithProgress operation, TArg arg, RunCompleted completed) {
            return Schedule(0, operation, arg, completed);
        }

        /// <summary>Runs the operation on a background thread after <paramref name="delayMilliseconds"/>.</summary>
        public Thread Schedule(int delayMilliseconds, RunWithProgress operation, TArg arg, RunCompleted completed) {
            if (operation == null) {
                throw new ArgumentNullException("operation");
            }
            Thread thread = new Thread(() => {
                if (delayMilliseconds > 0) {
                    Thread.Sleep(delayMilliseconds);
                }
                Execute(operation, arg, completed);
            });
            thread.IsBackground = true;
            thread.Name = "OperationRunner";
            thread.Start();
            return thread;
        }

        private void Execute(RunWithProgress operation, TArg arg, RunCompleted completed) {
            IProgressMonitor monitor = viewer != null ? viewer.CreateProgressMonitor(operation.Method.Name) : null;
            if (monitor == null) {
                monitor = new NullProgressMonitor();
            }
            TResult result = default(TResult);
            Exception error = null;
            try {
                result = operation(arg, monitor);
            } catch (Exception e) {
                error = e;
                Trace.WriteLine("OperationRunner: operation failed: " + e);
            }
            if (completed != null) {
                completed(result, error);
            }
        }
    }
}
