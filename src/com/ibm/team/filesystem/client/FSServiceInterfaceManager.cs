/*
 * Keeps one CopyFileArea per sandbox path in a process-wide singleton. It creates an area and
 * starts its daemon the first time a path is requested, then hands out typed service interfaces
 * and the notification channel from that area. Every change to the area map happens under a
 * TimedLock on the manager with a five-second timeout, retried in an endless loop until it is
 * acquired. Repository login and logout handlers are attached when the first area is added and
 * detached when the map empties, and each such event is passed on to every area. A special NO_CFA
 * area serves callers that need a daemon without a sandbox, and it is disconnected when the sync
 * view event fires.
 */
using System.Collections.Generic;
using System.Threading;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.filesystem.common;
using com.ibm.team.filesystem.service;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.filesystem.workitems;
using com.ibm.team.foundation.core.events;
using com.ibm.team.foundation.core.locking;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.status;
using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.repository;
using com.ibm.team.repository.client;
using com.ibm.team.repository.common;
using com.ibm.team.repository.common.events;
using com.ibm.team.repository.service;
using com.ibm.team.RTC.NET.diagnostic;
using com.ibm.team.filesystem.client.workitems;
using System;
using com.ibm.team.foundation.core.io;

namespace com.ibm.team.filesystem.client {

    /// <summary>
    /// Responsible for ensuring only 1 SI single instance is created per Copyfilearea.
    /// It takes into account that multiple threads can try to get an interface at the same time.
    /// Since this is the entry point to communicate to the CFA, any thread that is trying to get an SI for a CFA, will fail on the lock SFIM if another thread beat him to it.
    /// </summary>
    public class FSServiceInterfaceManager {
        /// <summary>
        /// Backing delegate for CopyFileAreaConnected. It is raised from OnCopyFileAreaConnected,
        /// which skips the NO_CFA area.
        /// </summary>
        private event ProgressMonitorEventHandler<CfaEventArgs> copyFileAreaConnected;
        public event ProgressMonitorEventHandler<CfaEventArgs> CopyFileAreaConnected {
            add { copyFileAreaConnected += value; } remove { copyFileAreaConnected -= value; }
        }
        /// <summary>
        /// Created once in the static constructor, so every caller of DefaultInstance shares the
        /// same map and event subscriptions.
        /// </summary>
        private static readonly FSServiceInterfaceManager instance;
        /// <summary>
        /// Map from sandbox path to its area. Entries are added, removed or cleared only while the
        /// manager's TimedLock is held.
        /// </summary>
        private readonly IDictionary<string, CopyFileArea> fileAreas;

        public static FSServiceInterfaceManager DefaultInstance {
            get { return instance; }
        }

        static FSServiceInterfaceManager() {
            instance = new FSServiceInterfaceManager();
        }

        private FSServiceInterfaceManager() {
            // StringPathComparer lets a lookup with a path that ResilientPath.Equals matches find
            // the existing area instead of creating a second one.
            fileAreas = new Dictionary<string, CopyFileArea>(new StringPathComparer());
            // Subscribed for the lifetime of the singleton and never removed in this class.
            DomainUpdateEventMediator.DefaultInstance.DomainRemoved += Domain_Removed;
        }
        /// <summary>
        /// Called when a domain (like SCM) is removed on a login event. It will disconnect all sandboxes associated with that domain.
        /// </summary>
        private void Domain_Removed(object sender, DomainUpdateEventArgs e) {
            // Only the SCM domain triggers a full disconnect; removals of any other domain are
            // ignored.
            if (e.domainName.Equals("SCM")) {
                DisconnectAll(new NullProgressMonitor());
            }
        }

        /// <summary>
        /// Called only when the map is empty just before its first area is added, so the handlers
        /// are attached once per non-empty period rather than once per area.
        /// </summary>
        private void ConnectToLogInEvents() {
            ITeamRepositoryEventMediator eventMedia = TeamPlatform.GetTeamRepositoryEventMediator();
            eventMedia.RepositoryLogInPhase1 += new EventHandler<RepositoryOperationEventArgs>(FireRepositoryLogInPhase1);
            eventMedia.RepositoryLoggedOut += new EventHandler<RepositoryOperationEventArgs>(FireRepositoryLogout);
        }

