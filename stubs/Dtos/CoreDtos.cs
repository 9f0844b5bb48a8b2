// Stand-in for the Jazz SDK's com.ibm.team.filesystem.rest.client.core (the daemon's core answer classes: paths, shares, components, workspaces, locks).

namespace com.ibm.team.filesystem.rest.client.core
{
    /// <summary>A path as its segments.</summary>
    public class PathDTO
    {
        public string[] Segments { get; set; }

        /// <summary>The path as a '/' separated string.</summary>
        public static implicit operator string(PathDTO path)
        {
            return path == null || path.Segments == null ? null : string.Join("/", path.Segments);
        }

        public override string ToString()
        {
            return this;
        }
    }

    /// <summary>A file or folder of a sandbox: the sandbox and the path inside it.</summary>
    public class ShareableDTO
    {
        public string SandboxPath { get; set; }
        public PathDTO RelativePath { get; set; }
    }

    /// <summary>A share (a root folder of a component loaded in a sandbox).</summary>
    public class ShareDTO
    {
        public string SandboxPath { get; set; }
        public PathDTO Path { get; set; }
        public string RepositoryId { get; set; }
        public string ContextItemId { get; set; }
        public string ContextName { get; set; }
        public bool IsWorkspaceContext { get; set; }
        public string ComponentItemId { get; set; }
        public string ComponentName { get; set; }
        public string RootVersionableItemId { get; set; }
        public bool IsLoadedWithAnotherName { get; set; }
    }

    /// <summary>A component.</summary>
    public class ComponentDTO
    {
        public string ItemId { get; set; }
    }

    /// <summary>The owner of a component (a contributor or a process area).</summary>
    public class OwnerDTO
    {
        public string ItemId { get; set; }
    }

    /// <summary>A baseline.</summary>
    public class BaselineDTO
    {
        public string ItemId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string ComponentItemId { get; set; }
    }

    /// <summary>A component of a workspace.</summary>
    public class WorkspaceComponentDTO
    {
        public string ItemId { get; set; }
        public string Name { get; set; }
        public OwnerDTO Owner { get; set; }
        public string RootFolder { get; set; }
        public BaselineDTO Baseline { get; set; }
        public com.ibm.team.filesystem.rest.client.sync.ReadScopeDTO ReadScope { get; set; }
    }

    /// <summary>A workspace or stream with its components.</summary>
    public class WorkspaceDetailsDTO
    {
        public string ItemId { get; set; }
        public string RepositoryURL { get; set; }
        public string Name { get; set; }
        public bool Stream { get; set; }
        public WorkspaceFlowEntryDTO[] FlowEntries { get; set; }
        public WorkspaceComponentDTO[] Components { get; set; }
        public com.ibm.team.filesystem.rest.client.sync.ReadScopeDTO ReadScope { get; set; }
    }

    /// <summary>A flow target of a workspace.</summary>
    public class WorkspaceFlowEntryDTO
    {
        public string WorkspaceItemId { get; set; }
        public bool CurrentFlow { get; set; }
    }

    /// <summary>A file whose encoding could not be determined or applied.</summary>
    public class EncodingErrorDTO
    {
        public ShareableDTO Shareable { get; set; }
        public bool DirectionProvided { get; set; }
    }

    /// <summary>A file with inconsistent line delimiters.</summary>
    public class LineDelimiterErrorDTO
    {
        public ShareDTO Share { get; set; }
        public PathDTO FileName { get; set; }
    }

    /// <summary>A contributor id with its name.</summary>
    public class ContributorNameDTO
    {
        public string ContributorItemId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A locked file or folder of a sandbox.</summary>
    public class LockedShareableDTO
    {
        public ShareableDTO LockedShareable { get; set; }
        public string VersionableItemId { get; set; }
        public string ComponentItemId { get; set; }
        public string StreamItemId { get; set; }
    }

    /// <summary>The locks of a stream, by component.</summary>
    public class StreamLockReportDTO
    {
        public string StreamItemId { get; set; }
        public string StreamName { get; set; }
        public ComponentLockReportDTO[] ComponentLockReports { get; set; }
    }

    /// <summary>The locks of a component.</summary>
    public class ComponentLockReportDTO
    {
        public string ComponentItemId { get; set; }
        public VersionableLockDTO[] VersionableLocks { get; set; }
    }

    /// <summary>A lock on a file or folder and who holds it.</summary>
    public class VersionableLockDTO
    {
        public string VersionableItemId { get; set; }
        public string ContributorItemId { get; set; }
    }

    /// <summary>A status as the daemon reports it (severity as in Status: 0 ok, 1 info, 2 warning, 4 error).</summary>
    public class StatusDTO
    {
        public int Severity { get; set; }
        public string Message { get; set; }
    }
}
