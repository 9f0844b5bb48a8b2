// Stand-in for the Jazz SDK's com.ibm.team.foundation.core.operations (the operation a caller runs with a progress monitor).
using com.ibm.team.foundation.core.operationrunner;

namespace com.ibm.team.foundation.core.operations
{
    /// <summary>An operation: Run does its work and answers whether it went through (false when cancelled).</summary>
    public abstract class AbstractOperation
    {
        public abstract bool Run(IProgressMonitor monitor);
    }
}
