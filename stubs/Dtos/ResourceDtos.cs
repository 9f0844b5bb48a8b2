// Stand-in for the Jazz SDK's com.ibm.team.filesystem.rest.client.resource (the daemon's answers about sandbox resources).
using com.ibm.team.filesystem.rest.client.core;

namespace com.ibm.team.filesystem.rest.client.resource
{
    /// <summary>The properties of a sandbox resource.</summary>
    public class ResourcePropertiesDTO
    {
        public PathDTO FullPath { get; set; }
        public ShareableDTO Path { get; set; }
        public bool Shared { get; set; }
        public bool Ignored { get; set; }
        public ShareDTO Share { get; set; }
        public string ItemId { get; set; }
        public string StateId { get; set; }
        /// <summary>The kind of versionable ("file", "folder", "symbolic_link"); null when not shared.</summary>
        public string VersionableItemType { get; set; }
        public string MimeType { get; set; }
    }

    /// <summary>The properties of several sandbox resources.</summary>
    public class ResourcesDTO
    {
        public ResourcePropertiesDTO[] ResourceProperties { get; set; }
    }

    /// <summary>Result of changing resource properties: cancelled when an invalid MIME type was refused.</summary>
    public class ResourcePropertyChangeResultDTO
    {
        public bool Cancelled { get; set; }
    }

    /// <summary>The sandbox paths of the requested file system paths (entries may be null).</summary>
    public class SandboxPathsResultDTO
    {
        public ShareableDTO[] Paths { get; set; }
    }
}
