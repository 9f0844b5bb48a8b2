// Stand-in for the Jazz SDK's progress monitors of com.ibm.team.foundation.core.operationrunner (IProgressMonitor, NullProgressMonitor, SubProgressMonitor, ProgressMonitorUtil).
using System;

namespace com.ibm.team.foundation.core.operationrunner {

    /// <summary>Progress of a running operation, in ticks of work.</summary>
    public interface IProgressMonitor {
        /// <summary>Starts the work: its name and its total number of ticks.</summary>
        void BeginWork(string name, int totalWork);
        /// <summary>Reports that <paramref name="work"/> more ticks are done.</summary>
        void Worked(int work);
        /// <summary>The work is finished.</summary>
        void Done();
        /// <summary>The name of the step being done now.</summary>
        string Subtask { get; set; }
        /// <summary>Set when the user asked to cancel the operation.</summary>
        bool IsCanceled { get; set; }
    }

    /// <summary>A monitor that shows nothing; it only keeps its state.</summary>
    public class NullProgressMonitor : IProgressMonitor {
        public int TotalWork { get; private set; }
        public int WorkDone { get; private set; }
        public string Subtask { get; set; }
        public bool IsCanceled { get; set; }

        public void BeginWork(string name, int totalWork) {
            TotalWork = totalWork;
            WorkDone = 0;
        }

        public void Worked(int work) {
            WorkDone += work;
        }

        public void Done() {
            WorkDone = TotalWork;
        }
    }

    /// <summary>
    /// A monitor for a part of a parent monitor's work: <c>ticks</c> ticks of the parent, whatever total work
    /// the part declares in its own BeginWork.
    /// </summary>
    public class SubProgressMonitor : IProgressMonitor {
        private readonly IProgressMonitor parent;
        private readonly int ticks;
        private int totalWork;
        private int workDone;
        private int forwarded;
        private bool done;

        public SubProgressMonitor(IProgressMonitor parent, int ticks) {
            this.parent = parent ?? new NullProgressMonitor();
            this.ticks = ticks < 0 ? 0 : ticks;
        }

        public void BeginWork(string name, int totalWork) {
            this.totalWork = totalWork;
            this.workDone = 0;
            if (!string.IsNullOrEmpty(name)) {
                parent.Subtask = name;
            }
        }

        public void Worked(int work) {
            if (done || totalWork <= 0 || work <= 0) {
                return;
            }
            workDone = Math.Min(totalWork, workDone + work);
            Forward((int)((long)ticks * workDone / totalWork));
        }

        public void Done() {
            if (done) {
                return;
            }
            Forward(ticks);
            done = true;
        }

        private void Forward(int parentTicks) {
            int delta = parentTicks - forwarded;
            if (delta > 0) {
                forwarded += delta;
                parent.Worked(delta);
            }
        }

        public string Subtask {
            get { return parent.Subtask; }
            set { parent.Subtask = value; }
        }

        public bool IsCanceled {
            get { return parent.IsCanceled; }
            set { parent.IsCanceled = value; }
        }
    }

    /// <summary>Monitor operations that accept a null monitor.</summary>
    public static class ProgressMonitorUtil {
        /// <summary>Begins the work on the monitor (a NullProgressMonitor if null) and returns it.</summary>
        public static IProgressMonitor BeginWork(IProgressMonitor monitor, string name, int totalWork) {
            if (monitor == null) {
                monitor = new NullProgressMonitor();
            }
            monitor.BeginWork(name, totalWork);
            return monitor;
        }

        public static void Done(IProgressMonitor monitor) {
            if (monitor != null) {
                monitor.Done();
            }
        }

        /// <summary>Throws an OperationCanceledException when the monitor was canceled.</summary>
        public static void CheckCancel(IProgressMonitor monitor) {
            if (monitor != null && monitor.IsCanceled) {
                throw new OperationCanceledException();
            }
        }
    }
}
