/*
 * Keeps a cache of sync state for one sandbox at a time, taken from the filesystem daemon's REST
 * service, and turns changes in it into UI events. SetCurrentCopyFileArea connects a sandbox, adds
 * listeners to its notification channel and queues a first refresh. Daemon notifications only add
 * JobKinds to a shared set through ScheduleUpdate, which keeps at most one OperationRunner; after
 * 1000 ms that runner calls Callback and then Update. Update fetches ignored resources, locked
 * resources and the sync view, rebuilds per-path SyncInfo, loaded components and target
 * workspaces, and raises events only for what differs. UnsetCurrentCopyFileArea removes the
 * listeners, waits for a running update to finish and then drops the cached state, while the
 * public lookup methods fetch a fresh sync view on each call and walk its workspace, component,
 * folder and change levels. Shared state is mostly read and written under lock(this).
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Security;
using System.IO;

using com.ibm.team.repository;
using com.ibm.team.repository.client;
using com.ibm.team.repository.common;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.io;

using com.ibm.team.scm;
using com.ibm.team.scm.client;
using com.ibm.team.scm.common;
using com.ibm.team.scm.common.wrappers;
using com.ibm.team.foundation.dtos;
using com.ibm.team.filesystem.common;
using com.ibm.team.filesystem.common.events;


using com.ibm.team.repository.service;

using com.ibm.team.process;

using com.ibm.team.filesystem.service;

using com.ibm.team.process.common;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.service.fsdaemon;
using com.ibm.team.filesystem.client.registry;
using com.ibm.team.filesystem.rest.client.core;
using com.ibm.team.RTC.NET.diagnostic;
using com.ibm.team.filesystem.rest.client.locks;
using com.ibm.team.filesystem.client.resources;

using com.ibm.team.filesystem.service.rest;
using com.ibm.team.filesystem.rest.client.sync;


namespace com.ibm.team.filesystem.client
{
    /// <summary>
    /// Base class for Sync Cache code specific to each client
    /// </summary>
    public class SyncCache_Common : ISyncCache
    {
        #region fields

        /// <summary>Trace level used for events</summary>
        public const TRACING TRACE = TRACING.events;

        /// <summary>Delay between batches of updating commands</summary>
        private static readonly int DelayMilliseconds = 1000;

        /// <summary>The sync view</summary>
        private SyncViewDTO syncViewDTO;

        /// <summary>
        /// The name of the sync view
        /// </summary>
        private string syncViewDescription;

        /// <summary>
        /// Map from component ids to the ComponentSyncDTOs in the currently loaded sync view
        /// </summary>
        private Dictionary<string, ComponentSyncDTO> componentId2DTOMap = new Dictionary<string, ComponentSyncDTO>();

        /// <summary>The sandbox</summary>
        private string sandbox;
        /// <summary>The operation runner</summary>
        private OperationRunner<object, object> operationRunner;
        /// <summary>
        /// Set of JobKinds
        /// </summary>
        private HashSet<JobKind> queue = new HashSet<JobKind>();

        /// <summary>
        /// The sync information
        /// </summary>
        protected Dictionary<string, SyncInfo> path2SyncData = new Dictionary<string, SyncInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A map from project path name to a set of projects</summary>
        protected Dictionary<string, HashSet<object>> path2Projects = new Dictionary<string, HashSet<object>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Relative path name of the solution</summary>
        protected string relativeSolutionPathName;

        /// <summary>Is the solution shared by current sandbox?</summary>
        protected bool isSolutionShared = false;

        /// <summary>
        /// Set of Ignored Folders
        /// </summary>
        private HashSet<string> ignoredFolders = new HashSet<string>();

        /// <summary>
        /// Returns the live set, not a copy. UnsetCurrentCopyFileArea and UpdateIgnoredResourcesDTO
        /// assign a new set to the field, so a caller holding an earlier reference keeps the old
        /// contents. Initialize instead empties the current set in place through this property.
        /// </summary>
        public HashSet<string> IgnoredFolders
        {
            get
            {
                return ignoredFolders;
            }
           
        }


        /// <summary>
        /// Set of Ignored files
        /// </summary>
        private HashSet<string> ignoredFiles = new HashSet<string>();

        /// <summary>
        /// Returns the live ignored-files set. IsIgnored tests exact membership in it, using paths
        /// relative to the sandbox as UpdateIgnoredResourcesDTO builds them with
        /// PathUtil.GetResourcePath.
        /// </summary>
        public HashSet<string> IgnoredFiles
        {
            get
            {
                return ignoredFiles;
            }
            
        }


        /// <summary>
        /// Set of loaded components for the current sync view
        /// </summary>
        private HashSet<LoadedComponent> loadedComponents = new HashSet<LoadedComponent>();

        /// <summary>
        /// Set of target workspaces in the current sync view
        /// </summary>
        private HashSet<TargetWorkspace> targetWorkspaces = new HashSet<TargetWorkspace>();

        /// <summary>The current sandbox</summary>

        public SandboxWorkingCopy CurrentSandbox { get; private set; }

        #endregion


        /// <summary>
        /// Registers (addListener true) or unregisters (false) corruption notifications for the
        /// current sandbox with the daemon. It reads this.Sandbox, so it must be called while
        /// Sandbox is still set. Every exception is swallowed, so connecting and disconnecting go
        /// on even when the daemon refuses the request.
        /// </summary>
        private void AddSandboxCorruptionListener(bool addListener, IProgressMonitor monitor)
        {
            try
            {
                FilesystemClient.DefaultInstance.RegisterCorruptionListener(this.Sandbox,
                    "SandboxCorruptionNotification", addListener, monitor);
            }
            catch (Exception)
            {
                //ignore for now until this functionality is available in all product versions
            }
        }

        /// <summary>
        /// Handles "SandboxCorruptionNotification". A migration request takes precedence: when
        /// needsMigration is set the corruption flag is not checked, and when neither flag is set
        /// nothing is raised. Both events carry this.sandbox, not the path held in the
        /// notification.
        /// </summary>
        private void OnSandboxCorruptionEvent(object sender, NotificationEventArgs args)
        {
            LOG("SyncCache.OnSandboxCorruptionEvent - raw sandbox corruption event received from daemon", TRACING.events);

            RestCorruptCopyFileAreaEvent restCorEvent = args.notification as RestCorruptCopyFileAreaEvent;
            String restPath = restCorEvent.sandboxPath;

            if (restCorEvent.needsMigration)
            {
                // fire event to open migration dialog
                SyncEventsMediator.DefaultInstance.RaiseSandboxMigrationEvent(this, this.sandbox);
            }
            else if (restCorEvent.isCorrupt)
            {
                // fire event to open repair widget
                SyncEventsMediator.DefaultInstance.RaiseSandboxCorruptionEvent(this, this.sandbox);
            }
        }

        #region ISyncCache Members

        /// <summary>
        /// The setter also copies the value to FilesystemClient.DefaultInstance.CurrentSandbox. Set
        /// and Unset assign through this property to keep the two in step; assigning the backing
        /// field, as Initialize does, leaves the FilesystemClient value unchanged.
        /// </summary>
        public string Sandbox
        {
            get
            {
                return sandbox;
            }
            private set
            {
                this.sandbox = value;
                FilesystemClient.DefaultInstance.CurrentSandbox = sandbox;
            }
        }

        /// <summary>
        /// Resets the cache to a disconnected state without removing daemon listeners or contacting
        /// the daemon. The queue gets a fresh set, while the dictionaries and ignored sets are
        /// cleared in place. loadedComponents and targetWorkspaces are not touched here.
        /// </summary>
        public void Initialize()
        {
            this.CurrentSandbox = null;
            this.syncViewDTO = null;
            this.syncViewDescription = null;
            this.componentId2DTOMap.Clear();
            this.sandbox = null; ;
            this.operationRunner = null;
            this.queue = new HashSet<JobKind>();
            this.path2SyncData.Clear();
            this.path2Projects.Clear();
            this.IgnoredFolders.Clear();
            this.IgnoredFiles.Clear();
            this.relativeSolutionPathName = null;
            this.isSolutionShared = false;
        }
        #endregion

        /// <summary>
        /// Writes msg as an Info trace only when level is at or above TRACING.events in the enum's
        /// ordering. Whether calls passing TRACING.all are written therefore depends on where that
        /// member sits in the enum.
        /// </summary>
        public static void LOG(string msg, TRACING level)
        {
            if (level >= TRACING.events)
                RTCTrace.Msg(TraceLevel.Info, msg);
        }

        /// <summary>
        /// Both values are set by UpdateSyncViewDTO and are null before the first sync view update.
        /// After a disconnect syncViewDTO is null, and the description is null only if
        /// RaiseSyncViewEvent returned true.
        /// </summary>
        public SyncViewDTO GetSyncView() { return syncViewDTO; }
        public string GetSyncViewDescription() { return syncViewDescription; }

        /// <summary>
        /// Return the sync status summary for the current sandbox
        /// </summary>
        /// <returns>a status summary</returns>
        public string GetSandboxSyncStatus()
        {
            // Builds a multi-line summary in four groups: local changes with conflicts, outgoing
            // changes with outgoing baselines, incoming changes with potential conflicts and
            // incoming baselines, and component changes. Each group that has a positive count ends
            // with fullLineSeparator. Any exception is traced and the method returns null, so
            // callers must handle a null summary.
            try
            {
                // A newline followed by four spaces. Every group that is written ends with it, so
                // a non-empty result always ends with this separator.
                String fullLineSeparator = "\n    ";
                String separator = " ";

                // The same resource that some branches below append directly as
                // FilesystemClientResources.COMMA_SEPARATOR.
                String commaSeparator = FilesystemClientResources.COMMA_SEPARATOR;

                // The counts come from a fresh daemon query for Sandbox, not from the cached sync
                // view or path2SyncData.
                SyncStatusDTO dto = FilesystemClient.DefaultInstance.GetSyncStatusForSandbox(Sandbox);
                int collisions = dto.NCollision;
                int compChanges = dto.NComponentChanges;
                int conflicts = dto.NConflict;
                int incoming = dto.NIncoming;
                int incomingBaselines = dto.NIncomingBaselines;
                // NLocal is the count shown as unresolved local changes.
                int unresolved = dto.NLocal;
                int outgoing = dto.NOutgoing;
                int outgoingBaselines = dto.NOutgoingBaselines;

                StringBuilder status = new StringBuilder();

                // Example: unresolved=2 and conflicts=1 give LOCAL formatted with 2, then
                // COMMA_SEPARATOR, a space, ONE_CONFLICT and "\n    ". With unresolved=0 and
                // conflicts=1 the else branch writes only the conflict text, so the line never
                // starts with a comma.
                if (unresolved > 0)
                {
                    AddUnresolvedStatus(unresolved, status);
                    if (conflicts > 0)
                    {
                        status.Append(FilesystemClientResources.COMMA_SEPARATOR);
                        status.Append(separator);
                        AddConflictStatus(status, conflicts);
                    }
                    status.Append(fullLineSeparator);
                }
                else if (conflicts > 0)
                {
                    AddConflictStatus(status, conflicts);
                    status.Append(fullLineSeparator);
                }
                // Same pattern as above: the else-if starts the line with outgoing baselines when
                // there are no outgoing changes.
                if (outgoing > 0)
                {
                    AddOutgoingStatus(status, outgoing);
                    if (outgoingBaselines > 0)
                    {
                        status.Append(FilesystemClientResources.COMMA_SEPARATOR);
                        status.Append(separator);
                        AddOutgoingBaselineStatus(status, outgoingBaselines);
                    }
                    status.Append(fullLineSeparator);
                }
                else if (outgoingBaselines > 0)
                {
                    AddOutgoingBaselineStatus(status, outgoingBaselines);
                    status.Append(fullLineSeparator);
                }
                // Items are joined in the order incoming, potential conflicts (collisions),
                // incoming baselines. The else-if chain starts the line with the first positive
                // count, so no comma appears before it. Example: incoming=0, collisions=0,
                // incomingBaselines=3 gives only INCOMING_BASELINES formatted with 3.
                if (incoming > 0)
                {
                    AddIncomingStatus(status, incoming);
                    if (collisions > 0)
                    {
                        status.Append(FilesystemClientResources.COMMA_SEPARATOR);
                        status.Append(separator);
                        AddCollisionStatus(status, collisions);
                    }
                    if (incomingBaselines > 0)
                    {
                        status.Append(commaSeparator);
                        status.Append(separator);
                        AddIncomingBaselineStatus(status, incomingBaselines);
                    }
                    status.Append(fullLineSeparator);
                }
                else if (collisions > 0)
                {
                    AddCollisionStatus(status, collisions);
                    if (incomingBaselines > 0)
                    {
                        status.Append(commaSeparator);
                        status.Append(separator);
                        AddIncomingBaselineStatus(status, incomingBaselines);
                    }
                    status.Append(fullLineSeparator);
                }
                else if (incomingBaselines > 0)
                {
                    AddIncomingBaselineStatus(status, incomingBaselines);
                    status.Append(fullLineSeparator);
                }
                // Component changes always get a line of their own.
                if (compChanges > 0)
                {
                    AddCompChangeStatus(status, compChanges);
                    status.Append(fullLineSeparator);
                }

                string textStatus = status.ToString();
                // The result is empty only when no count is positive. In that case the fixed
                // NO_PENDING_CHANGES text is returned instead of an empty string.
                if (string.IsNullOrEmpty(textStatus))
                {
                    return FilesystemClientResources.NO_PENDING_CHANGES;
                }
                return textStatus;
            }
            catch (Exception e)
            {
                // The exception is traced as an error and not rethrown.
                RTCTrace.Msg(TraceLevel.Error, "error getting sandbox sync status " + e);
                return null;
            }
        }

        /// <summary>
        /// Every Add*Status helper follows the same rule: a count of 1 appends the singular
        /// resource, a count above 1 appends the plural resource formatted with the count, and zero
        /// or negative counts append nothing.
        /// </summary>
        private void AddCompChangeStatus(StringBuilder status, int compChanges)
        {
            if (compChanges == 1)
            {
                status.Append(FilesystemClientResources.ONE_COMPONENT_CHANGE);
            }
            else if (compChanges > 1)
            {
                status.Append(String.Format(FilesystemClientResources.COMPONENT_CHANGES, compChanges));
            }
        }

        private void AddConflictStatus(StringBuilder status, int conflicts)
        {
            if (conflicts == 1)
            {
                status.Append(FilesystemClientResources.ONE_CONFLICT);
            }
            else if (conflicts > 1)
            {
                status.Append(String.Format(FilesystemClientResources.CONFLICTS, conflicts));
            }
        }

        private void AddCollisionStatus(StringBuilder status, int collisions)
        {
            if (collisions == 1)
            {
                status.Append(FilesystemClientResources.ONE_POTENTIAL_CONFLICT);
            }
            else if (collisions > 1)
            {
                status.Append(String.Format(FilesystemClientResources.POTENTIAL_CONFLICTS, collisions));
            }
        }

        private void AddOutgoingBaselineStatus(StringBuilder status, int outgoingBaselines)
        {
            if (outgoingBaselines == 1)
            {
                status.Append(FilesystemClientResources.ONE_OUTGOING_BASELINE);
            }
            else if (outgoingBaselines > 1)
            {
                status.Append(String.Format(FilesystemClientResources.OUTGOING_BASELINES, outgoingBaselines));
            }
        }

        private void AddOutgoingStatus(StringBuilder status, int outgoing)
        {
            if (outgoing == 1)
            {
                status.Append(FilesystemClientResources.ONE_OUTGOING_CHANGE);
            }
            else if (outgoing > 1)
            {
                status.Append(String.Format(FilesystemClientResources.OUTGOING_CHANGES, outgoing));
            }
        }

        /// <summary>
        /// Takes the count before the builder, unlike the other helpers; the output rule is the
        /// same.
        /// </summary>
        private void AddUnresolvedStatus(int unresolved, StringBuilder status)
        {
            if (unresolved == 1)
            {
                status.Append(FilesystemClientResources.ONE_LOCAL);
            }
            else if (unresolved > 1)
            {
                status.Append(String.Format(FilesystemClientResources.LOCAL, unresolved));
            }
        }

        private void AddIncomingBaselineStatus(StringBuilder status, int incomingBaselines)
        {
            if (incomingBaselines == 1)
            {
                status.Append(FilesystemClientResources.ONE_INCOMING_BASELINE);
            }
            else if (incomingBaselines > 1)
            {
                status.Append(String.Format(FilesystemClientResources.INCOMING_BASELINES, incomingBaselines));
            }
        }

        private void AddIncomingStatus(StringBuilder status, int incoming)
        {
            if (incoming == 1)
            {
                status.Append(FilesystemClientResources.ONE_INCOMING_CHANGE);
            }
            else if (incoming > 1)
            {
                status.Append(String.Format(FilesystemClientResources.INCOMING_CHANGES, incoming));
            }
        }

        /// <summary>
        /// Get the current copy file area
        /// </summary>
        /// <returns>possibly null</returns>
        public string GetCopyFileArea() { return Sandbox; }

        /// <summary>
        /// Set the current copy file area.  Get the sync data for this area
        /// and fire off any necessary initialization activities.
        /// </summary>
        /// <param name="copyFileArea">possibly null</param>
        /// <param name="monitor">progress monitor</param>
        public void SetCurrentCopyFileArea(string copyFileArea, IProgressMonitor monitor)
        {
            // The 5 ticks go to disconnecting any previous sandbox, the notification channel,
            // corruption-listener registration and the step after the refresh events. The finally
            // calls monitor.Done even when the method returns early at the equality check.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.SyncCache_operation_set_cfa, 5);
            try
            {
                // The comparison ignores case, so switching to the same path in other casing does
                // nothing. Passing null while disconnected also returns here, because
                // string.Equals(null, null) is true.
                if (string.Equals(copyFileArea, this.Sandbox, StringComparison.OrdinalIgnoreCase)) return;
                LOG("SyncCache_Common.SetCurrentCopyFileArea - switching from " + Sandbox + " to " + copyFileArea, TRACING.all);
                //If a current area is already set, disconnect from it
                if (Sandbox != null) UnsetCurrentCopyFileArea(new SubProgressMonitor(monitor, 1));
                else monitor.Worked(1);

                // Taking the lock makes the switch atomic with respect to other Set calls. The
                // re-check throws if another thread connected a sandbox after the Unset above.
                // Null is rejected here only when a sandbox was set before; to disconnect, call
                // UnsetCurrentCopyFileArea rather than passing null.
                lock (this)
                {
                    if (this.Sandbox != null) throw new ArgumentException("Sandbox already set to " + Sandbox);
                    if (copyFileArea == null) throw new ArgumentException("Sandbox must not be null");

                    // Assigned through the property so that FilesystemClient knows the new sandbox
                    // before the channel and REST clients are requested for it.
                    this.Sandbox = copyFileArea;

                    // Five handlers are added. UnsetCurrentCopyFileArea removes the same five, so
                    // a handler added here needs a matching removal there.
                    IClientNotificationChannel channel = FSServiceInterfaceManager.DefaultInstance.GetNotificationChannel(copyFileArea, new SubProgressMonitor(monitor, 1));
                    channel.AddListener("SyncViewDTORefreshNotification", this.OnRefreshSyncViewEvent);
                    channel.AddListener("NewChangeSetDTORefreshNotification", this.OnNewChangeSetCreatedEvent);
                    channel.AddListener("IgnoredResourcesDTORefreshNotification", this.OnRefreshIgnoredResourcesEvent);
                    channel.AddListener("LockedResourcesDTORefreshNotification", this.OnLockedResourcesEvent);
                    channel.AddListener("SandboxCorruptionNotification", this.OnSandboxCorruptionEvent);

                    // Registered with the daemon after the channel handler for the same
                    // notification is attached.
                    AddSandboxCorruptionListener(true, new SubProgressMonitor(monitor, 1));
                    // A failure to register the log-path listener is traced and does not stop the
                    // connection.
                    try
                    {
                        ContributeLogPaths cLogPath = ContributeLogPaths.Instance;
                        ContributeLogPaths.registerEventListener(sandbox);
                    }
                    catch (Exception e)
                    {
                        RTCTrace.Msg(TraceLevel.Error, "Unable to register the event listener " + e);
                    }
                }

                // Announces the new sandbox with a null sync view. The cached description is
                // cleared only when the mediator returns true.
                if (SyncEventsMediator.DefaultInstance.RaiseSyncViewEvent(this, this.Sandbox, null))
                    this.syncViewDescription = null;

                // Projects are copied under the lock so that the event below is raised without
                // holding it.
                List<object> projects = null;
                lock (this)
                {
                    projects = new List<object>();
                    foreach (HashSet<object> p in path2Projects.Values) { projects.AddRange(p); }
                }

                if (projects.Count > 0)
                {
                    LOG("SyncCache_Common.SetCurrentCopyFileArea - Sending SyncStatusEvent to refresh " + projects.Count + " project(s)", TRACING.events);
                    // Asks for a refresh of every known project, passing no path list.
                    SyncEventsMediator.DefaultInstance.RaiseSyncStatusEvent(this, null, projects, true);
                }

                ProgressMonitorUtil.CheckCancel(monitor);
                monitor.Worked(1);

                // CurrentSandbox is created after the lock is released and the refresh events are
                // raised, and is then handed to OnSandboxConnected. The initial fetch is queued
                // last and runs about a second later on the runner.
                this.CurrentSandbox = new SandboxWorkingCopy(this.Sandbox);
                FilesystemEventMediator.DefaultInstance.OnSandboxConnected(this.CurrentSandbox);

                //fetch ignored folders/files, locked resources and the sync view
                ScheduleUpdate(new JobKind[] { JobKind.IgnoredResourcesDTO, JobKind.LockedResourcesDTO, JobKind.SyncViewDTO });
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Gets the itemId for a given local change
        /// </summary>
        /// <param name="workspaceId">The workspaceId in which the local change is found</param>
        /// <param name="componentId">The component in which the local change is found</param>
        /// <param name="path">The local change path</param>
        /// <returns>The item id for this local change</returns>
        public string GetItemId(string workspaceId, string componentId, string path)
        {
            // Searches the cached sync view, not a fresh fetch, for a local change in the given
            // workspace and component. Returns the TargetVersionableItemId of the first match, or
            // string.Empty when nothing matches or no sync view is cached.
            string itemId = string.Empty;
            if (syncViewDTO != null && syncViewDTO.Workspaces != null)
            {
                foreach (WorkspaceSyncDTO wSyncDTO in syncViewDTO.Workspaces)
                {
                    if ((wSyncDTO.WorkspaceItemId == workspaceId) && (wSyncDTO.Components != null))
                    {
                        foreach (ComponentSyncDTO cSyncDTO in wSyncDTO.Components)
                        {
                            if ((cSyncDTO.ComponentItemId == componentId) && (cSyncDTO.Unresolved != null))
                            {
                                foreach (UnresolvedFolderSyncDTO unresolved in cSyncDTO.Unresolved)
                                {
                                    foreach (LocalChangeSyncDTO localChangeDTO in unresolved.LocalChanges)
                                    {
                                        // SandboxPath and Path are joined with no separator added
                                        // between them, alternate separators are turned into
                                        // Path.DirectorySeparatorChar, and the result must equal
                                        // path ordinally and case-sensitively. Example on Windows:
                                        // "C:\sb" and "/proj/a.cs" give "C:\sb\proj\a.cs".
                                        if (path == localChangeDTO.SandboxPath + localChangeDTO.Path.Replace(
                                            Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar))
                                        {
                                            // Returns from inside the nested loops at the first
                                            // match; later local changes with the same path are
                                            // not examined.
                                            return localChangeDTO.TargetVersionableItemId;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return itemId;
        }

        /// <summary>
        /// Unset the current copy file area.  Clear the cached sync data
        /// and fire off any necessary cleanup activities.
        /// </summary>
        /// <param name="monitor">progress monitor</param>
        public void UnsetCurrentCopyFileArea(IProgressMonitor monitor)
        {
            // Clears the job queue and removes the five listeners under the lock, waits for any
            // running update, then drops all cached sandbox state before telling the daemon and
            // listeners. Returns at once when no sandbox is set.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.SyncCache_operation_disconnect_cfa, 7);
            try
            {
                LOG("SyncCache_Common.UnsetCurrentCopyFileArea " + Sandbox, TRACING.all);
                //First make sure there is nothing going on
                lock (this)
                {
                    if (Sandbox == null) return;
                    // The queue is emptied under the lock, so a running Callback finds nothing
                    // left in its finally and does not schedule again.
                    queue.Clear();

                    IClientNotificationChannel channel = FSServiceInterfaceManager.DefaultInstance.GetNotificationChannel(Sandbox, new SubProgressMonitor(monitor, 1));
                    channel.RemoveListener("SyncViewDTORefreshNotification", this.OnRefreshSyncViewEvent);
                    channel.RemoveListener("IgnoredResourcesDTORefreshNotification", this.OnRefreshIgnoredResourcesEvent);
                    channel.RemoveListener("LockedResourcesDTORefreshNotification", this.OnLockedResourcesEvent);
                    channel.RemoveListener("NewChangeSetDTORefreshNotification", this.OnNewChangeSetCreatedEvent);
                    AddSandboxCorruptionListener(false, new SubProgressMonitor(monitor, 1));
                    channel.RemoveListener("SandboxCorruptionNotification", this.OnSandboxCorruptionEvent);
                }
                while (operationRunner != null) Thread.Sleep(1000);
                // The loop above polls once a second until Callback's finally sets operationRunner
                // to null. It runs outside the lock because that finally must take the lock to
                // clear the field. A cancel here leaves the listeners removed while the cached
                // state is still in place.
                ProgressMonitorUtil.CheckCancel(monitor);
                monitor.Worked(1);

                //Remember
                string previousArea = Sandbox;

                //Clear area information before notifying everyone that the current area has changed
                Sandbox = null;
                // Sandbox is set to null before any notification, and the collections get new
                // instances rather than Clear, so references handed out earlier keep their old
                // contents. targetWorkspaces and CurrentSandbox are not reset here.
                relativeSolutionPathName = null;
                syncViewDTO = null;
                this.path2SyncData = new Dictionary<string, SyncInfo>(StringComparer.OrdinalIgnoreCase);
                this.path2Projects = new Dictionary<string, HashSet<object>>(StringComparer.OrdinalIgnoreCase);
                this.ignoredFiles = new HashSet<string>();
                this.ignoredFolders = new HashSet<string>();
                this.loadedComponents = new HashSet<LoadedComponent>();
                componentId2DTOMap = new Dictionary<string, ComponentSyncDTO>();
                //Notify everyone that we have nothing

                if (SyncEventsMediator.DefaultInstance.RaiseSyncViewEvent(this, previousArea, null))
                {
                    LOG("SyncCache_Common.UnsetCurrentCopyFileArea - Sending SyncViewEvent with empty dto", TRACING.events);
                    this.syncViewDescription = null;
                }

                // GetLoadedComponents copies the set that was just replaced with an empty one, so
                // listeners receive an empty list.
                LOG("SyncCache_Common.UnsetCurrentCopyFileArea - Sending LoadedComponentsEvent with empty list", TRACING.events);
                SyncEventsMediator.DefaultInstance.RaiseLoadedComponentsEvent(this, previousArea, GetLoadedComponents());
                // A cancel here stops the method after local state is cleared but before the
                // daemon disconnect and OnSandboxDisconnected.
                ProgressMonitorUtil.CheckCancel(monitor);
                monitor.Worked(1);

                //Tell fsdaemon we are done with the current area
                FSServiceInterfaceManager.DefaultInstance.Disconnect(previousArea, new SubProgressMonitor(monitor, 3));

                //inform everyone that we are done.
                FilesystemEventMediator.DefaultInstance.OnSandboxDisconnected(previousArea);
            }
            finally
            {
                monitor.Done();
            }
        }

        public void ResetCurrentCopyFileArea(IProgressMonitor monitor)
        {
            // Disconnects and reconnects the same sandbox, each half taking 5 of the 10 ticks.
            // With no sandbox set, area is null, Unset returns at once and
            // SetCurrentCopyFileArea(null) returns at its equality check, so nothing happens.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.SyncCache_operation_set_cfa, 10);
            try
            {
                string area = this.Sandbox;
                UnsetCurrentCopyFileArea(new SubProgressMonitor(monitor, 5));
                SetCurrentCopyFileArea(area, new SubProgressMonitor(monitor, 5));
            }
            catch (TeamRepositoryException ex)
            {
                // Repository exceptions are traced as warnings and rethrown; other exceptions pass
                // through without tracing.
                RTCTrace.Msg(TraceLevel.Warning, ex.ToString());
                throw;
            }
            finally
            {
                monitor.Done();
            }
        }


        public void SetSolutionPathName(string solutionPathName)
        {
            // Stores the solution path relative to the sandbox and raises a status event for it.
            // Does nothing while disconnected, and nothing when the same relative path is already
            // recorded as shared.
            String relSolPath;
            List<string> solutions;
            lock (this)
            {

                // Nothing to do while disconnected
                if (this.Sandbox == null)
                    return;

                // A null solutionPathName gives a null relative path. It is stored and still sets
                // isSolutionShared to true, but no event is raised below.
                relSolPath = solutionPathName != null ? FilesystemClient.DefaultInstance.GetRelativePath(solutionPathName, this.Sandbox) : null;

                //No need to re-update status on the UI when set to the same path.
                if (isSolutionShared && string.Equals(relativeSolutionPathName, relSolPath)) return;

                relativeSolutionPathName = relSolPath;

                isSolutionShared = true;
            }
            // Reads the field after leaving the lock. The event carries a one-element list holding
            // the relative path.
            if (relativeSolutionPathName != null)
            {
                solutions = new List<string>();
                solutions.Add(relativeSolutionPathName);
                SyncEventsMediator.DefaultInstance.RaiseSyncStatusEvent(this, solutions, null, true);
            }
        }

        /// <summary>
        /// Schedules a sync view update; called when receiving a syncView notification from the
        /// daemon process.
        /// </summary>
        private void OnRefreshSyncViewEvent(object sender, NotificationEventArgs args)
        {
            // The daemon handlers drop notifications while disconnected and otherwise only queue a
            // job. The queue is a set, so a burst of notifications within the runner delay leads
            // to one fetch.
            if(Sandbox == null)
            {
                return;
            }

            LOG("SyncCache_Common.OnRefreshSyncViewEvent - raw sync view refresh event received from daemon", TRACING.events);
            ScheduleUpdate(new JobKind[] { JobKind.SyncViewDTO });
        }

        private void OnRefreshIgnoredResourcesEvent(object sender, NotificationEventArgs args)
        {
            if (Sandbox == null)
            {
                return;
            }

            LOG("SyncCache_Common.OnRefreshIgnoredResourcesEvent - raw ignored resources refresh event received from daemon", TRACING.events);
            // Queues only the ignored-resources job, which UpdateIgnoredResourcesDTO serves.
            ScheduleUpdate(new JobKind[] { JobKind.IgnoredResourcesDTO });
        }

        private void OnLockedResourcesEvent(object sender, NotificationEventArgs args)
        {
            if (Sandbox == null)
            {
                return;
            }

            LOG("SyncCache_Common.OnLockedResourcesEvent - raw locked resources refresh event received from daemon", TRACING.events);
            // Queues only the locked-resources job, which UpdateLockedResourcesDTO serves.
            ScheduleUpdate(new JobKind[] { JobKind.LockedResourcesDTO });
        }

        /// <summary>
        /// Occurs when a new change set is created
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNewChangeSetCreatedEvent(object sender, NotificationEventArgs e)
        {
            // Forwards the notification only when it is a NewChangeSetInSyncViewEvent in the
            // RUNNING state with non-empty change set and component ids, and its workspace id is
            // found in the cached sync view.
            if(Sandbox == null)
            {
                return;
            }

            LOG("SyncCache_Common.OnNewChangeSetCreatedEvent -new change set refresh event received from daemon", TRACING.events);
            NewChangeSetInSyncViewEvent changeSetEvent = e.notification as NewChangeSetInSyncViewEvent;

            //Make sure we have the properties needed
            if (changeSetEvent != null &&
                changeSetEvent.state.Equals(IFilesystemRestClientConsts.NewChangeSetInSyncViewState_RUNNING) &&
                !string.IsNullOrEmpty(changeSetEvent.changeSetId) &&
                !string.IsNullOrEmpty(changeSetEvent.componentId))
            {
                //Get the repo url for this event
                string repoURL = GetRepoURLForComponent(changeSetEvent.componentId, changeSetEvent.workspaceId);

                //we might wish to inform the user of the new changeset
                if (!string.IsNullOrEmpty(repoURL))
                {
                    // The repository URL comes from the cached sync view. A change set created in
                    // a workspace that is not yet in that view is therefore not reported.
                    FilesystemEventMediator.DefaultInstance.OnNewChangeSetAdded(
                        this, repoURL, changeSetEvent.changeSetId, changeSetEvent.componentId, changeSetEvent.workspaceId);
                }
            }
        }

        private string GetRepoURLForComponent(string componentId, string workspaceId)
        {
            // Matches on workspace id in the cached sync view and returns the first match's
            // RepositoryUrl. Returns null when nothing matches or no view is cached.
            if (this.syncViewDTO != null && this.syncViewDTO.Workspaces != null)
            {
                foreach (WorkspaceSyncDTO wkspaceSyncDTO in this.syncViewDTO.Workspaces)
                {
                    if (wkspaceSyncDTO.WorkspaceItemId.Equals(workspaceId))
                    {
                        return wkspaceSyncDTO.RepositoryUrl;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// If a sync view scheduled update is pending, broadcast that information
        /// The Sync view widget makes use of this information to update a counter displayed
        /// it's UI so as to assist the user to know when  a freshly obtained result is available
        /// </summary>
        public bool IsScheduledUpdateSyncView()
        {
            // True from ScheduleUpdate until Callback takes its snapshot. Callback empties the
            // queue before calling Update, so the flag is already false while the fetch itself
            // runs.
            bool retVal;
            lock (this)
            {
                // The scheduled update queue maintains different flags for different update events.
                // This call is to know is there are any freshly refreshed Sync View events waiting in
                // the queue for being pushed out to the UI.
                retVal = queue.Contains(JobKind.SyncViewDTO);
            }
            return retVal;
        }

        /// <summary>
        /// If a sync view scheduled update is pending, broadcast that information
        /// The Sync view widget makes use of this information to update a counter displayed
        /// it's UI so as to assist the user to know when  a freshly obtained result is available.
        /// Here this method finds the ignored resources update .
        /// </summary>
        public bool IsScheduledUpdateIgnoredResources()
        {
            // Same lifetime as the sync view flag: set by ScheduleUpdate and cleared when Callback
            // copies the queue.
            bool retVal;
            lock (this)
            {
                // The scheduled update queue maintains different flags for different update events.
                // This call is to know is there are any freshly refreshed ignored resources events waiting in
                // the queue for being pushed out to the UI.
                retVal = queue.Contains(JobKind.IgnoredResourcesDTO);
            }
            return retVal;
        }

        /// <summary>
        /// If a sync view scheduled update is pending, broadcast that information
        /// The Sync view widget makes use of this information to update a counter displayed
        /// it's UI so as to assist the user to know when  a freshly obtained result is available.
        /// Here this method finds the locked resources update.
        /// </summary>
        public bool IsScheduledUpdateLockedResources()
        {
            // Same lifetime as the other pending flags, for the locked-resources job.
            bool retVal;
            lock (this)
            {
                // The scheduled update queue maintains different flags for different update events.
                // This call is to know is there are any freshly refreshed locked resources events waiting in
                // the queue for being pushed out to the UI.
                retVal = queue.Contains(JobKind.LockedResourcesDTO);
            }
            return retVal;
        }

        /// <summary>
        /// Broadcast if a scheduled update is still in queue so as to update the UI with
        /// appropiate content
        /// </summary>
        private void SendScheduledUpdatesEvent()
        {
            // Reads the queue without locking. Both callers, ScheduleUpdate and Update's finally,
            // already hold lock(this), so event handlers also run while that lock is held.
            bool syncView = queue.Contains(JobKind.SyncViewDTO);
            bool ignoredResources = queue.Contains(JobKind.IgnoredResourcesDTO);
            bool lockedResources = queue.Contains(JobKind.LockedResourcesDTO);
            SyncEventsMediator.DefaultInstance.RaiseScheduledUpdatesEvent(this, Sandbox, syncView, ignoredResources, lockedResources);
        }

        /// <summary>
        /// Schedule update operation for the given JobKind; the update
        /// operation will occur in the near future.
        /// </summary>
        /// <param name="kinds">kinds of update (may be null)</param>
        public void ScheduleUpdate(JobKind[] kinds)
        {
            // Adds the kinds to the queue, announces pending work and starts a runner only if none
            // exists. Kinds added while an update runs are picked up by the reschedule in
            // Callback's finally. Null kinds add nothing but still raise the event and may start a
            // runner.
            LOG("SyncCache_Common.ScheduleUpdate", TRACING.all);
            lock (this)
            {

                //Cache the list of things to update
                if (kinds != null)
                {
                    foreach (JobKind kind in kinds)
                    {
                        queue.Add(kind);
                    }
                }

                // Send notification that there is a pending update
                SendScheduledUpdatesEvent();

                //If there is no operation going on, then schedule one
                if (this.operationRunner == null)
                {
                    // Because the runner is created under the lock there is never more than one.
                    // It calls Callback after DelayMilliseconds (1000 ms). Example: notifications
                    // at 0, 200 and 400 ms all land in the queue before the Callback at 1000 ms
                    // and are served by one Update.
                    this.operationRunner = new OperationRunner<object, object>(null);
                    operationRunner.Schedule(DelayMilliseconds, new OperationRunner<object, object>.RunWithProgress(Callback), null, null);
                }
            }
        }

        /// <summary>
        /// The op runner callback; do the update operations in the queue
        /// </summary>
        /// <param name="obj">context (unused)</param>
        /// <param name="monitor">the progress monitor</param>
        /// <returns>always null</returns>
        private object Callback(object obj, IProgressMonitor monitor)
        {
            // Copies and empties the queue under the lock, then runs Update without the lock so
            // that new notifications can be queued while it runs.
            HashSet<JobKind> updateKinds;
            lock (this)
            {
                //copy so we can release the lock
                updateKinds = new HashSet<JobKind>(queue);
                queue.Clear();
            }
            try
            {
                // Exceptions from Update are traced as warnings and never reach the runner.
                Update(updateKinds, monitor);
            }
            catch (Exception e)
            {
                RTCTrace.Msg(TraceLevel.Warning, "Exception while updating Sync cache: " + e);
            }
            finally
            {
                // operationRunner is cleared first so the nested ScheduleUpdate creates a new
                // runner for kinds queued during Update. That call takes lock(this) again on the
                // same thread, which Monitor allows.
                lock (this)
                {
                    operationRunner = null;
                    // ScheduleUpdate(null) adds nothing. It only raises the pending event and
                    // starts a new runner for what is already queued.
                    if (queue.Count > 0) ScheduleUpdate(null);
                }
            }
            return null;
        }

        /// <summary>
        /// Determine the up-to-date sync direction information for the given
        /// resource path.
        /// </summary>
        /// <param name="resourcePath">local path to a resource</param>
        /// <returns>sync information for the resource</returns>
        public virtual SyncInfo GetSyncStatus(string resourcePath)
        {
            // Returns a fresh default SyncInfo while disconnected. Otherwise returns the entry
            // built by the last sync view update, or a default one when the path is not there.
            if (Sandbox == null)
            {
                LOG("SyncCache_Common.GetSyncStatus " + resourcePath + ": no cfa/daemon running yet ", TRACING.all);
                return CreateSyncInfo();
            }
            // Rooted paths are made relative to the sandbox before the lookup. path2SyncData keys
            // are the daemon's Path or PathHint values, compared without regard to case.
            string relpath = ResilientPath.IsPathRooted(resourcePath) == true
                           ? FilesystemClient.DefaultInstance.GetRelativePath(resourcePath, Sandbox) : resourcePath;
            SyncInfo info;
            if (!path2SyncData.TryGetValue(relpath, out info))
                info = CreateSyncInfo();
            try
            {
                // A relative input is turned into an OS path because the lock lookup in IsLocked
                // needs a full path.
                if (ResilientPath.IsPathRooted(resourcePath) != true)
                    resourcePath = FilesystemClient.DefaultInstance.GetOSPath(Sandbox, resourcePath, null);
                // Only the solution path gets its solution, shared, ignored and locked values set
                // here. This == comparison is ordinal and case-sensitive, unlike the dictionary
                // lookup above.
                if (relativeSolutionPathName == relpath)
                {
                    info.Solution = true;
                    info.Shared = isSolutionShared;
                    info.Ignored = IsIgnored(relativeSolutionPathName);
                    info.Locked = IsLocked(info, resourcePath);
                }
                LOG("SyncCache_Common.GetSyncStatus " + resourcePath + ": " + info, TRACING.all);
            }
            catch (Exception e)
            {
                // An exception here is traced, and the SyncInfo found or created above is still
                // returned.
                LOG("SyncCache_Common.GetSyncStatus Exception " + e, TRACING.events);
            }
            return info;
        }

        /// <summary>
        /// Update all data HashSet contains that we have to update as a result of events, i.e. file modified
        /// </summary>
        /// <param name="queue">the kinds of updateable values to get</param>
        /// <param name="monitor">the progress monitor</param>
        public void Update(HashSet<JobKind> queue, IProgressMonitor monitor)
        {
            // Does nothing while disconnected, and in that case does not raise the
            // scheduled-updates event either.
            LOG("SyncCache_Common.Update", TRACING.all);
            if (Sandbox == null)
            {
                return;
            }
            try
            {
                monitor.BeginWork(FilesystemClientResources.SyncCache_operation_update_pending_changes, 90);
                bool updateIgnoredResources = queue.Contains(JobKind.IgnoredResourcesDTO);
                bool updateLockedResources = queue.Contains(JobKind.LockedResourcesDTO);
                bool updateSyncView = queue.Contains(JobKind.SyncViewDTO);

                //break the update job into equal parts, if necessary
                int count = 0;
                // Example: with ignored resources and the sync view queued, count is 2 and each
                // part gets 45 of the 90 ticks; with all three queued, each gets 30.
                if (updateIgnoredResources) count++;
                if (updateLockedResources) count++;
                if (updateSyncView) count++;

                //avoid dividing by zero when nothing is queued
                if (count == 0) count++;

                //get the work ticks
                int work = 90 / count;

                // The order is fixed: ignored resources, then locked resources, then the sync
                // view. Loaded components and target workspaces are recomputed only after a sync
                // view fetch, from the syncViewDTO it just stored. An exception in one step skips
                // the steps after it.
                if (updateIgnoredResources) this.UpdateIgnoredResourcesDTO(new SubProgressMonitor(monitor, work));
                if (updateLockedResources) UpdateLockedResourcesDTO(new SubProgressMonitor(monitor, work));
                if (updateSyncView)
                {
                    UpdateSyncViewDTO(new SubProgressMonitor(monitor, work));
                    UpdateLoadedComponents();
                    UpdateTargetWorkspaces();
                }
            }
            finally
            {
                // The finally announces what is still queued. This clears the UI's pending flags
                // for the kinds just handled unless new ones arrived, and it also runs after a
                // failure.
                lock (this)
                {
                    SendScheduledUpdatesEvent();
                }
                monitor.Done();
            }
        }

        public void GetUnresolvedChangesDataById(IEnumerable<string> versionableIds, out List<string> bLocalChanges, out List<string> bConflictChanges, IProgressMonitor monitor)
        {
            // Fetches the joined sync view afresh, not the cache. For every component it collects
            // local-change target ids and conflict versionable ids that equal a requested id. An
            // id is added once per matching pair, so duplicates in versionableIds give repeated
            // entries.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 3);
            try
            {
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));

                bLocalChanges = new List<string>();
                bConflictChanges = new List<string>();

                SyncViewDTO syncView = restService.getJoinSyncView(new SubProgressMonitor(monitor, 1));

                // When the view has no workspaces both outputs are returned as empty lists.
                if (syncView.Workspaces == null || syncView.Workspaces.Length == 0)
                    return;

                foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                {
                    if (workspace.Components == null || workspace.Components.Length == 0)
                        continue;
                    foreach (ComponentSyncDTO component in workspace.Components)
                    {
                        //Go through unresolved folder
                        if (component.Unresolved != null && component.Unresolved.Length > 0)
                        {
                            foreach (UnresolvedFolderSyncDTO unresolvedFolder in component.Unresolved)
                            {
                                //Look in local changes
                                if (unresolvedFolder.LocalChanges != null && unresolvedFolder.LocalChanges.Length > 0)
                                {
                                    foreach (LocalChangeSyncDTO localChange in unresolvedFolder.LocalChanges)
                                    {
                                        foreach (string vid in versionableIds)
                                        {
                                            // Ordinal == comparison of ids; the id is added once
                                            // for each requested value equal to it.
                                            if (localChange.TargetVersionableItemId == vid)
                                                bLocalChanges.Add(localChange.TargetVersionableItemId);
                                        }
                                    }
                                }
                            }

                            //go through conflict section
                            foreach (UnresolvedFolderSyncDTO unresolvedFolder in component.Unresolved)
                            {
                                if (unresolvedFolder.Conflicts != null && unresolvedFolder.Conflicts.Length > 0)
                                {
                                    foreach (ConflictSyncDTO conflictChange in unresolvedFolder.Conflicts)
                                    {
                                        foreach (string vid in versionableIds)
                                        {
                                            // Conflicts are matched on VersionableItemId, while
                                            // local changes above are matched on
                                            // TargetVersionableItemId.
                                            if (conflictChange.VersionableItemId == vid)
                                                bConflictChanges.Add(conflictChange.VersionableItemId);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            finally
            {
                monitor.Done();
            }
        }

        public void GetUnresolvedLocalChangesDataByPath(IEnumerable<string> localFullPaths, out List<string> localChanges,
            IProgressMonitor monitor)
        {
            // Compares each local change's Path, exactly as the daemon reports it, with ordinal
            // equality. No separator conversion or rooting is applied to either side before
            // comparing.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 3);
            try
            {
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));

                localChanges = new List<string>();

                SyncViewDTO syncView = restService.getJoinSyncView(new SubProgressMonitor(monitor, 1));

                if (syncView.Workspaces == null || syncView.Workspaces.Length == 0)
                    return;

                foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                {
                    if (workspace.Components == null || workspace.Components.Length == 0)
                        continue;
                    foreach (ComponentSyncDTO component in workspace.Components)
                    {
                        //Go through unresolved folder
                        if (component.Unresolved != null && component.Unresolved.Length > 0)
                        {
                            foreach (UnresolvedFolderSyncDTO unresolvedFolder in component.Unresolved)
                            {
                                //Look in local changes
                                if (unresolvedFolder.LocalChanges != null && unresolvedFolder.LocalChanges.Length > 0)
                                {
                                    foreach (LocalChangeSyncDTO localChange in unresolvedFolder.LocalChanges)
                                    {
                                        foreach (string changePath in localFullPaths)
                                        {
                                            // A path listed twice in localFullPaths is added twice
                                            // for the same change.
                                            if (localChange.Path == changePath)
                                                localChanges.Add(localChange.Path);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            finally
            {
                monitor.Done();
            }
        }

        public bool AreThereAdditionsUnderFolderPath(string parentFolderFullPath, IProgressMonitor monitor)
        {
            // Returns true when a local change that is an addition lies directly inside
            // parentFolderFullPath, as ResilientPath.IsDirectChildOf tests it. The change's daemon
            // path is first turned into a full path under the sandbox.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 3);
            bool retVal = false;
            try
            {
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));


                SyncViewDTO syncView = restService.getJoinSyncView(new SubProgressMonitor(monitor, 1));

                if (syncView.Workspaces == null || syncView.Workspaces.Length == 0)
                    return retVal;

                foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                {
                    if (workspace.Components == null || workspace.Components.Length == 0)
                        continue;
                    foreach (ComponentSyncDTO component in workspace.Components)
                    {
                        //Go through unresolved folder
                        if (component.Unresolved != null && component.Unresolved.Length > 0)
                        {
                            foreach (UnresolvedFolderSyncDTO unresolvedFolder in component.Unresolved)
                            {
                                //Look in local changes
                                if (unresolvedFolder.LocalChanges != null && unresolvedFolder.LocalChanges.Length > 0)
                                {
                                    foreach (LocalChangeSyncDTO localChange in unresolvedFolder.LocalChanges)
                                    {
                                        // Example: Path "/src/new.cs" under sandbox "C:\sb"
                                        // becomes "C:\sb\src\new.cs" on Windows before the
                                        // direct-child test against the folder.
                                        string relativePath = ResilientPath.GetResilientPath(localChange.Path.Replace(
                                            Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));
                                        string fullpath = ResilientPath.Combine(this.sandbox, relativePath);
                                        if (ResilientPath.IsDirectChildOf(fullpath, parentFolderFullPath))
                                        {
                                            if (localChange.AdditionType)
                                            {
                                                retVal = true;
                                                // break leaves only the innermost loop. The outer
                                                // loops keep running, but retVal stays true.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                return retVal;
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// Returns the target versionable ids that match the local path given or the children local changes.
        /// </summary>
        /// <param name="path">Given path</param>
        /// <param name="monitor">The progress monitor</param>
        /// <returns>An array of strings containg target versionable ids.</returns>
        public string[] GetTargetVersionableIdsForLocalChange(string path, IProgressMonitor monitor)
        {
            // Collects target ids for a local change at exactly path, plus additions and deletions
            // anywhere below it; other kinds of change below path are skipped.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 3);
            try
            {
                List<string> targetVersionableIds = new List<string>();

                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));


                SyncViewDTO syncView = restService.getJoinSyncView(new SubProgressMonitor(monitor, 1));

                // Returns null when the view has no workspaces, but an empty array when workspaces
                // exist and nothing matches.
                if (syncView.Workspaces == null || syncView.Workspaces.Length == 0)
                    return null;

                foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                {
                    if (workspace.Components == null || workspace.Components.Length == 0)
                        continue;
                    foreach (ComponentSyncDTO component in workspace.Components)
                    {
                        //Go through unresolved folder
                        if (component.Unresolved != null && component.Unresolved.Length > 0)
                        {
                            foreach (UnresolvedFolderSyncDTO unresolvedFolder in component.Unresolved)
                            {
                                //Look in local changes
                                if (unresolvedFolder.LocalChanges != null && unresolvedFolder.LocalChanges.Length > 0)
                                {
                                    foreach (LocalChangeSyncDTO localChange in unresolvedFolder.LocalChanges)
                                    {
                                        string relativePath = ResilientPath.GetResilientPath(localChange.Path.Replace(
                                            Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));
                                        string fullpath = ResilientPath.Combine(this.sandbox, relativePath);
                                        // Full paths are compared with ResilientPath.Equals. Each
                                        // local change is checked for an exact match first, and
                                        // the child test runs only when that fails.
                                        if (ResilientPath.Equals(fullpath, path))
                                        {
                                            targetVersionableIds.Add(localChange.TargetVersionableItemId);
                                        }
                                        else if (ResilientPath.IsChildOf(fullpath, path))
                                        {
                                            // Below path, only additions and deletions are taken;
                                            // other kinds of change in child paths are not
                                            // included.
                                            if (localChange.AdditionType || localChange.DeletionType)
                                            {
                                                targetVersionableIds.Add(localChange.TargetVersionableItemId);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return targetVersionableIds.ToArray();
            }
            finally
            {
                monitor.Done();
            }
        }

        public void GetUnresolvedConflictChangesDataByPath(IEnumerable<string> relativePaths, out List<string> conflictChanges, IProgressMonitor monitor)
        {
            // Compares conflict PathHint values ordinally with the given relative paths and
            // returns the matching hints, once for each matching pair.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 3);
            try
            {
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));

                conflictChanges = new List<string>();

                SyncViewDTO syncView = restService.getJoinSyncView(new SubProgressMonitor(monitor, 1));

                if (syncView.Workspaces == null || syncView.Workspaces.Length == 0)
                    return;

                foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                {
                    if (workspace.Components == null || workspace.Components.Length == 0)
                        continue;
                    foreach (ComponentSyncDTO component in workspace.Components)
                    {
                        //Go through unresolved folder
                        if (component.Unresolved != null && component.Unresolved.Length > 0)
                        {
                            foreach (UnresolvedFolderSyncDTO unresolvedFolder in component.Unresolved)
                            {
                                //go through conflict section
                                if (unresolvedFolder.Conflicts != null && unresolvedFolder.Conflicts.Length > 0)
                                {
                                    foreach (ConflictSyncDTO conflictChange in unresolvedFolder.Conflicts)
                                    {
                                        foreach (string changePath in relativePaths)
                                        {
                                            // The returned value is the matching hint itself, so
                                            // the output repeats input paths that have conflicts.
                                            if (conflictChange.PathHint == changePath)
                                                conflictChanges.Add(conflictChange.PathHint);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            finally
            {
                monitor.Done();
            }
        }

        public void GetChangesetDataForOutgoingFiles(string[] versionables, string[] versionableIds, out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            // Groups matching outgoing changes by change set. A change matches when its
            // versionable id, or its before or after parent id, equals a requested id. Each
            // matched change set is then completed with every one of its changes' ids and names,
            // so whole change sets are returned, not just the matched files.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 3);

            try
            {
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));

                List<OutgoingFileSyncInformation> aux = new List<OutgoingFileSyncInformation>();
                SyncViewDTO syncView = restService.getJoinSyncView(new SubProgressMonitor(monitor, 1));

                if (syncView.Workspaces != null)
                {
                    foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                    {
                        if (workspace.Components != null)
                        {
                            foreach (ComponentSyncDTO component in workspace.Components)
                            {
                                if (component.OutgoingChangeSetsAfterBasis != null)
                                {
                                    //Go through the outgoing changesets
                                    foreach (ChangeSetSyncDTO outChangeSet in component.OutgoingChangeSetsAfterBasis)
                                    {
                                        if (outChangeSet.Changes != null)
                                        {
                                            foreach (ChangeFolderSyncDTO outChangeFolder in outChangeSet.Changes)
                                            {
                                                if (outChangeFolder.Changes != null)
                                                {
                                                    foreach (ChangeSyncDTO outChange in outChangeFolder.Changes)
                                                    {
                                                        //if the targetVersionable matches any of versionableIds
                                                        //create outgoing file sync information and populate it
                                                        foreach (string versionableId in versionableIds)
                                                        {
                                                            // Example: asking for folder id F matches a change
                                                            // whose AfterParentItemId is F, so a file added into
                                                            // F brings in its change set. F, not the file's id,
                                                            // is recorded for that match, and the completion
                                                            // pass below then adds the file's own id.
                                                            if (outChange.VersionableItemId.Equals(versionableId) ||
                                                                string.Equals(outChange.AfterParentItemId, versionableId) ||
                                                                string.Equals(outChange.BeforeParentItemId, versionableId))
                                                            {
                                                                //get the output structure for this changset if it has been created
                                                                OutgoingFileSyncInformation outputChanges = null;
                                                                // Linear search of aux by change set id. Entries are
                                                                // added only when none exists for that id, so at
                                                                // most one is found.
                                                                foreach (OutgoingFileSyncInformation auxInfo in aux)
                                                                {
                                                                    if (auxInfo.changesetId.Equals(outChangeSet.ChangeSetItemId))
                                                                    {
                                                                        outputChanges = auxInfo;
                                                                    }
                                                                }

                                                                if (outputChanges == null)
                                                                {
                                                                    string targetRepoURL = workspace.TargetRepositoryUrl;
                                                                    string targetWorkspaceId = workspace.TargetWorkspaceItemId;

                                                                    // The target repository and workspace come from the
                                                                    // workspace unless the component sets both, in which
                                                                    // case the component's pair replaces both together.
                                                                    if (component.TargetRepositoryUrl != null && component.TargetWorkspaceItemId != null)
                                                                    {
                                                                        targetRepoURL = component.TargetRepositoryUrl;
                                                                        targetWorkspaceId = component.TargetWorkspaceItemId;
                                                                    }

                                                                    // Work item details are built only once, when the
                                                                    // change set's entry is first created.
                                                                    WorkItemInfo[] workItems = WorkItemInfo.GetWorkItemInfo(outChangeSet.WorkItems);

                                                                    outputChanges = CreateOutgoingFileSyncInformation(outChangeSet.ChangeSetItemId, workspace.RepositoryUrl,
                                                                        workspace.WorkspaceItemId, targetRepoURL, targetWorkspaceId, workItems, outChangeSet.IsActive, outChangeSet.ChangeSetComment,
                                                                        workspace, component, outChangeSet);
                                                                    aux.Add(outputChanges);
                                                                }

                                                                outputChanges.versionableIds.Add(versionableId);
                                                                outputChanges.versionableNames.Add(outChange.VersionableName);
                                                                outputChanges.pathHints.Add(outChange.PathHint);
                                                                // break stops checking further requested ids for
                                                                // this change, so one change is recorded once even
                                                                // if it matches several ids.
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            //add all the outgoing change information to the changesets that have been selected
                                            OutgoingFileSyncInformation auxOutVersionables = null;
                                            // After every folder of this change set is scanned,
                                            // the completion pass adds the id and name of each of
                                            // its changes if not already present. pathHints are
                                            // not extended in this pass.
                                            foreach (OutgoingFileSyncInformation outInfo in aux)
                                            {
                                                if (outInfo.changesetId.Equals(outChangeSet.ChangeSetItemId))
                                                {
                                                    auxOutVersionables = outInfo;
                                                }
                                            }

                                            if (auxOutVersionables != null)
                                            {
                                                foreach (ChangeFolderSyncDTO outChangeFolder in outChangeSet.Changes)
                                                {
                                                    if (outChangeFolder.Changes != null)
                                                    {
                                                        foreach (ChangeSyncDTO outChange in outChangeFolder.Changes)
                                                        {
                                                            // Names are removed from duplication independently
                                                            // of ids, so two changes with the same name add it
                                                            // only once and the two lists can differ in length.
                                                            if (!auxOutVersionables.versionableIds.Contains(outChange.VersionableItemId))
                                                            {
                                                                auxOutVersionables.versionableIds.Add(outChange.VersionableItemId);
                                                            }

                                                            if (!auxOutVersionables.versionableNames.Contains(outChange.VersionableName))
                                                            {
                                                                auxOutVersionables.versionableNames.Add(outChange.VersionableName);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                fileSyncData = aux.ToArray();
            }
            finally
            {
                monitor.Done();
            }
        }

        public void GetChangesetDataForOutgoingFilesByPath(IEnumerable<string> relativePaths, out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            // Like the id-based lookup, but it matches PathHint ordinally against relativePaths
            // and records only the matching changes. There is no completion pass and no break, so
            // a hint listed twice in relativePaths is recorded twice.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 3);

            try
            {
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));

                List<OutgoingFileSyncInformation> aux = new List<OutgoingFileSyncInformation>();
                SyncViewDTO syncView = restService.getJoinSyncView(new SubProgressMonitor(monitor, 1));

                if (syncView.Workspaces != null)
                {
                    foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                    {
                        if (workspace.Components != null)
                        {
                            foreach (ComponentSyncDTO component in workspace.Components)
                            {
                                if (component.OutgoingChangeSetsAfterBasis != null)
                                {
                                    //Go through the outgoing changesets
                                    foreach (ChangeSetSyncDTO outChangeSet in component.OutgoingChangeSetsAfterBasis)
                                    {
                                        if (outChangeSet.Changes != null)
                                        {
                                            foreach (ChangeFolderSyncDTO outChangeFolder in outChangeSet.Changes)
                                            {
                                                if (outChangeFolder.Changes != null)
                                                {
                                                    foreach (ChangeSyncDTO outChange in outChangeFolder.Changes)
                                                    {
                                                        foreach (string relativePath in relativePaths)
                                                        {
                                                            // Ordinal == comparison; the paths must be in the
                                                            // daemon's PathHint form to match.
                                                            if (outChange.PathHint == relativePath)
                                                            {
                                                                //get the output structure for this changset if it has been created
                                                                OutgoingFileSyncInformation outputChanges = null;
                                                                foreach (OutgoingFileSyncInformation auxInfo in aux)
                                                                {
                                                                    if (auxInfo.changesetId.Equals(outChangeSet.ChangeSetItemId))
                                                                    {
                                                                        outputChanges = auxInfo;
                                                                    }
                                                                }

                                                                if (outputChanges == null)
                                                                {
                                                                    string targetRepoURL = workspace.TargetRepositoryUrl;
                                                                    string targetWorkspaceId = workspace.TargetWorkspaceItemId;

                                                                    if (component.TargetRepositoryUrl != null && component.TargetWorkspaceItemId != null)
                                                                    {
                                                                        targetRepoURL = component.TargetRepositoryUrl;
                                                                        targetWorkspaceId = component.TargetWorkspaceItemId;
                                                                    }
                                                                    WorkItemInfo[] workItems = WorkItemInfo.GetWorkItemInfo(outChangeSet.WorkItems);

                                                                    outputChanges = CreateOutgoingFileSyncInformation(outChangeSet.ChangeSetItemId, workspace.RepositoryUrl,
                                                                        workspace.WorkspaceItemId, targetRepoURL, targetWorkspaceId, workItems,
                                                                        outChangeSet.IsActive, outChangeSet.ChangeSetComment, workspace, component, outChangeSet);
                                                                    aux.Add(outputChanges);
                                                                }

                                                                // Here the change's own VersionableItemId is stored,
                                                                // unlike the id-based lookup, which stores the
                                                                // requested id.
                                                                outputChanges.versionableIds.Add(outChange.VersionableItemId);
                                                                outputChanges.versionableNames.Add(outChange.VersionableName);
                                                                outputChanges.pathHints.Add(outChange.PathHint);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                fileSyncData = aux.ToArray();
            }
            finally
            {
                monitor.Done();
            }
        }

        public void GetChangeSetDataForChangeSetIds(string[] changeSetIds, out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            // Returns one entry for each requested change set found among the outgoing change
            // sets, in view order. The entries' id, name and path lists stay empty because no
            // change inside is scanned. Ids that are not found are simply absent.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 3);

            try
            {
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));

                List<OutgoingFileSyncInformation> aux = new List<OutgoingFileSyncInformation>();
                List<String> auxID = new List<string>();

                //copy into array list since we have to do quite a few accesses
                foreach (string aChangeSetId in changeSetIds)
                    auxID.Add(aChangeSetId);

                SyncViewDTO syncView = restService.getJoinSyncView(new SubProgressMonitor(monitor, 1));

                if(syncView.Workspaces != null)
                {
                    foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                    {
                        if (workspace.Components != null)
                        {
                            foreach (ComponentSyncDTO component in workspace.Components)
                            {
                                if (component.OutgoingChangeSetsAfterBasis != null)
                                {
                                    foreach (ChangeSetSyncDTO outChangeSet in component.OutgoingChangeSetsAfterBasis)
                                    {
                                        //If change set Id is in the list to search for
                                        if (outChangeSet.ChangeSetItemId != null && auxID.Contains(outChangeSet.ChangeSetItemId))
                                        {
                                            //get the output structure for this changset if it has been created
                                            OutgoingFileSyncInformation outputChanges = null;
                                            // Stops at the first entry for this change set, which
                                            // keeps one entry per id when the same change set
                                            // appears under several components or workspaces.
                                            foreach (OutgoingFileSyncInformation auxInfo in aux)
                                            {
                                                if (auxInfo.changesetId.Equals(outChangeSet.ChangeSetItemId))
                                                {
                                                    outputChanges = auxInfo;
                                                    break;
                                                }
                                            }

                                            if (outputChanges == null)
                                            {
                                                string targetRepoURL = workspace.TargetRepositoryUrl;
                                                string targetWorkspaceId = workspace.TargetWorkspaceItemId;

                                                if (component.TargetRepositoryUrl != null && component.TargetWorkspaceItemId != null)
                                                {
                                                    targetRepoURL = component.TargetRepositoryUrl;
                                                    targetWorkspaceId = component.TargetWorkspaceItemId;
                                                }
                                                WorkItemInfo[] workItems = WorkItemInfo.GetWorkItemInfo(outChangeSet.WorkItems);

                                                outputChanges = CreateOutgoingFileSyncInformation(outChangeSet.ChangeSetItemId, workspace.RepositoryUrl,
                                                    workspace.WorkspaceItemId, targetRepoURL, targetWorkspaceId, workItems,
                                                    outChangeSet.IsActive, outChangeSet.ChangeSetComment, workspace, component, outChangeSet);
                                                aux.Add(outputChanges);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                fileSyncData = aux.ToArray();
            }
            finally
            {
                monitor.Done();
            }
        }

        public void GetActiveChangesetDataForOutgoingFiles(string[] versionables, string[] versionableIds, out OutgoingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            // Filters the outgoing lookup to active change sets and keeps their order.
            try
            {
                //get all the outgoing files for the given version ids/names
                OutgoingFileSyncInformation[] outgoingFileData = null;
                // The same monitor is passed to the inner lookup, which calls
                // ProgressMonitorUtil.BeginWork on it and finishes in its own finally; this method
                // calls Done again in its finally.
                GetChangesetDataForOutgoingFiles(versionables, versionableIds, out outgoingFileData, monitor);

                List<OutgoingFileSyncInformation> auxList = new List<OutgoingFileSyncInformation>();
                //Go through the list obtained and only keep the active ones.
                if (outgoingFileData != null)
                {
                    foreach (OutgoingFileSyncInformation outInfo in outgoingFileData)
                    {
                        // An inactive change set is dropped whole, even if it holds a requested
                        // file.
                        if (outInfo.isActive) auxList.Add(outInfo);
                    }
                }

                fileSyncData = auxList.ToArray();
            }
            finally
            {
                monitor.Done();
            }
        }

        public void GetChangesetDataForIncomingFilesByPath(IEnumerable<string> relativePaths, out IncomingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            // Walks IncomingChangeSetsAfterBasis of the view returned by getSyncView, not the
            // joined view that the outgoing and unresolved lookups use. Matching is ordinal on
            // PathHint, with no completion pass.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 3);

            try
            {
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));

                List<IncomingFileSyncInformation> aux = new List<IncomingFileSyncInformation>();

                // Incoming data is read from getSyncView, as UpdateSyncViewDTO does.
                SyncViewDTO syncView = restService.getSyncView(new SubProgressMonitor(monitor, 1));

                if (syncView.Workspaces != null)
                {
                    foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                    {
                        if (workspace.Components != null)
                        {
                            foreach (ComponentSyncDTO component in workspace.Components)
                            {
                                if (component.IncomingChangeSetsAfterBasis != null)
                                {
                                    //Go through the incoming changesets
                                    foreach (ChangeSetSyncDTO incChangeSet in component.IncomingChangeSetsAfterBasis)
                                    {
                                        if (incChangeSet.Changes != null)
                                        {
                                            foreach (ChangeFolderSyncDTO incChangeFolder in incChangeSet.Changes)
                                            {
                                                if (incChangeFolder.Changes != null)
                                                {
                                                    foreach (ChangeSyncDTO incChange in incChangeFolder.Changes)
                                                    {
                                                        foreach (string relativePath in relativePaths)
                                                        {
                                                            if (incChange.PathHint == relativePath)
                                                            {
                                                                //get the output structure for this changset if it has been created
                                                                IncomingFileSyncInformation outputChanges = null;
                                                                foreach (IncomingFileSyncInformation auxInfo in aux)
                                                                {
                                                                    if (auxInfo.sourceChangesetId.Equals(incChangeSet.ChangeSetItemId))
                                                                    {
                                                                        outputChanges = auxInfo;
                                                                    }
                                                                }

                                                                if (outputChanges == null)
                                                                {
                                                                    //populate the target information from the workspace, but prefer
                                                                    //the component's workspaceId and repoURI when they are set
                                                                    string targetWorkspaceId = workspace.TargetWorkspaceItemId;
                                                                    string targetRepoURL = workspace.TargetRepositoryUrl;

                                                                    // Each target value falls back to the workspace's on
                                                                    // its own, unlike the outgoing lookups, which need
                                                                    // both component values before using either.
                                                                    // Example: a component with a target workspace id
                                                                    // but an empty repository URL gives the component's
                                                                    // workspace with the workspace's repository URL.
                                                                    if (!string.IsNullOrEmpty(component.TargetWorkspaceItemId))
                                                                    {
                                                                        targetWorkspaceId = component.TargetWorkspaceItemId;
                                                                    }

                                                                    if (!string.IsNullOrEmpty(component.TargetRepositoryUrl))
                                                                    {
                                                                        targetRepoURL = component.TargetRepositoryUrl;
                                                                    }

                                                                    outputChanges = CreateIncomingFileSyncInformation(incChangeSet.ChangeSetItemId, workspace.RepositoryUrl,
                                                                        workspace.WorkspaceItemId, targetRepoURL, targetWorkspaceId,
                                                                        workspace, component, incChangeSet);
                                                                    aux.Add(outputChanges);
                                                                }

                                                                outputChanges.versionableIds.Add(incChange.VersionableItemId);
                                                                outputChanges.versionableNames.Add(incChange.VersionableName);
                                                                outputChanges.pathHints.Add(incChange.PathHint);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                fileSyncData = aux.ToArray();
            }
            finally
            {
                monitor.Done();
            }
        }

        public void GetChangesetDataForIncomingFiles(string[] versionables, string[] versionableIds, out IncomingFileSyncInformation[] fileSyncData, IProgressMonitor monitor)
        {
            // Mirror of GetChangesetDataForOutgoingFiles for incoming change sets. It matches on
            // versionable or parent ids, records the requested id, then completes each matched
            // change set with all of its change ids and names.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingChangeSetDetails_Progress, 3);

            try
            {
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));

                List<IncomingFileSyncInformation> aux = new List<IncomingFileSyncInformation>();

                SyncViewDTO syncView = restService.getSyncView(new SubProgressMonitor(monitor, 1));

                if (syncView.Workspaces != null)
                {
                    foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                    {
                        if (workspace.Components != null)
                        {
                            foreach (ComponentSyncDTO component in workspace.Components)
                            {
                                if (component.IncomingChangeSetsAfterBasis != null)
                                {
                                    //Go through the incoming changesets
                                    foreach (ChangeSetSyncDTO incChangeSet in component.IncomingChangeSetsAfterBasis)
                                    {
                                        if (incChangeSet.Changes != null)
                                        {
                                            foreach (ChangeFolderSyncDTO incChangeFolder in incChangeSet.Changes)
                                            {
                                                if (incChangeFolder.Changes != null)
                                                {
                                                    foreach (ChangeSyncDTO incChange in incChangeFolder.Changes)
                                                    {
                                                        //if the targetVersionable matches any of versionableIds
                                                        //create incoming file sync information and populate it
                                                        foreach (string versionableId in versionableIds)
                                                        {
                                                            // Calls Equals on VersionableItemId, while the
                                                            // parent ids use the static string.Equals, which
                                                            // accepts nulls on both sides.
                                                            if (incChange.VersionableItemId.Equals(versionableId) ||
                                                                string.Equals(incChange.AfterParentItemId, versionableId) ||
                                                                string.Equals(incChange.BeforeParentItemId, versionableId))
                                                            {
                                                                //get the output structure for this changset if it has been created
                                                                IncomingFileSyncInformation outputChanges = null;
                                                                foreach (IncomingFileSyncInformation auxInfo in aux)
                                                                {
                                                                    if (auxInfo.sourceChangesetId.Equals(incChangeSet.ChangeSetItemId))
                                                                    {
                                                                        outputChanges = auxInfo;
                                                                    }
                                                                }

                                                                if (outputChanges == null)
                                                                {
                                                                    //populate the target information from the workspace, but prefer
                                                                    //the component's workspaceId and repoURI when they are set
                                                                    string targetWorkspaceId = workspace.TargetWorkspaceItemId;
                                                                    string targetRepoURL = workspace.TargetRepositoryUrl;

                                                                    if (!string.IsNullOrEmpty(component.TargetWorkspaceItemId))
                                                                    {
                                                                        targetWorkspaceId = component.TargetWorkspaceItemId;
                                                                    }

                                                                    if (!string.IsNullOrEmpty(component.TargetRepositoryUrl))
                                                                    {
                                                                        targetRepoURL = component.TargetRepositoryUrl;
                                                                    }

                                                                    outputChanges = CreateIncomingFileSyncInformation(incChangeSet.ChangeSetItemId, workspace.RepositoryUrl,
                                                                        workspace.WorkspaceItemId, targetRepoURL, targetWorkspaceId,
                                                                        workspace, component, incChangeSet);

                                                                    //add it to the output structure list
                                                                    aux.Add(outputChanges);
                                                                }

                                                                // The requested id is recorded. The change's own id
                                                                // is added by the completion pass below if it
                                                                // differs.
                                                                outputChanges.versionableIds.Add(versionableId);
                                                                outputChanges.versionableNames.Add(incChange.VersionableName);
                                                                outputChanges.pathHints.Add(incChange.PathHint);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            //add all the incoming change information to the changesets that have been selected
                                            IncomingFileSyncInformation auxIncVersionables = null;
                                            // The completion pass runs for each incoming change
                                            // set, and only where an entry exists for it.
                                            foreach (IncomingFileSyncInformation incInfo in aux)
                                            {
                                                if (incInfo.sourceChangesetId.Equals(incChangeSet.ChangeSetItemId))
                                                {
                                                    auxIncVersionables = incInfo;
                                                }
                                            }

                                            if (auxIncVersionables != null)
                                            {
                                                foreach (ChangeFolderSyncDTO incChangeFolder in incChangeSet.Changes)
                                                {
                                                    if (incChangeFolder.Changes != null)
                                                    {
                                                        foreach (ChangeSyncDTO incChange in incChangeFolder.Changes)
                                                        {
                                                            if (!auxIncVersionables.versionableIds.Contains(incChange.VersionableItemId))
                                                            {
                                                                auxIncVersionables.versionableIds.Add(incChange.VersionableItemId);
                                                            }

                                                            if (!auxIncVersionables.versionableNames.Contains(incChange.VersionableName))
                                                            {
                                                                auxIncVersionables.versionableNames.Add(incChange.VersionableName);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                fileSyncData = aux.ToArray();
            }
            finally
            {
                monitor.Done();
            }
        }

        public void GetIncomingBaselinesInformation(List<string> componentIds, out IncomingBaselineInformation[] baselineInformation, IProgressMonitor monitor)
        {
            // Builds one entry for each incoming baseline of every component whose id is in
            // componentIds. The component's target values are passed as they are, with no fallback
            // to the workspace's.
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.FetchingBaselineInformationInProgress, 3);

            List<IncomingBaselineInformation> outputBaselines = new List<IncomingBaselineInformation>();
            try
            {
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandbox, new SubProgressMonitor(monitor, 1));

                SyncViewDTO syncView = restService.getSyncView(new SubProgressMonitor(monitor, 1));

                if (syncView.Workspaces != null)
                {
                    foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                    {
                        if (workspace.Components != null)
                        {
                            foreach (ComponentSyncDTO component in workspace.Components)
                            {
                                // A component listed under several workspaces contributes its
                                // baselines once for each of them.
                                if (componentIds.Contains(component.ComponentItemId) && component.IncomingBaselines != null)
                                {
                                    foreach (BaselineSyncDTO baseline in component.IncomingBaselines)
                                    {
                                        IncomingBaselineInformation outputBaseline = CreateIncomingBaselineInformation(component.ComponentItemId, baseline.BaselineItemId,
                                            workspace.RepositoryUrl, workspace.WorkspaceItemId,
                                            component.TargetRepositoryUrl, component.TargetWorkspaceItemId,
                                            workspace, component, baseline);
                                        outputBaselines.Add(outputBaseline);
                                    }
                                }

                            }
                        }
                    }
                }
            }
            finally
            {
                monitor.Done();
            }
            // Assigned after the finally, so the output is set only when the try block completes
            // normally.
            baselineInformation = outputBaselines.ToArray();
        }


        public bool AnyWorkspaceHasCurrentFlowTarget(string sandboxPath, IProgressMonitor monitor)
        {
            // Queries the sandboxPath argument rather than the current sandbox. Returns true at
            // the first workspace whose target workspace id is set and differs from its own id; a
            // workspace whose target is itself does not count.
            try
            {
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.
                    GetFilesystemRestClient(sandboxPath, new SubProgressMonitor(monitor, 1));

                SyncViewDTO syncView = restService.getSyncView(new SubProgressMonitor(monitor, 5));

                if(syncView != null && syncView.Workspaces != null)
                {
                    foreach (WorkspaceSyncDTO workspace in syncView.Workspaces)
                    {
                        // A null or empty target id never counts, whatever the workspace id is.
                        if (!string.IsNullOrEmpty(workspace.TargetWorkspaceItemId) &&
                            !workspace.WorkspaceItemId.Equals(workspace.TargetWorkspaceItemId))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            finally
            {
                monitor.Done();
            }
        }

        private IncomingBaselineInformation CreateIncomingBaselineInformation(string componentItemId, string baselineItemId,
            string sourceRepositoryURI, string sourceWorkspaceId, string targetRepositoryURI, string targetWorkspaceId,
            WorkspaceSyncDTO wkspSyncDTO, ComponentSyncDTO compSyncDTO, BaselineSyncDTO baselineSyncDTO)
        {
            // Copies the arguments into a new entry and keeps references to the source DTOs for
            // callers that need more detail.
            IncomingBaselineInformation outputBaselineInfo = new IncomingBaselineInformation();

            outputBaselineInfo.componentItemId = componentItemId;
            outputBaselineInfo.baselineItemId = baselineItemId;
            outputBaselineInfo.sourceRepositoryURI = sourceRepositoryURI;
            outputBaselineInfo.sourceWorkspaceId = sourceWorkspaceId;

            outputBaselineInfo.targetRepositoryURI = targetRepositoryURI;
            outputBaselineInfo.targetWorkspaceId = targetWorkspaceId;

            outputBaselineInfo.wkspSyncDTO = wkspSyncDTO;
            outputBaselineInfo.compSyncDTO = compSyncDTO;
            outputBaselineInfo.baselineSyncDTO = baselineSyncDTO;

            return outputBaselineInfo;
        }

        private OutgoingFileSyncInformation CreateOutgoingFileSyncInformation(string changeSetItemId, string sourceRepositoryURI, string sourceWorkspaceId,
            string targetRepositoryURI, string targetWorkspaceId, WorkItemInfo[] workItemInfos,
            bool isActive, string changeSetComment, WorkspaceSyncDTO wkspSyncDTO, ComponentSyncDTO compSyncDTO, ChangeSetSyncDTO changeSetSyncDTO)
        {
            // Every outgoing entry starts with empty id, name and path-hint lists that the lookups
            // append to.
            OutgoingFileSyncInformation outputChangesetInfo = new OutgoingFileSyncInformation();
            outputChangesetInfo.versionableIds = new List<string>();
            outputChangesetInfo.versionableNames = new List<string>();
            outputChangesetInfo.pathHints = new List<string>();

            outputChangesetInfo.changesetId = changeSetItemId;
            outputChangesetInfo.sourceRepositoryURI = sourceRepositoryURI;
            outputChangesetInfo.targetRepositoryURI = targetRepositoryURI;
            outputChangesetInfo.sourceWorkspaceId = sourceWorkspaceId;
            outputChangesetInfo.targetWorkspaceId = targetWorkspaceId;
            outputChangesetInfo.workItemInfos = workItemInfos;
            outputChangesetInfo.isActive = isActive;
            // A null comment is stored as the empty string, so consumers of outgoing entries see
            // no null comment.
            outputChangesetInfo.changeSetComment = changeSetComment == null ? "" : changeSetComment;

            outputChangesetInfo.wkspSyncDTO = wkspSyncDTO;
            outputChangesetInfo.compSyncDTO = compSyncDTO;
            outputChangesetInfo.changeSetSyncDTO = changeSetSyncDTO;

            return outputChangesetInfo;
        }

        private IncomingFileSyncInformation CreateIncomingFileSyncInformation(string changeSetItemId, string sourceRepositoryURI, string sourceWorkspaceId, 
            string targetRepositoryURI, string targetWorkspaceId, WorkspaceSyncDTO wkspSyncDTO, ComponentSyncDTO compSyncDTO, ChangeSetSyncDTO changeSetSyncDTO)
        {
            // Incoming entries carry no comment, work items or active flag; only ids, targets and
            // the source DTOs are set.
            IncomingFileSyncInformation outputChangesetInfo = new IncomingFileSyncInformation();
            outputChangesetInfo.versionableIds = new List<string>();
            outputChangesetInfo.versionableNames = new List<string>();
            outputChangesetInfo.pathHints = new List<string>();

            outputChangesetInfo.sourceChangesetId = changeSetItemId;
            outputChangesetInfo.sourceRepositoryURI = sourceRepositoryURI;
            outputChangesetInfo.sourceWorkspaceId = sourceWorkspaceId;
            outputChangesetInfo.targetRepositoryURI = targetRepositoryURI;
            outputChangesetInfo.targetWorkspaceId = targetWorkspaceId;

            outputChangesetInfo.changeSetSyncDTO = changeSetSyncDTO;
            outputChangesetInfo.compSyncDTO = compSyncDTO;
            outputChangesetInfo.wkspSyncDTO = wkspSyncDTO;

            return outputChangesetInfo;
        }

        #region privates

        /// <summary>
        /// Get the sync view from the daemon and update the internal sync data.
        /// Fire off a refresh event for each path whose sync data has changed.
        /// </summary>
        /// <param name="monitor">the progress monitor</param>
        private void UpdateSyncViewDTO(
            IProgressMonitor monitor)
        {
            try
            {
                // Fetches the sync view and its description, rebuilds the per-path SyncInfo table
                // from loaded components only, and raises events for paths whose info changed.
                // componentId2DTOMap covers every component, loaded or not.
                monitor.BeginWork(FilesystemClientResources.SyncCache_operation_update_pending_changes, 3);
                LOG("SyncCache_Common.UpdateSyncViewDTO", TRACING.all);
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(Sandbox, new SubProgressMonitor(monitor, 1));

                SyncViewDTO newSyncViewDTO = restService.getSyncView(new SubProgressMonitor(monitor, 1));
                // The new view is stored before the description and table are rebuilt; GetItemId
                // and the other readers of syncViewDTO see it at once.
                this.syncViewDTO = newSyncViewDTO;

                ParmsSyncDescription parms = new ParmsSyncDescription();
                parms.id = newSyncViewDTO.Id;
                DescriptionSyncDTO desc = restService.getSyncDescription(parms, new SubProgressMonitor(monitor, 1));
                // A description is kept only when exactly one item comes back; zero or several
                // items clear it.
                if (desc.Items != null && desc.Items.Length == 1)
                {
                    this.syncViewDescription = desc.Items[0].Value;
                }
                else
                {
                    this.syncViewDescription = null;
                }

                // Built in new dictionaries and swapped in at the end, so readers see either the
                // complete old table or the complete new one.
                Dictionary<string, SyncInfo> newData = new Dictionary<string, SyncInfo>(StringComparer.OrdinalIgnoreCase);
                Dictionary<string, ComponentSyncDTO> newComponentMap = new Dictionary<string, ComponentSyncDTO>();

               //New data
                if (newSyncViewDTO.Workspaces != null)
                {
                    foreach (WorkspaceSyncDTO wkspSync in newSyncViewDTO.Workspaces)
                    {
                        if (wkspSync.Components != null)
                        {
                            foreach (ComponentSyncDTO compSync in wkspSync.Components)
                            {
                                // Only loaded components add per-path entries, but every component
                                // is still added to the component map below.
                                if (compSync.Loaded)
                                {
                                    // compose unresolved section
                                    if (compSync.Unresolved != null)
                                    {
                                        foreach (UnresolvedFolderSyncDTO unresolved in compSync.Unresolved)
                                        {
                                            // compose local changes info
                                            if (unresolved.LocalChanges != null)
                                            {
                                                foreach (LocalChangeSyncDTO change in unresolved.LocalChanges)
                                                {
                                                    LOG("SyncCache_Common.Update - Local change: " + change.Path + " - " + change.ResultingPath, TRACING.all);
                                                    SyncInfo info;
                                                    // Local changes are keyed by Path, and conflicts and
                                                    // change sets by PathHint. One entry collects flags
                                                    // from every section that names the path. Example: a
                                                    // file with an outgoing change and a conflict gets
                                                    // one SyncInfo with both Outgoing and Conflict true.
                                                    if (!newData.TryGetValue(change.Path, out info))
                                                    {
                                                        info = CreateSyncInfo();
                                                        newData.Add(change.Path, info);
                                                    }
                                                    info.Unresolved = true;
                                                    // Addition takes the value from the last local
                                                    // change seen for this path.
                                                    info.Addition = change.AdditionType;
                                                }
                                            }

                                            // compose conflicts info
                                            if (unresolved.Conflicts != null)
                                            {
                                                foreach (ConflictSyncDTO conflict in unresolved.Conflicts)
                                                {
                                                    SyncInfo info;
                                                    if (!newData.TryGetValue(conflict.PathHint, out info))
                                                    {
                                                        info = CreateSyncInfo();
                                                        newData.Add(conflict.PathHint, info);
                                                    }
                                                    // Conflicts only set Conflict and leave Unresolved
                                                    // as it was.
                                                    info.Conflict = true;
                                                }
                                            }

                                        }
                                    }

                                    // compose incoming changesets
                                    if (compSync.IncomingChangeSetsAfterBasis != null)
                                    {
                                        foreach (ChangeSetSyncDTO incomingChangesets in compSync.IncomingChangeSetsAfterBasis)
                                        {
                                            if (incomingChangesets.Changes != null)
                                            {
                                                foreach (ChangeFolderSyncDTO changeFolder in incomingChangesets.Changes)
                                                {
                                                    if (changeFolder.Changes != null)
                                                    {
                                                        foreach (ChangeSyncDTO change in changeFolder.Changes)
                                                        {
                                                            SyncInfo info;
                                                            if (!newData.TryGetValue(change.PathHint, out info))
                                                            {
                                                                info = CreateSyncInfo();
                                                                newData.Add(change.PathHint, info);
                                                            }
                                                            info.Incoming = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    

                                    // compose outgoing changesets
                                    if (compSync.OutgoingChangeSetsAfterBasis != null)
                                    {
                                        foreach (ChangeSetSyncDTO outgoingChangeset in compSync.OutgoingChangeSetsAfterBasis)
                                        {
                                            if (outgoingChangeset.Changes != null)
                                            {
                                                foreach (ChangeFolderSyncDTO changeFolder in outgoingChangeset.Changes)
                                                {
                                                    if (changeFolder.Changes != null)
                                                    {
                                                        foreach (ChangeSyncDTO change in changeFolder.Changes)
                                                        {
                                                            SyncInfo info;
                                                            if (!newData.TryGetValue(change.PathHint, out info))
                                                            {
                                                                info = CreateSyncInfo();
                                                                newData.Add(change.PathHint, info);
                                                            }
                                                            info.Outgoing = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                //cache component information
                                ComponentSyncDTO compDTO;
                                // The first DTO for a component id is kept; the same component in
                                // a later workspace does not replace it.
                                if (!newComponentMap.TryGetValue(compSync.ComponentItemId, out compDTO))
                                {
                                    newComponentMap.Add(compSync.ComponentItemId, compSync);
                                }
                            }
                        }
                    }
                }
                // The component map is replaced before the path comparison and events below.
                this.componentId2DTOMap = newComponentMap;
                //Compare old data and make sure we fire the appropriate refresh event for each path
                {
                    // A path is reported when it is new, gone, or its info no longer matches. The
                    // set keeps a path from being listed twice when both loops flag it. Example:
                    // old {a: Outgoing} and new {a: Outgoing, b: Incoming} give updates {b}.
                    HashSet<string> updates = new HashSet<string>();
                    SyncInfo newInfo;
                    SyncInfo oldInfo;
                    //new file/folders and changes
                    foreach (KeyValuePair<string, SyncInfo> pair in newData)
                    {
                        // Checks entries that are new or changed since the last update.
                        if (!path2SyncData.TryGetValue(pair.Key, out oldInfo) || !SyncInfo.Match(pair.Value, oldInfo))
                        {
                            updates.Add(pair.Key);
                        }
                    }
                    //removed sync view elements
                    foreach (KeyValuePair<string, SyncInfo> pair in path2SyncData)
                    {
                        //Make sure it exists in the new table
                        if (!newData.TryGetValue(pair.Key, out newInfo) || !SyncInfo.Match(pair.Value, newInfo))
                        {
                            updates.Add(pair.Key);
                        }
                    }

                    //Update to the new data
                    this.path2SyncData = newData;

                    //Send an event for the sync view
                    LOG("SyncCache_Common.SyncViewEvent", TRACING.events);
                    // The sync view event is raised on every update, whether or not anything
                    // changed, while the status event is raised only when some path differs.
                    SyncEventsMediator.DefaultInstance.RaiseSyncViewEvent(this, Sandbox, newSyncViewDTO);
                    //Send a refresh event for all paths that changed
                    
                    if (updates.Count > 0)
                    {
                        LOG("SyncCache.SyncStatusEvent - " + updates.Count, TRACING.events);
                        foreach (string path in updates)
                        {
                            LOG(path, TRACING.all);
                        }
                        // Passes the changed paths with no project list.
                        SyncEventsMediator.DefaultInstance.RaiseSyncStatusEvent(this, new List<string>(updates), null, false);
                    }
                    monitor.Worked(1);
                }
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// This method updates the ignored resources dto from the daemon containing the
        /// up to date ignored resources list.
        /// Once successfully updated, this method raises a sync status event for other
        /// interested parties to update their state in light of any ignored resources left out.
        /// </summary>
        /// <param name="monitor"></param>
        private void UpdateIgnoredResourcesDTO(
            IProgressMonitor monitor)
        {
            try
            {
                // Requests ignored files and folders under every known project path at unlimited
                // depth, replaces the two ignored sets, and raises a status event for all projects
                // that lists the ignored paths.
                monitor.BeginWork(FilesystemClientResources.SyncCache_operation_update_ignored_resources, 3);
                LOG("SyncCache_Common.UpdateIgnoredResourcesDTO", TRACING.all);
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(Sandbox, new SubProgressMonitor(monitor, 1));

                List<string> all;
                // Project paths are copied under the lock, and the request is built outside it.
                lock (this)
                {
                    //Collect the paths of all known projects
                    all = new List<string>(this.path2Projects.Keys);
                }

                HashSet<string> sIgnoredFiles = new HashSet<string>();
                HashSet<string> sIgnoredFolders = new HashSet<string>();

                ParmsGetIgnoredResourcesPaths requestInfo = new ParmsGetIgnoredResourcesPaths();
                requestInfo.sandboxRoot = Sandbox;
                // A depth of -1 asks for results at unlimited depth. With no known projects, roots
                // is an empty array.
                requestInfo.depth = -1;
                requestInfo.roots = new String[all.Count];

                SubProgressMonitor smonitor = new SubProgressMonitor(monitor, 1);
                try
                {
                    smonitor.BeginWork(FilesystemClientResources.SyncCache_operation_fetching_ignore_resources, all.Count);
                    for (int i = 0; i < all.Count; i++)
                    {
                        string relativePath = FilesystemClient.DefaultInstance.GetRelativePath(all[i], this.Sandbox);
                        requestInfo.roots[i] = relativePath;
                    }

                    IgnoredResourcesDTO ignoredResourcesDTO = null;
                    try
                    {
                        // This REST call is given all.Count ticks of the sub-monitor, which
                        // matches the total begun above.
                        ignoredResourcesDTO = restService.getIgnoredResources(requestInfo, new SubProgressMonitor(smonitor, all.Count));
                    }
                    catch (TeamRepositoryException e)
                    {
                        // A repository failure leaves the old ignored sets in place and raises no
                        // event; the outer finally still completes the monitor.
                        LOG("SyncCache_Common.UpdateIgnoredResourcesDTO Exception " + e, TRACING.events);
                        return;

                    }

                    // Null lists from the daemon simply leave the new sets empty.
                    if (ignoredResourcesDTO.IgnoredFiles != null)
                    {
                        foreach (PathDTO p in ignoredResourcesDTO.IgnoredFiles)
                        {
                            sIgnoredFiles.Add(PathUtil.GetResourcePath(p));
                        }
                    }
                    if (ignoredResourcesDTO.IgnoredFolders != null)
                    {
                        foreach (PathDTO p in ignoredResourcesDTO.IgnoredFolders)
                        {
                            sIgnoredFolders.Add(PathUtil.GetResourcePath(p));
                        }
                    }
                }
                finally
                {
                    smonitor.Done();
                }

                // Assigned after both new sets are fully built, replacing the earlier sets rather
                // than changing them.
                ignoredFiles = sIgnoredFiles;
                ignoredFolders = sIgnoredFolders;

                //Get the updated records
                List<string> resourcesToUpdate = new List<string>();
                // The paths to refresh are the ignored files followed by the ignored folders.
                resourcesToUpdate.AddRange(this.ignoredFiles);
                resourcesToUpdate.AddRange(this.ignoredFolders);

                List<object> projects = new List<object>();
                lock (this)
                {
                    //Send updates for all know projects. Later someone may call Filters.updateCache to used updated information
                    foreach (HashSet<object> set in path2Projects.Values) { projects.AddRange(set); }
                }

                // With no known projects no status event is raised, although the ignored sets were
                // still replaced.
                if (projects.Count > 0)
                {
                    LOG("SyncCache_Common.UpdateIgnoredResourcesDTO - Sending SyncStatusEvent to refresh " + projects.Count + " project(s)", TRACING.events);
                    SyncEventsMediator.DefaultInstance.RaiseSyncStatusEvent(this, null, projects, resourcesToUpdate, false);
                }
                monitor.Worked(1);
            }
            finally
            {
                monitor.Done();
            }
        }

        /// <summary>
        /// This method updates the locked resources dto from the daemon containing the
        /// up to date locked resources list, and updates the cache. 
        /// Once successfully updated, this method raises a scheduled updates event and a sync status event for other
        /// interested parties to update their state in light of any locked files.
        /// </summary>
        /// <param name="monitor"></param>
        private void UpdateLockedResourcesDTO(
            IProgressMonitor monitor)
        {
            // The 100 ticks go 5 at the start, 10 for the client, 70 for the fetch and cache
            // update, 10 after the events and 5 in the finally.
            monitor.BeginWork(FilesystemClientResources.SyncCache_operation_update_locked_resources1, 100);
            monitor.Worked(5);
            try
            {
                LOG("SyncCache_Common.UpdateLockedResourcesDTO", TRACING.all);
                IFilesystemRestClient restService = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(Sandbox, new SubProgressMonitor(monitor, 10));

                SubProgressMonitor smonitor1 = new SubProgressMonitor(monitor, 70);
                try
                {
                    smonitor1.BeginWork(FilesystemClientResources.SyncCache_operation_fetching_locked_resources1, 70);

                    LockedResourcesDTO lockedResourcesDTO = null;
                    try
                    {
                        // 50 of the sub-monitor's 70 ticks go to the fetch and 20 to the cache
                        // update.
                        lockedResourcesDTO = restService.getLockedResources(new SubProgressMonitor(smonitor1, 50));
                    }
                    catch (TeamRepositoryException e)
                    {
                        // On a repository failure the lock cache is not updated and no events are
                        // raised; the finally still reports its ticks.
                        LOG("SyncCache_Common.UpdateLockedResourcesDTO Exception " + e, TRACING.events);
                        return;
                    }

                    // LockedResourcesCache.Instance is the store that IsLocked reads. This class
                    // does not keep the DTO itself.
                    LockedResourcesCache.Instance.Update(lockedResourcesDTO, new SubProgressMonitor(smonitor1, 20));
                }
                finally
                {
                    smonitor1.Done();
                }

                //Sync bar is notified of locked files but empty event is sent when there are no locked files
                //So send an empty event now throwing away list of locked files from lockedResourcesDTO
                //so sync bar event rebuilds list from LockedResourcesCache
                LOG("SyncCache_Common.UpdateLockedResourcesDTO - Sending ScheduledUpdatesEvent", TRACING.events);
                // Only the locked-resources flag is true in this event.
                SyncEventsMediator.DefaultInstance.RaiseScheduledUpdatesEvent(this, Sandbox, false, false, true);


                List<object> projects = new List<object>();
                lock (this)
                {
                    //Send updates for all know projects. Later someone may call Filters.updateCache to use updated information
                    foreach (HashSet<object> set in path2Projects.Values) { projects.AddRange(set); }
                }

                // Unlike the ignored-resources update, the status event is raised even when no
                // projects are known.
                LOG("SyncCache_Common.UpdateLockedResourcesDTO - Sending SyncStatusEvent to refresh " + projects.Count + " project(s)", TRACING.events);
                //send null as list of resources to update so that everything updated
                SyncEventsMediator.DefaultInstance.RaiseSyncStatusEvent(this, null, projects, null, true);

                monitor.Worked(10);
            }
            finally
            {
                // The last 5 ticks and Done are reported even when the fetch fails and the method
                // returns early.
                monitor.Worked(5);
                monitor.Done();
            }
        }

        /// <summary>does the given path mean something under the current cfa?</summary>
        /// <param name="resourcePath">path to a resource</param>
        /// <returns>is it under the cfa?</returns>
        public bool IsShared(string resourcePath)
        {
            // Tests the path against the current sandbox with ResilientPath.IsChildOf; while
            // disconnected, sandbox is null.
            return ResilientPath.IsChildOf(resourcePath, sandbox);
        }

        /// <summary>does this path (relative to the CFA) point to an ignored path?</summary>
        /// <param name="resourcePath">path relative to the CFA</param>
        /// <returns>is it ignored?</returns>
        public bool IsIgnored(string resourcePath)
        {

            // Both set references are read once, so a swap by UpdateIgnoredResourcesDTO during the
            // check does not change the sets being searched. A path counts as ignored on an exact
            // match in the files set or when it starts with any ignored folder string.
            HashSet<string> igresults = ignoredFiles;
            HashSet<string> igresultfolders = ignoredFolders;
            string resPath = ResilientPath.IsPathRooted(resourcePath) == true
                           ? FilesystemClient.DefaultInstance.GetRelativePath(resourcePath, Sandbox) : resourcePath;

            // Now that the server returns both the ignored  files  and the ignored folders, both those lists must be referred while determining if this resource is
            // part of the ignored list
            // Note: If this began to take up a lot of performance, we could iterate over the children (rather than parents) here
            if (igresults.Contains(resPath))
            {
                return true;
            }
            foreach (string iFolder in igresultfolders)
            {
                // Prefix test on the raw strings, using string.StartsWith's default comparison,
                // which is culture-sensitive and case-sensitive.
                if (resPath.StartsWith(iFolder))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find out if this resource is locked on the server.  
        /// The resource can be a folder or a file.
        /// 
        /// If the resource is locked then set the lock decorator.
        /// This will override the sync decorator.
        /// </summary>
        /// <param name="syncInfo">Out parameter 
        ///                          Decorator information</param>
        /// <param name="resourceFullPath">Path to a resource</param>
        /// <returns>true if the resource is locked, false if it is not</returns>
        protected bool IsLocked(SyncInfo syncInfo, string resourceFullPath)
        {
            // A non-empty decoration from LockedResourcesCache means the resource is locked. The
            // decoration is written into syncInfo.LockInfo, and syncInfo is left unchanged
            // otherwise.
            string lockInfo = LockedResourcesCache.Instance.GetLockDecoration(resourceFullPath);
            if (!string.IsNullOrEmpty(lockInfo))
            {
                syncInfo.LockInfo = lockInfo;
                return true;
            }
            return false;
        }

        public bool IsLoadedComponent(string repositoryUrl, string workspaceItemId, string componentItemId)
        {
            bool isLoaded;
            lock (this)
            {
                // The set lookup relies on LoadedComponent's equality and hash code over the three
                // values passed to its constructor.
                isLoaded = this.loadedComponents.Contains(new LoadedComponent(repositoryUrl, workspaceItemId, componentItemId));
            }
            return isLoaded;
        }

        /// <summary>
        /// Does the sandbox have this workspace loaded (at least one component is loaded)
        /// </summary>
        /// <param name="repositoryUrl">The repository Url</param>
        /// <param name="workspaceItemId">The workspace id</param>
        /// <returns></returns>
        public bool IsWorkspaceLoaded(string repositoryUrl, string workspaceItemId)
        {
            bool isLoaded = false;
            lock (this)
            {
                //we store all the component ids, but we need to need to know if a workspace is loaded at least partially
                foreach (LoadedComponent loadedComponent in this.loadedComponents)
                {
                    // True when any loaded component has this workspace id.
                    if (loadedComponent.workspaceItemId.Equals(workspaceItemId))
                    {
                        isLoaded = true;
                        break;
                    }
                }
            }
            return isLoaded;
        }
        /// <summary>
        /// Is the given component list partially loaded i.e. some components are not loaded in the sandbox.
        /// </summary>
        /// <param name="repositoryUrl">The repository Url</param>
        /// <param name="workspaceItemId">The workspace id</param>
        /// <param name="componentItemIds">The list of components</param>
        /// <returns></returns>
        public bool IsWorkspacePartiallyLoaded(string repositoryUrl, string workspaceItemId, List<string> componentItemIds)
        {
            bool isPartiallyLoaded = false;
            lock (this)
            {
                // True when at least one listed component is not loaded for this repository and
                // workspace; false for an empty list or when all are loaded. Example: ids [A, B]
                // with only A loaded give flags [true, false], so the method returns true.
                if (componentItemIds.Count > 0)
                {
                    bool[] loadedComponentSet = new bool[componentItemIds.Count];
                    for (int i = 0; i < componentItemIds.Count; i++)
                    {
                        loadedComponentSet[i] = loadedComponents.Contains(new LoadedComponent(repositoryUrl, workspaceItemId, componentItemIds[i]));
                    }

                    foreach (bool isLoaded in loadedComponentSet)
                    {
                        if (!isLoaded)
                        {
                            isPartiallyLoaded = true;
                            break;
                        }
                    }
                }
            }

            return isPartiallyLoaded;
        }

        /// <summary>
        /// Get the list of loaded workspaces, key = workspace id, value = workspace name
        /// </summary>
        public Dictionary<string, string> GetLoadedWorkspacesForComponent(string repositoryUrl, string componentItemId)
        {
            // Walks the cached sync view and keeps the workspaces in which this component is
            // loaded, keyed by workspace id with the workspace name as value.
            Dictionary<string, string> workspaces = new Dictionary<string, string>();
            lock (this)
            {
                if (syncViewDTO != null && syncViewDTO.Workspaces != null)
                {
                    foreach (WorkspaceSyncDTO workspace in syncViewDTO.Workspaces)
                    {
                        // A new LoadedComponent is built for each workspace so that the set lookup
                        // can use equality on all three values.
                        if (loadedComponents.Contains(new LoadedComponent(repositoryUrl, workspace.WorkspaceItemId, componentItemId)))
                        {
                            workspaces.Add(workspace.WorkspaceItemId, workspace.WorkspaceName);
                        }
                    }
                }
            }
            return workspaces;
        }

        /**
         * @return the list of loaded components for a given sandbox
         */
        public List<LoadedComponent> GetLoadedComponents()
        {
            List<LoadedComponent> result;
            lock (this)
            {
                // A copy made under the lock, so callers can enumerate it while updates replace
                // the set.
                result = new List<LoadedComponent>(loadedComponents);
            }
            return result;
        }

        public List<WorkspaceWrapper> GetLoadedWorkspaces()
        {
            List<WorkspaceWrapper> loadedWorkspaces;
            lock (this)
            {
                // Lists every workspace in the cached sync view, whether or not any of its
                // components is loaded; the last three wrapper arguments are fixed values.
                loadedWorkspaces = new List<WorkspaceWrapper>();
                if (syncViewDTO != null && syncViewDTO.Workspaces != null)
                {
                    foreach (WorkspaceSyncDTO workspace in syncViewDTO.Workspaces)
                    {
                        WorkspaceWrapper wrapper = new WorkspaceWrapper(workspace.RepositoryUrl, workspace.WorkspaceItemId, workspace.WorkspaceName, null, null, false);
                        loadedWorkspaces.Add(wrapper);
                    }
                }
            }
            return loadedWorkspaces;
        }

        private void UpdateLoadedComponents()
        {
            // Reads the stored view once, so an update that replaces syncViewDTO during this loop
            // does not affect it.
            SyncViewDTO syncViewDto = this.syncViewDTO;

            //Go throught he sync view to get all the components
            HashSet<LoadedComponent> newLoadedComponents = new HashSet<LoadedComponent>();
            if (syncViewDto != null && syncViewDto.Workspaces != null)
            {
                foreach (WorkspaceSyncDTO workspace in syncViewDto.Workspaces)
                {
                    if (workspace.Components != null)
                    {
                        foreach (ComponentSyncDTO component in workspace.Components)
                        {
                            if (component.Loaded)
                            {
                                newLoadedComponents.Add(new LoadedComponent(workspace.RepositoryUrl, workspace.WorkspaceItemId, component.ComponentItemId));
                            }
                        }
                    }
                }
            }

            //compare with the previous one
            bool unchanged;
            lock (this)
            {
                // SetEquals compares contents, so the order of workspaces and components in the
                // view does not matter.
                unchanged = loadedComponents.SetEquals(newLoadedComponents);
            }

            //send event to update view menus if there is any difference
            if (!unchanged)
            {
                // The new set is assigned outside the lock, after the comparison, and
                // GetLoadedComponents then copies it under the lock for the event.
                loadedComponents = newLoadedComponents;
                SyncEventsMediator.DefaultInstance.RaiseLoadedComponentsEvent(this, this.Sandbox, GetLoadedComponents());
            }
        }

        private void UpdateTargetWorkspaces()
        {
            // Collects target workspaces named at workspace level and at component level. The
            // event is raised only when the set differs from the previous one.
            SyncViewDTO syncViewDto = this.syncViewDTO;

            // Go throught he sync view to get all the target workspaces
            HashSet<TargetWorkspace> newTargetWorkspaces = new HashSet<TargetWorkspace>();
            if (syncViewDto != null && syncViewDto.Workspaces != null)
            {
                foreach (WorkspaceSyncDTO workspace in syncViewDto.Workspaces)
                {
                    // Only a null target id is skipped here; an empty id still produces an entry.
                    if (workspace.TargetWorkspaceItemId != null)
                    {
                        TargetWorkspace tw = new TargetWorkspace(workspace.TargetRepositoryUrl, workspace.TargetWorkspaceItemId);
                        if (!newTargetWorkspaces.Contains(tw))
                        {
                            newTargetWorkspaces.Add(tw);
                        }

                    }
                    if (workspace.Components != null)
                    {
                        foreach (ComponentSyncDTO component in workspace.Components)
                        {
                            if (component.TargetWorkspaceItemId != null)
                            {
                                TargetWorkspace tw = new TargetWorkspace(component.TargetRepositoryUrl, component.TargetWorkspaceItemId);
                                if (!newTargetWorkspaces.Contains(tw))
                                {
                                    newTargetWorkspaces.Add(tw);
                                }

                            }
                        }
                    }
                }
            }

            //compare with the previous one
            bool unchanged;
            lock (this)
            {
                unchanged = targetWorkspaces.SetEquals(newTargetWorkspaces);
            }

            //send event to update view menus if there is any difference
            if (!unchanged)
            {
                targetWorkspaces = newTargetWorkspaces;
                // The event carries a copy made under the lock by GetTargetWorkspaces.
                SyncEventsMediator.DefaultInstance.RaiseSyncTargetsChangedEvent(this.Sandbox, GetTargetWorkspaces());
            }
        }

        public List<TargetWorkspace> GetTargetWorkspaces()
        {
            List<TargetWorkspace> result;
            lock (this)
            {
                // A copy made under the lock, as in GetLoadedComponents.
                result = new List<TargetWorkspace>(targetWorkspaces);
            }
            return result;
        }

        /// <summary>
        /// Returns the component name given a componentId(aliasId) from the ComponentDTO map
        /// created during the sync view update routine call.
        /// </summary>
        /// <param name="componentId"></param>
        /// <returns></returns>
        public string GetComponentName(string componentId)
        {
            ComponentSyncDTO compSyncDTO;
            // Falls back to the unknown-name resource when the id is not in the map, which is the
            // case for every id before the first sync view update and after a disconnect.
            if (!componentId2DTOMap.TryGetValue(componentId, out compSyncDTO))
            {
                return FilesystemClientResources.LockInfoContributorName_Unknown;
            }

            return compSyncDTO.ComponentName;
        }

        public bool IsComponentNotLocal(string componentId)
        {
            ComponentSyncDTO compSyncDTO;
            //a component missing from the map is reported as not local;
            //otherwise it is not local if it was added in the target or removed locally
            if (!componentId2DTOMap.TryGetValue(componentId, out compSyncDTO))
            {
                return true;
            }
            else
            {
                // A component found in the map counts as not local when either flag is set.
                return (compSyncDTO.TargetAddedType || compSyncDTO.LocalRemovedType);
            }
        }
        #endregion

        public virtual SyncInfo CreateSyncInfo()
        {
            // Every SyncInfo this class builds, in GetSyncStatus and UpdateSyncViewDTO, comes from
            // this virtual method, so an override changes its type everywhere.
            return new SyncInfo();
        }

        #region In-process Listeners

        /// <summary>
        /// This method schedules a SyncViewDTO update. It is called when a change to the sync view
        /// is noticed outside of the daemon notifications.
        /// </summary>
        public void RaiseSyncViewEvent()
        {
            // Unlike the daemon handlers, this queues the job even while disconnected. Update then
            // returns at once because Sandbox is null.
            LOG("SyncCache_Common.OnRefreshSyncViewEvent - sync view refresh event received from outside daemon", TRACING.events);
            this.ScheduleUpdate(new JobKind[] { JobKind.SyncViewDTO });
        }

        #endregion
    }
}
