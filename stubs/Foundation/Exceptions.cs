// Stand-in for the Jazz SDK's com.ibm.team.foundation.core.exception (exceptions carrying server-side details).
using System;

namespace com.ibm.team.foundation.core.exception {

    /// <summary>One detail of a CoreException, e.g. the description of a remote exception.</summary>
    public class ExceptionDetail {
        public string Description { get; set; }
    }

    public class CoreException : Exception {
        public CoreException(string message, ExceptionDetail[] details, Exception innerException) : base(message, innerException) {
            Details = details;
        }

        public ExceptionDetail[] Details { get; private set; }
    }
}
