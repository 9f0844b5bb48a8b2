// Stand-in for the Jazz SDK's com.ibm.team.scm.common.events (SCM events: workspaces and streams refreshed, components deleted from a workspace).
using System;
using System.Collections.Generic;
using com.ibm.team.repository.common;
using com.ibm.team.scm;
using com.ibm.team.scm.common;

namespace com.ibm.team.scm.common.events {

    public class WorkspaceRefreshedEventArgs : EventArgs {
        public WorkspaceRefreshedEventArgs(ITeamRepository repository, string workspaceItemId, WorkspaceWorkingCopy workspace) {
            Repository = repository;
            WorkspaceItemId = workspaceItemId;
            Workspace = workspace;
        }

        public ITeamRepository Repository { get; private set; }
        public string WorkspaceItemId { get; private set; }
        /// <summary>The refreshed workspace; null for a stream.</summary>
        public WorkspaceWorkingCopy Workspace { get; private set; }
    }

    public class ComponentsDeletedEventArgs : EventArgs {
        public ComponentsDeletedEventArgs(ITeamRepository repository, Workspace workspace, List<string> componentItemIds) {
            Repository = repository;
            Workspace = workspace;
            ComponentItemIds = componentItemIds;
        }

        public ITeamRepository Repository { get; private set; }
        public Workspace Workspace { get; private set; }
        public List<string> ComponentItemIds { get; private set; }
    }

    public partial class ScmEventMediator {
        public event EventHandler<WorkspaceRefreshedEventArgs> WorkspaceRefreshed;
        public event EventHandler<WorkspaceRefreshedEventArgs> StreamRefreshed;
        public event EventHandler<ComponentsDeletedEventArgs> ComponentDeleted;

        public void OnWorkspaceRefreshed(WorkspaceWorkingCopy workspace) {
            EventHandler<WorkspaceRefreshedEventArgs> handler = WorkspaceRefreshed;
            if (handler != null) {
                handler(this, new WorkspaceRefreshedEventArgs(workspace.Repository, workspace.Workspace.ItemId, workspace));
            }
        }

        public void OnStreamRefreshed(ITeamRepository repository, string streamItemId) {
            EventHandler<WorkspaceRefreshedEventArgs> handler = StreamRefreshed;
            if (handler != null) {
                handler(this, new WorkspaceRefreshedEventArgs(repository, streamItemId, null));
            }
        }

        public void OnComponentDeleted(ITeamRepository repository, Workspace workspace, List<string> componentItemIds) {
            EventHandler<ComponentsDeletedEventArgs> handler = ComponentDeleted;
            if (handler != null) {
                handler(this, new ComponentsDeletedEventArgs(repository, workspace, componentItemIds));
            }
        }
    }
}
