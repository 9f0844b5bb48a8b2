// The stand-in filesystem daemon: sync view handlers (refresh, join, description, status counts) and its notifications to the client when the sync view of its sandbox changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;
using com.ibm.team.repository.service;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public partial class FilesystemDaemon
    {
        public const string SYNC_VIEW_NOTIFICATION = "SyncViewDTORefreshNotification";
        public const string NEW_CHANGE_SET_NOTIFICATION = "NewChangeSetDTORefreshNotification";

        private readonly object notifiedLock = new object();
        /// <summary>The sync view as the client was last told of it (empty before anything was loaded).</summary>
        private string notifiedSyncView = String.Empty;
        /// <summary>The outgoing change sets the client was last told of.</summary>
        private HashSet<string> notifiedChangeSets = new HashSet<string>();

        /// <summary>The sync view after finding the local changes on disk again.</summary>
        public SyncViewDTO getRefreshSyncView(IProgressMonitor monitor)
        {
            State.Refresh(null);
            return getSyncView(monitor);
        }

        /// <summary>The sync view of the loaded components only.</summary>
        public SyncViewDTO getJoinSyncView(IProgressMonitor monitor)
        {
            SyncViewDTO view = getSyncView(monitor);
            foreach (WorkspaceSyncDTO workspace in view.Workspaces)
            {
                workspace.Components = workspace.Components.Where(c => c.Loaded).ToArray();
            }
            return view;
        }

        /// <summary>Names the sync view: each workspace with the flow target it is compared with.</summary>
        public DescriptionSyncDTO getSyncDescription(ParmsSyncDescription parms, IProgressMonitor monitor)
        {
            SandboxState state = State;
            if (!SameSandbox(parms.id, state.Root))
            {
                throw new TeamRepositoryException(String.Format("The sync view {0} is not the one of {1}.", parms.id, state.Root));
            }
            return new DescriptionSyncDTO() {
                Items = SyncView(state).Workspaces.Select(w => new DescriptionItemSyncDTO() {
                    Value = w.TargetWorkspaceItemId == null ? w.WorkspaceName : String.Format("{0} -> {1}", w.WorkspaceName, TargetName(w))
                }).ToArray()
            };
        }

        /// <summary>The counts of the sync view: unresolved and conflicting items, change sets, baselines and components going either way.</summary>
        public SyncStatusDTO getSyncStatus(IProgressMonitor monitor)
        {
            SandboxState state = State;
            List<ComponentSyncDTO> components = getSyncView(monitor).Workspaces.SelectMany(w => w.Components).ToList();
            List<UnresolvedFolderSyncDTO> unresolved = components.Where(c => c.Loaded).SelectMany(c => c.Unresolved ?? new UnresolvedFolderSyncDTO[0]).ToList();
            HashSet<string> changedHere = new HashSet<string>(components.SelectMany(c => c.OutgoingChangeSetsAfterBasis ?? new ChangeSetSyncDTO[0])
                .SelectMany(Changes).Select(c => c.VersionableItemId)
                .Concat(unresolved.SelectMany(f => f.LocalChanges ?? new LocalChangeSyncDTO[0]).Select(c => c.TargetVersionableItemId)));
            int outgoingBaselines = 0, componentChanges = 0;
            foreach (SandboxWorkspace sandboxWorkspace in state.Workspaces.ToList())
            {
                RepositoryStandIn server = Server(sandboxWorkspace.RepositoryUrl);
                lock (server)
                {
                    RepoWorkspace workspace = Workspace(server, sandboxWorkspace.WorkspaceItemId);
                    RepoWorkspace target = server.FindWorkspace(workspace.CurrentFlowTargetId ?? workspace.DefaultFlowTargetId);
                    if (target == null)
                    {
                        continue;
                    }
                    outgoingBaselines += workspace.Components.Count(e => e.BaselineId != null && target.FindComponent(e.ComponentId) != null && target.FindComponent(e.ComponentId).BaselineId != e.BaselineId);
                    componentChanges += workspace.Components.Count(e => target.FindComponent(e.ComponentId) == null) + target.Components.Count(e => workspace.FindComponent(e.ComponentId) == null);
                }
            }
            return new SyncStatusDTO() {
                NLocal = unresolved.Sum(f => (f.LocalChanges ?? new LocalChangeSyncDTO[0]).Length),
                NConflict = unresolved.Sum(f => (f.Conflicts ?? new ConflictSyncDTO[0]).Length),
                NOutgoing = components.Sum(c => (c.OutgoingChangeSetsAfterBasis ?? new ChangeSetSyncDTO[0]).Length),
                NIncoming = components.Sum(c => (c.IncomingChangeSetsAfterBasis ?? new ChangeSetSyncDTO[0]).Length),
                NIncomingBaselines = components.Sum(c => (c.IncomingBaselines ?? new BaselineSyncDTO[0]).Length),
                NOutgoingBaselines = outgoingBaselines,
                NCollision = components.SelectMany(c => c.IncomingChangeSetsAfterBasis ?? new ChangeSetSyncDTO[0]).SelectMany(Changes)
                    .Select(c => c.VersionableItemId).Distinct().Count(changedHere.Contains),
                NComponentChanges = componentChanges
            };
        }

        private static IEnumerable<ChangeSyncDTO> Changes(ChangeSetSyncDTO changeSet)
        {
            return (changeSet.Changes ?? new ChangeFolderSyncDTO[0]).SelectMany(f => f.Changes ?? new ChangeSyncDTO[0]);
        }

        private static string TargetName(WorkspaceSyncDTO workspace)
        {
            RepositoryStandIn server = RepositoryStandIn.Find(workspace.TargetRepositoryUrl);
            RepoWorkspace target = server == null ? null : server.FindWorkspace(workspace.TargetWorkspaceItemId);
            return target == null ? workspace.TargetWorkspaceItemId : target.Name;
        }

        /// <summary>The sync view as the daemon last found it (no new look at the disk).</summary>
        private SyncViewDTO SyncView(SandboxState state)
        {
            return new SyncViewDTO() { Id = state.Root, Workspaces = state.Workspaces.ToList().Select(w => ToWorkspaceSyncDTO(state, w)).ToArray() };
        }

        /// <summary>
        /// Tells the clients of the running daemons whose sync view changed since they were last told (after any request: a
        /// change in one sandbox or workspace can change the sync view of another sandbox).
        /// </summary>
        internal static void NotifyChanges()
        {
            FilesystemDaemon[] daemons;
            lock (running)
            {
                daemons = running.Values.Distinct().ToArray();
            }
            foreach (FilesystemDaemon daemon in daemons)
            {
                daemon.NotifyChange();
            }
        }

        private void NotifyChange()
        {
            SandboxState state;
            lock (sandboxStates)
            {
                if (!sandboxStates.TryGetValue(SandboxKey(sandbox), out state) || state.IsCorrupt)
                {
                    return;
                }
            }
            List<NewChangeSetInSyncViewEvent> added;
            lock (notifiedLock)
            {
                SyncViewDTO view;
                StringBuilder text = new StringBuilder();
                try
                {
                    view = SyncView(state);
                    Describe(view, text);
                }
                catch (Exception)
                {
                    // the sandbox or its repository changes under the daemon: it looks again after the next request
                    return;
                }
                if (text.ToString() == notifiedSyncView)
                {
                    return;
                }
                List<NewChangeSetInSyncViewEvent> outgoing = view.Workspaces.SelectMany(w => w.Components.SelectMany(c => (c.OutgoingChangeSetsAfterBasis ?? new ChangeSetSyncDTO[0])
                    .Select(cs => new NewChangeSetInSyncViewEvent() {
                        state = IFilesystemRestClientConsts.NewChangeSetInSyncViewState_RUNNING, changeSetId = cs.ChangeSetItemId, componentId = c.ComponentItemId, workspaceId = w.WorkspaceItemId
                    }))).ToList();
                added = notifiedSyncView.Length == 0 ? new List<NewChangeSetInSyncViewEvent>() : outgoing.Where(e => !notifiedChangeSets.Contains(e.changeSetId)).ToList();
                notifiedSyncView = text.ToString();
                notifiedChangeSets = new HashSet<string>(outgoing.Select(e => e.changeSetId));
            }
            foreach (NewChangeSetInSyncViewEvent e in added)
            {
                channel.Notify(NEW_CHANGE_SET_NOTIFICATION, e);
            }
            channel.Notify(SYNC_VIEW_NOTIFICATION, null);
        }

        /// <summary>Writes the public properties and fields of a DTO tree as text, so that two sync views can be compared.</summary>
        private static void Describe(object value, StringBuilder text)
        {
            if (value == null || value.GetType().IsPrimitive || value.GetType().IsEnum || value.GetType().Namespace == "System")
            {
                text.Append(value).Append('|');
            }
            else if (value is IEnumerable)
            {
                text.Append('[');
                foreach (object element in (IEnumerable)value)
                {
                    Describe(element, text);
                }
                text.Append(']');
            }
            else
            {
                text.Append('{');
                foreach (PropertyInfo property in value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).OrderBy(p => p.Name))
                {
                    Describe(property.GetValue(value, null), text);
                }
                foreach (FieldInfo field in value.GetType().GetFields().OrderBy(f => f.Name))
                {
                    Describe(field.GetValue(value), text);
                }
                text.Append('}');
            }
        }
    }
}
