// Stand-in for the Jazz SDK's com.ibm.team.filesystem.rest.client.share (the daemon's answer of the share call).
using com.ibm.team.filesystem.rest.client.core;

namespace com.ibm.team.filesystem.rest.client.share
{
    /// <summary>Result of sharing folders into a component: the shares made.</summary>
    public class ShareResultDTO
    {
    }
}
