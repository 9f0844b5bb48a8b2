// Stand-in for the Jazz SDK's com.ibm.team.filesystem.service.internal.rest (the repository's file content service).
using com.ibm.team.foundation.core.operationrunner;

namespace com.ibm.team.filesystem.service.@internal.rest
{
    /// <summary>
    /// Content service of the repository: the bytes of a file state.
    /// </summary>
    public interface IFilesystemContentService
    {
        byte[] getContent(ParmsGetContentForFileState parms, string workspaceId, string componentId, IProgressMonitor monitor);
    }

    /// <summary>
    /// The file state whose content is asked for.
    /// </summary>
    public class ParmsGetContentForFileState
    {
        public string itemId;
        public string stateId;
    }
}
