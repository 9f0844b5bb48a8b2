// Stand-in for the Jazz SDK's com.ibm.team.filesystem.common.events (filesystem events and the sandbox activity data they carry).
using System;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.repository.common;

namespace com.ibm.team.filesystem.common.events
{
    /// <summary>
    /// A workspace tracked for a sandbox: it is activated again when the sandbox logs in to its repository.
    /// </summary>
    public class TrackedWorkspaceData
    {
        public TrackedWorkspaceData()
        {
        }

        public TrackedWorkspaceData(string sandbox, string repositoryURI, string workspaceId)
        {
            Sandbox = sandbox;
            RepositoryURI = repositoryURI;
            WorkspaceId = workspaceId;
        }

        public string Sandbox { get; set; }
        public string RepositoryURI { get; set; }
        public string WorkspaceId { get; set; }
    }

    /// <summary>
    /// The sync view filter settings stored for a sandbox (an opaque string kept by the history).
    /// </summary>
    public class FilterStorageData
    {
        public FilterStorageData()
        {
        }

        public FilterStorageData(string sandbox, string filterData)
        {
            Sandbox = sandbox;
            FilterData = filterData;
        }

        public string Sandbox { get; set; }
        public string FilterData { get; set; }
    }

    /// <summary>
    /// Arguments of the track / do-not-track workspace and store filter data events.
    /// </summary>
    public class SandboxWorkspaceActivityEventArgs : EventArgs
    {
        public TrackedWorkspaceData trackedWorkspace;
        public FilterStorageData filterData;

        public SandboxWorkspaceActivityEventArgs(TrackedWorkspaceData trackedWorkspace)
        {
            this.trackedWorkspace = trackedWorkspace;
        }

        public SandboxWorkspaceActivityEventArgs(FilterStorageData filterData)
        {
            this.filterData = filterData;
        }
    }

    /// <summary>
    /// Arguments of the sandbox connected / disconnected events.
    /// </summary>
    public class SandboxEventArgs : EventArgs
    {
        public readonly string sandbox;
        public readonly SandboxWorkingCopy workingCopy;

        public SandboxEventArgs(string sandbox, SandboxWorkingCopy workingCopy)
        {
            this.sandbox = sandbox;
            this.workingCopy = workingCopy;
        }
    }

    /// <summary>
    /// Arguments of the new change set event.
    /// </summary>
    public class NewChangeSetEventArgs : EventArgs
    {
        public readonly string repositoryUrl;
        public readonly string changeSetId;
        public readonly string componentId;
        public readonly string workspaceId;

        public NewChangeSetEventArgs(string repositoryUrl, string changeSetId, string componentId, string workspaceId)
        {
            this.repositoryUrl = repositoryUrl;
            this.changeSetId = changeSetId;
            this.componentId = componentId;
            this.workspaceId = workspaceId;
        }
    }

    /// <summary>
    /// Process-wide hub of the filesystem events: listeners subscribe to the events, the client raises them
    /// through the On... methods.
    /// </summary>
    public class FilesystemEventMediator
    {
        private static readonly FilesystemEventMediator instance = new FilesystemEventMediator();

        public static FilesystemEventMediator DefaultInstance
        {
            get { return instance; }
        }

        public event EventHandler<SandboxWorkspaceActivityEventArgs> TrackWorkspace;
        public event EventHandler<SandboxWorkspaceActivityEventArgs> DoNotTrackWorkspace;
        public event EventHandler<SandboxWorkspaceActivityEventArgs> StoreFilterData;
        public event EventHandler<SandboxLoginEventArgs> SandboxLoggedIn;
        public event EventHandler<SandboxEventArgs> SandboxConnected;
        public event EventHandler<SandboxEventArgs> SandboxDisconnected;
        public event EventHandler<NewChangeSetEventArgs> NewChangeSetAdded;

        public void OnTrackWorkspace(object sender, TrackedWorkspaceData workspace)
        {
            EventHandler<SandboxWorkspaceActivityEventArgs> handler = TrackWorkspace;
            if (handler != null)
                handler(sender, new SandboxWorkspaceActivityEventArgs(workspace));
        }

        public void OnDoNotTrackWorkspace(object sender, TrackedWorkspaceData workspace)
        {
            EventHandler<SandboxWorkspaceActivityEventArgs> handler = DoNotTrackWorkspace;
            if (handler != null)
                handler(sender, new SandboxWorkspaceActivityEventArgs(workspace));
        }

        public void OnStoreFilterData(object sender, FilterStorageData filterData)
        {
            EventHandler<SandboxWorkspaceActivityEventArgs> handler = StoreFilterData;
            if (handler != null)
                handler(sender, new SandboxWorkspaceActivityEventArgs(filterData));
        }

        public void OnSandboxLoggedIn(string sandbox, ITeamRepository repository)
        {
            EventHandler<SandboxLoginEventArgs> handler = SandboxLoggedIn;
            if (handler != null)
                handler(this, new SandboxLoginEventArgs(sandbox, repository));
        }

        public void OnSandboxConnected(SandboxWorkingCopy sandbox)
        {
            EventHandler<SandboxEventArgs> handler = SandboxConnected;
            if (handler != null)
                handler(this, new SandboxEventArgs(sandbox == null ? null : sandbox.DisplayName, sandbox));
        }

        public void OnSandboxDisconnected(string sandbox)
        {
            EventHandler<SandboxEventArgs> handler = SandboxDisconnected;
            if (handler != null)
                handler(this, new SandboxEventArgs(sandbox, null));
        }

        public void OnNewChangeSetAdded(object sender, string repositoryUrl, string changeSetId, string componentId, string workspaceId)
        {
            EventHandler<NewChangeSetEventArgs> handler = NewChangeSetAdded;
            if (handler != null)
                handler(sender, new NewChangeSetEventArgs(repositoryUrl, changeSetId, componentId, workspaceId));
        }
    }
}
