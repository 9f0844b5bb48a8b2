/*
 * Classifies an artifact as outgoing, incoming or suspended.
 */
namespace com.ibm.team.filesystem.client.operations
{
    public enum ArtifactStatus
    {
        Outgoing,
        Incoming,
        Suspended
    }
}
