// Stand-in for the Jazz SDK's com.ibm.team.filesystem.rest (the repository's rich client filesystem REST service).
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.foundation.core.operationrunner;

namespace com.ibm.team.filesystem.rest
{
    /// <summary>
    /// Filesystem service of the repository used by the rich client.
    /// </summary>
    public interface IFilesystemRichClientRestService
    {
        /// <summary>
        /// The annotation (blame) of a file: one entry per line of the file.
        /// </summary>
        string[] getBlame(ParmsGetBlame parms, IProgressMonitor monitor);
    }
}
