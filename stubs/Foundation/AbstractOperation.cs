// Stand-in for the Jazz SDK's com.ibm.team.foundation.core.operations.AbstractOperation (an operation run with a progress monitor).
using com.ibm.team.foundation.core.operationrunner;

namespace com.ibm.team.foundation.core.operations {

    public abstract class AbstractOperation {
        /// <summary>Runs the operation; false when it was cancelled or had nothing to do.</summary>
        public abstract bool Run(IProgressMonitor monitor);
    }
}