        /// <summary>
        /// Removing freshly created delegates works because delegates compare equal by target and
        /// method. This is called when DisconnectAll empties the map or when Disconnect removes the
        /// last area.
        /// </summary>
        private void DisconnectFromLogInEvents() {
            ITeamRepositoryEventMediator eventMedia = TeamPlatform.GetTeamRepositoryEventMediator();
            eventMedia.RepositoryLogInPhase1 -= new EventHandler<RepositoryOperationEventArgs>(FireRepositoryLogInPhase1);
            eventMedia.RepositoryLoggedOut -= new EventHandler<RepositoryOperationEventArgs>(FireRepositoryLogout);
        }

        /// <summary>
        /// Spends 90 of 100 units notifying the areas and the last 10 in the finally block, so the
        /// monitor is always completed. Failures are wrapped, traced as a warning and swallowed, so
        /// they do not propagate into the login event.
        /// </summary>
        private void FireRepositoryLogInPhase1(object sender,
                   RepositoryOperationEventArgs e) {

            // The monitor returned by BeginWork replaces the one on the event args, so the finally
            // block reports its work to that monitor.
            e.monitor = ProgressMonitorUtil.BeginWork(e.monitor, FilesystemClientResources.Login, 100);
            try {
                NotifyAllLoginStateChange(e.repository, new SubProgressMonitor(e.monitor, 90));
            } catch (Exception ex) {
                var exception = new TeamRepositoryException(FilesystemClientResources.FSServiceInterfaceManager_error_sync_login_state, ex);
                RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, exception);
            } finally {
                e.monitor.Worked(10);
                e.monitor.Done();
            }

        }

