// Stand-in for the Jazz SDK's com.ibm.team.foundation.core.operations (the base class of the client's operations).
using com.ibm.team.foundation.core.operationrunner;

namespace com.ibm.team.foundation.core.operations {

    /// <summary>An operation of the client: Run does its work, reporting to the monitor, and tells whether it was done.</summary>
    public abstract class AbstractOperation {
        public abstract bool Run(IProgressMonitor monitor);
    }
}
