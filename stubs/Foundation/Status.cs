// Stand-in for the Jazz SDK's status objects (com.ibm.team.foundation.core.status.Severity, operationrunner Status and MultiStatus).
using System;
using System.Collections.Generic;
using System.Text;
using com.ibm.team.foundation.core.status;

namespace com.ibm.team.foundation.core.status {

    /// <summary>Severity of a status; a larger value is worse.</summary>
    public enum Severity {
        OK = 0,
        Ok = OK,
        INFO = 1,
        WARNING = 2,
        ERROR = 4,
        CANCEL = 8
    }
}

namespace com.ibm.team.foundation.core.operationrunner {

    /// <summary>The outcome of an operation: a severity, a message and maybe the exception behind it.</summary>
    public class Status {
        public static readonly Status OK_STATUS = new Status(Severity.OK, "OK");

        private readonly Severity severity;

        public Status(Severity severity, string message) : this(severity, message, null) {
        }

        public Status(Severity severity, string message, Exception exception) {
            this.severity = severity;
            Message = message;
            Exception = exception;
        }

        public virtual Severity Severity {
            get { return severity; }
        }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }

        public override string ToString() {
            string s = Severity + ": " + Message;
            if (Exception != null) {
                s += " (" + Exception.GetType().Name + ": " + Exception.Message + ")";
            }
            return s;
        }
    }

    /// <summary>A status made of child statuses; its severity is the worst of its children.</summary>
    public class MultiStatus : Status {
        private readonly List<Status> children = new List<Status>();

        public MultiStatus(string message) : base(Severity.OK, message) {
        }

        public void Add(Status status) {
            if (status != null) {
                lock (children) {
                    children.Add(status);
                }
            }
        }

        public Status[] Children {
            get { lock (children) { return children.ToArray(); } }
        }

        public override Severity Severity {
            get {
                Severity worst = Severity.OK;
                foreach (Status child in Children) {
                    if (child.Severity > worst) {
                        worst = child.Severity;
                    }
                }
                return worst;
            }
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder(base.ToString());
            foreach (Status child in Children) {
                sb.Append(Environment.NewLine).Append("  ").Append(child.ToString());
            }
            return sb.ToString();
        }
    }
}