        /// <summary>
        /// Same as the login handler but without progress reporting. NotifyAllLoginStateChange
        /// reads the repository state to decide that this is a logout.
        /// </summary>
        private void FireRepositoryLogout(object sender,
                 RepositoryOperationEventArgs e) {

            try {
                NotifyAllLoginStateChange(e.repository, new NullProgressMonitor());
            } catch (Exception ex) {
                var exception = new TeamRepositoryException(FilesystemClientResources.FSServiceInterfaceManager_error_sync_login_state, ex);
                RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, exception);
            }
        }

        /// <summary>
        /// Returns a copy of the current keys, taken without the lock, so later changes to the map
        /// do not alter the returned list.
        /// </summary>
        public List<string> GetLocalFileAreas() {
            List<string> localFileAreaList = new List<string>(fileAreas.Keys.Count);
            localFileAreaList.AddRange(fileAreas.Keys);
            return localFileAreaList;
        }

        /// <summary>
        /// Creates the area and starts its daemon if the path has not been seen before.
        /// </summary>
        public IClientNotificationChannel GetNotificationChannel(string localFileArea, IProgressMonitor monitor) {
            return GetCopyFileArea(localFileArea, monitor).DaemonConnection.NotificationChannel;
        }

        public T GetServiceInterface<T>(string localFileArea, IProgressMonitor monitor) {
            return GetCopyFileArea(localFileArea, monitor).GetServiceInterface<T>();
        }

        /// <summary>
        /// Uses any registered area, preferring a real sandbox over the NO_CFA one; see
        /// GetACopyFileArea.
        /// </summary>
        public T GetServiceInterface<T>(IProgressMonitor monitor) {
            return GetACopyFileArea(monitor).GetServiceInterface<T>();
        }
        /// <summary>
        /// The remaining getters are typed shortcuts over the two GetServiceInterface overloads.
        /// The overloads without a path let the manager choose the area.
        /// </summary>
        public IFilesystemRestClient GetFilesystemRestClient(string localFileArea, IProgressMonitor monitor) {
            return GetServiceInterface<IFilesystemRestClient>(localFileArea, monitor);
        }

        public IFilesystemRestClient GetFilesystemRestClient(IProgressMonitor monitor) {
            return GetServiceInterface<IFilesystemRestClient>(monitor);
        }

        public IDebugRestClient GetDebugRestClient(IProgressMonitor monitor) {
            return GetServiceInterface<IDebugRestClient>(monitor);
        }

        public IDebugRestClient GetDebugRestClient(string localFileArea, IProgressMonitor monitor) {
            return GetServiceInterface<IDebugRestClient>(localFileArea, monitor);
        }

        public IFileSystemWorkItemRestClient GetFileSystemWorkItemRestClient(string localFileArea, IProgressMonitor monitor) {
            return GetServiceInterface<IFileSystemWorkItemRestClient>(localFileArea, monitor);
        }
        public IFileSystemWorkItemRestClient GetFileSystemWorkItemRestClient(IProgressMonitor monitor) {
            return GetServiceInterface<IFileSystemWorkItemRestClient>(monitor);
        }

        /// <summary>
        /// Does not return service interfaces for a sandbox that is used to make the daemon aware of the supported eclipse platform version
        /// </summary>
        private CopyFileArea GetCopyFileArea(string localFileArea, IProgressMonitor monitor) {
            // The count of failed lock attempts is used only in the warning message. The loop
            // never gives up, so the calling thread waits until the lock is free.
            int numtries = 0;
            while (true) {
                // Waits up to 5000 ms for the manager lock. On timeout HasLock is false, and the
                // loop logs a warning and tries again.
                using (TimedLock<object> slock = new TimedLock<object>(this, 5000)) {
                    if (slock.HasLock) {
                        // A NO_CFA request is served by any existing area whose daemon belongs to
                        // a real sandbox. If there is none, the request falls through to the
                        // normal lookup, which returns or creates the NO_CFA area itself.
                        if      ((FileSystemConstants.NO_CFA.Equals(localFileArea)) && (fileAreas.Values.Count!=0)) {
                            var allcfas = fileAreas.Values;
                            var cfaEnum = allcfas.GetEnumerator();
                            cfaEnum.Reset();
                            while(cfaEnum.MoveNext()){
                                var cfa = cfaEnum.Current;
                                if (!cfa.DaemonConnection.LocalFileArea.Equals(FileSystemConstants.NO_CFA)) {
                                  return cfa;
                                }
                            }
                        }
                        // An existing area is returned as is. The monitor is marked done because
                        // no daemon has to be started.
                        if (fileAreas.ContainsKey(localFileArea)) {
                            ProgressMonitorUtil.Done(monitor);
                            return fileAreas[localFileArea];
                        }

                        // This is the first CFA
                        if (fileAreas.Keys.Count == 0) {
                            // Attaching the login handlers on the change from empty to one area
                            // pairs with DisconnectFromLogInEvents when the map empties again.
                            ConnectToLogInEvents();
                        }

                        // The area is stored in the map before StartDaemon runs, and the daemon
                        // starts while the lock is still held. A second thread asking for the same
                        // path therefore waits, then finds this entry instead of starting another
                        // daemon.
                        CopyFileArea newCfa = new CopyFileArea(localFileArea);
                        // Hooked so that connections of this area are passed on to
                        // CopyFileAreaConnected subscribers.
                        newCfa.Connected += OnCopyFileAreaConnected;
                        fileAreas[localFileArea] = newCfa;
                        newCfa.StartDaemon(monitor);

                        return newCfa;
                    }
                    // Reached only when the timed lock failed. The counter is incremented inside
                    // the message, so the first warning reads 1.
                    RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, String.Format("Failed to acquire lock in function GetCopyFileArea {0} times  for thread {1}",
                                ++numtries, Thread.CurrentThread.ManagedThreadId));

                }
            }
        }
        /// <summary>
        /// Returns a service interface for any copyfilearea that is currently attached.
        /// If unable to find any, it defaults to the one that is used for supporting supported eclipse platform connections.
        /// </summary>
        private CopyFileArea GetACopyFileArea(IProgressMonitor monitor) {
            // Retries without logging until the lock is acquired.
            while (true) {
                using (TimedLock<object> slock = new TimedLock<object>(this, 5000)) {
                    if (slock.HasLock) {
                        // Ends up holding the last area seen whose daemon is tied to NO_CFA, and
                        // is used only when no real sandbox area exists. For example, with only
                        // the NO_CFA area in the map, the loop finds no real sandbox and returns
                        // that area.
                        CopyFileArea cfa = null;
                        var vals = fileAreas.Values;
                        if(vals.Count!=0){
                            var cfaEnum = vals.GetEnumerator();
                            cfaEnum.Reset();
                            while(cfaEnum.MoveNext()){
                                var currentcfa = cfaEnum.Current;
                                if (!currentcfa.DaemonConnection.LocalFileArea.Equals(FileSystemConstants.NO_CFA)) {
                                    return currentcfa;
                                }
                                cfa = currentcfa;
                            }
                        }
                        if (cfa != null) {
                            return cfa;
                        }

                        // Launch the daemon to support the version of eclipse platform supported.
                        SyncEventsMediator.DefaultInstance.SyncViewEvent += SyncViewEventFired;
                        // Reached only with an empty map. The sync view handler is attached before
                        // the NO_CFA area is created, so a later sync view event disconnects it.
                        // The nested GetCopyFileArea call takes the same manager lock again while
                        // it is still held here.
                        return GetCopyFileArea(FileSystemConstants.NO_CFA, monitor);
                    }
                }
            }

        }



        /// <summary>
        /// Passes a connection on only when there are subscribers and the area is not NO_CFA. Each
        /// handler is invoked through ProgressMonitorEvents with a shared MultiStatus, and a non-OK
        /// result is traced as a warning rather than thrown.
        /// </summary>
        private void OnCopyFileAreaConnected(object sender, CfaEventArgs args, IProgressMonitor monitor) {
            if ((copyFileAreaConnected != null) && (!args.CopyFileArea.Equals(FileSystemConstants.NO_CFA))) {
                MultiStatus status = new MultiStatus(FilesystemClientResources.FSServiceInterfaceManager_error_while_notifying);
                ProgressMonitorEvents.RaiseEvent(copyFileAreaConnected.GetInvocationList(), this, args, monitor, status);

                if (status.Severity != Severity.Ok) {
                    RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, status);
                }
            }
        }

        public void NotifyAllLoginStateChange(ITeamRepository repository, IProgressMonitor monitor) {

            string op = FilesystemClientResources.Login;

            // Login and Connected count as logging in. Every other state is treated as a logout
            // and changes the progress label.
            if (repository.State == TeamRepositoryState.Login || repository.State == TeamRepositoryState.Connected) {
                RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, "FSServiceInterfaceManager: Daemon(s) logging in for repository " + repository.ConnectionInfo.DisplayName);
            } else {
                RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, "FSServiceInterfaceManager: Daemon(s) logging out for repository " + repository.ConnectionInfo.DisplayName);
                op = FilesystemClientResources.Logout;
            }
            // One unit per area, counted before the lock is taken; each area then gets a one-unit
            // sub-monitor.
            monitor = ProgressMonitorUtil.BeginWork(monitor, op, fileAreas.Count);

            try {
                // Retries without logging until the lock is obtained, then notifies all areas in
                // one pass and leaves the loop.
                while (true) {
                    using (TimedLock<object> slock = new TimedLock<object>(this, 5000)) {
                        if (slock.HasLock) {
                            // Areas are notified in dictionary order. An exception from one area
                            // stops the remaining ones and propagates after the monitor is marked
                            // done.
                            foreach (CopyFileArea cfa in fileAreas.Values) {
                                cfa.NotifyLoginStateChange(repository, new SubProgressMonitor(monitor, 1));
                            }
                            break;
                        }
                    }
                }
            } finally {
                monitor.Done();
            }
        }



        /// <summary>
        /// Reports only whether an area for the path is registered in the map, matched through
        /// StringPathComparer. It does not query the daemon process itself.
        /// </summary>
        public bool IsDaemonRunning(string fileSystemArea) {

            int numtries = 0;
            while (true) {
                using (TimedLock<object> slock = new TimedLock<object>(this, 5000)) {
                    if (slock.HasLock) {
                        return fileAreas.ContainsKey(fileSystemArea);
                    }
                    RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, String.Format("Failed to acquire lock in function IsDaemonRunning {0} times for thread {1}",
                                ++numtries, Thread.CurrentThread.ManagedThreadId));

                }
            }
        }

        /// <summary>
        /// Disconnects every area, empties the map and detaches the login handlers, all within one
        /// hold of the lock, so no area can be added partway through.
        /// </summary>
        public void DisconnectAll(IProgressMonitor monitor) {
            // The work total is the area count read before the lock, one unit per area.
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                FilesystemClientResources.FSServiceInterfaceManager_operation_disconnect_all_daemons,
                fileAreas.Values.Count);


            try {
                int numtries = 0;
                while (true) {
                    using (TimedLock<object> slock = new TimedLock<object>(this, 5000)) {
                        if (slock.HasLock) {
                            foreach (CopyFileArea cfa in fileAreas.Values) {
                                cfa.Disconnect(new SubProgressMonitor(monitor, 1));
                            }

                            // Clearing after the loop rather than inside it avoids changing the
                            // dictionary while it is being enumerated, which would throw.
                            fileAreas.Clear();
                            DisconnectFromLogInEvents();
                            break;
                        }
                        RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, String.Format("Failed to acquire lock in function DisconnectAll {0} times for thread {1}",
                               ++numtries, Thread.CurrentThread.ManagedThreadId));

                    }
                }
            } finally {
                monitor.Done();
            }
        }

        /// <summary>
        /// When the path is not registered, nothing happens apart from progress reporting.
        /// </summary>
        public void Disconnect(string fileSystemArea, IProgressMonitor monitor) {
            int numtries = 0;
            // The 100 units are split as 30 for fetching the REST client, 40 for deregistering the
            // sandbox and 30 for disconnecting its area.
            monitor = ProgressMonitorUtil.BeginWork(monitor,
                FilesystemClientResources.FSServiceInterfaceManager_operation_disconnect_all_daemons,
                100);
            try {
                while (true) {

                    using (TimedLock<object> slock = new TimedLock<object>(this, 5000)) {
                        if (slock.HasLock) {
                            RTCTrace.Msg(System.Diagnostics.TraceLevel.Info, String.Format("Unregistering Sandbox {0}", fileSystemArea));
                            monitor.Subtask = FilesystemClientResources.FSServiceInterfaceManager_operation_unregister_sandbox;
                            if (fileAreas.ContainsKey(fileSystemArea)) {
                                // The client is obtained through GetServiceInterface of the area
                                // being removed. The call takes the manager lock again while it is
                                // already held here.
                                IFilesystemRestClient restClient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(fileSystemArea, new SubProgressMonitor(monitor, 30));
                                // The NO_CFA area has no sandbox path to deregister, so its 40
                                // units are never reported and the finally block completes the
                                // monitor.
                                if (!FileSystemConstants.NO_CFA.Equals(fileSystemArea)) {
                                    restClient.postDeregisterSandbox(new ParmsSandboxes() {
                                        sandboxPaths = new string[] { fileSystemArea }
                                    }, new SubProgressMonitor(monitor, 40));
                                }
                                CopyFileArea cfa = fileAreas[fileSystemArea];

                                cfa.Disconnect(new SubProgressMonitor(monitor, 30));
                                // The entry is removed only after Disconnect returns, so if
                                // Disconnect throws the area stays in the map.
                                fileAreas.Remove(fileSystemArea);

                                // Release the event handler because this is the last CFA
                                if (fileAreas.Keys.Count == 0) {
                                    DisconnectFromLogInEvents();
                                }
                            }
                            break;
                        }
                        RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, String.Format("Failed to acquire lock in function Disconnect {0} times for thread {1}",
                              ++numtries, Thread.CurrentThread.ManagedThreadId));
                    }
                }
            } finally {
                monitor.Done();
            }
        }
        /// <summary>
        /// null peer sandbox is used to create daemons to support 3.6 an beyond platform API.
        /// The id for this sandbox is  FileSystemConstants.NO_CFA.
        /// Once the syncview is shown, we do not need the daemon. Hence the event.
        /// It is possible for multiple threads to be trying to connect the same copyfilearea. Should block duplicates.
        /// </summary>
        private void SyncViewEventFired(object o, SyncEventsMediator.SyncViewEventArgs e) {
            // Under the lock, this removes itself as a handler and disconnects the NO_CFA area if
            // that area exists. If the area is absent, the handler stays attached. Disconnect
            // takes the same lock again while it is held here, and it receives a null monitor.
            while (true) {
                using (TimedLock<object> slock = new TimedLock<object>(this, 5000)) {
                    if (slock.HasLock) {
                        RTCTrace.Msg(System.Diagnostics.TraceLevel.Warning, String.Format("Unregistering default sandbox"));

                        if (fileAreas.ContainsKey(FileSystemConstants.NO_CFA)) {
                        SyncEventsMediator.DefaultInstance.SyncViewEvent -= SyncViewEventFired;
                            Disconnect(FileSystemConstants.NO_CFA, null);
                        }
                        break;
                    }
                }
            }
        }

    }

    /// <summary>
    /// Path equality for the area map. Equals defers to ResilientPath, and GetHashCode lowercases
    /// the resilient form, so C:\Src and c:\src get the same hash code. Keys that compare equal
    /// must hash equal, or Dictionary lookups miss them.
    /// </summary>
    public class StringPathComparer : IEqualityComparer<string>       {
        bool IEqualityComparer<string>.Equals(string x, string y)    {
            return ResilientPath.Equals(x, y);
        }

        int IEqualityComparer<string>.GetHashCode(string obj) {
            String path = ResilientPath.GetResilientPath(obj);
            return path.ToLower().GetHashCode();
        }
    }
}
