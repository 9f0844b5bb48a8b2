/*
 * Process-wide event hub for sync state changes, plus a few support classes. SyncEventsMediator is
 * a lazily created singleton with one delegate field per event. Subscribers go through custom add
 * and remove accessors that update that field in a compare-and-swap loop, and each Raise method
 * reads the field once and invokes it with newly built event args. SyncInfo is a flag set for one
 * resource's sync state, WorkspaceTracker reactivates tracked workspaces when the filesystem
 * mediator reports a sandbox login, and ContributeLogPaths adds a debug client's configuration
 * path to collected logs once its Instance has been created and registered.
 */
using System;
using System.Collections.Generic;
using com.ibm.team.filesystem.service.rest;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.filesystem.rest.client.sync;
using com.ibm.team.filesystem.common;
using com.ibm.team.filesystem.common.events;
using System.Threading;
using System.Diagnostics;
using com.ibm.team.foundation.core.tracing;
using com.ibm.team.RTC.NET.diagnostic;

namespace com.ibm.team.filesystem.client
{
    #region Events Framework
        /// <summary>
        /// All event state lives in instance fields of the single DefaultInstance. The constructor
        /// is private, so every publisher and subscriber must go through DefaultInstance to reach
        /// the same delegate lists.
        /// </summary>
        public class SyncEventsMediator
        {
        public const string CORRUPTION_NOTIFICATION_KEY = "SandboxCorruptionNotification";
        public delegate void SyncStatusHandler(object o, SyncStatusEventArgs e);
        public delegate void SyncViewHandler(object o, SyncViewEventArgs e);
        public delegate void ScheduledUpdatesHandler(object o, ScheduledUpdatesEventArgs e);
        public delegate void LoadedComponentsHandler(object o, LoadedComponentsEventArgs e);
        public delegate void SyncTargetsChangedHandler(object o, SyncTargetsChangedEventArgs e);
        public class SyncStatusEventArgs : EventArgs
        {
            /// <summary>
            /// Handlers get these lists by reference, not as copies. A change made by one handler
            /// is seen by every later handler and by the publisher.
            /// </summary>
            public readonly List<string> resourcePaths;
            public readonly List<string> ignoredResources;
            public readonly List<object> pscp2Projects;
            public readonly bool updateLocks;

            /// <summary>
            /// This form leaves ignoredResources null, so handlers must treat a null list as no
            /// ignored-resource information.
            /// </summary>
            public SyncStatusEventArgs(List<string> newPaths, List<object> newPscp2Projects, bool updateLocks)
            {
                this.resourcePaths = newPaths;
                this.pscp2Projects = newPscp2Projects;
                this.updateLocks = updateLocks;
            }

            public SyncStatusEventArgs(List<string> newPaths, 
                List<object> newPscp2Projects, 
                List<string> ignoredResources, 
                bool updateLocks)
            {   
                this.resourcePaths = newPaths;
                this.pscp2Projects = newPscp2Projects;
                this.ignoredResources = ignoredResources;
                this.updateLocks = updateLocks;
            }
        }

        /// <summary>
        /// Pairs the cfa string with the SyncViewDTO that handlers should show for it. Both are
        /// read-only after construction.
        /// </summary>
        public class SyncViewEventArgs : EventArgs
        {
            private readonly string cfa;
            private readonly SyncViewDTO syncViewDTO;

            public SyncViewEventArgs(string cfa, SyncViewDTO syncViewDTO)
            {
                this.cfa = cfa;
                this.syncViewDTO = syncViewDTO;
            }

            public String CFA { get { return cfa; } }
            public SyncViewDTO SyncViewDTO { get { return syncViewDTO; } }


        }

        /// <summary>
        /// Three flags tell handlers which categories to refresh for the given cfa: the sync view,
        /// ignored resources and locked resources. For example, (cfa, false, true, false) asks only
        /// for an ignored-resource refresh.
        /// </summary>
        public class ScheduledUpdatesEventArgs : EventArgs
        {
            private readonly string cfa;
            private readonly bool syncView;
            private readonly bool ignoredResources;
            private readonly bool lockedResources;
            
            public ScheduledUpdatesEventArgs(string cfa, bool syncView, bool ignoredResources, bool lockedResources)
            {
                this.cfa = cfa;
                this.syncView = syncView;
                this.ignoredResources = ignoredResources;
                this.lockedResources = lockedResources;
            }

            public string CFA { get { return cfa; } }
            public bool SyncView { get { return syncView; } }
            public bool IgnoredResources { get { return ignoredResources; } }
            public bool LockedResources { get { return lockedResources; } }
        }

        /// <summary>
        /// Shared by both the corruption and the migration events; it carries only the sandbox
        /// string.
        /// </summary>
        public class SandboxCorruptionEventArgs : EventArgs
        {
            private string sandbox;

            public SandboxCorruptionEventArgs(string sandbox)
            {
                this.sandbox = sandbox;
            }

            public string Sandbox { get { return sandbox; } }
        }

        /// <summary>
        /// Carries the full list of loaded components for a cfa. LoadedComponent equality lets
        /// handlers compare it against a list they kept earlier.
        /// </summary>
        public class LoadedComponentsEventArgs : EventArgs
        {
            private readonly string cfa;
            private readonly List<LoadedComponent> loadedComponents;

            public LoadedComponentsEventArgs(string cfa, List<LoadedComponent> loadedComponents)
            {
                this.cfa = cfa;
                this.loadedComponents = loadedComponents;
            }

            public String CFA { get { return cfa; } }
            public List<LoadedComponent> LoadedComponents { get { return loadedComponents; } }
        }

        /// <summary>
        /// Carries the target workspaces now set for a cfa. Handlers can compare them by value
        /// through TargetWorkspace equality.
        /// </summary>
        public class SyncTargetsChangedEventArgs : EventArgs
        {
            private readonly string cfa;
            private readonly List<TargetWorkspace> targetWorkspaces;

            public SyncTargetsChangedEventArgs(string cfa, List<TargetWorkspace> targetWorkspaces)
            {
                this.cfa = cfa;
                this.targetWorkspaces = targetWorkspaces;
            }

            public String CFA { get { return cfa; } }
            public List<TargetWorkspace> TargetWorkspaces { get { return targetWorkspaces; } }
        }

        #region Event Source Methods / SyncStatusEvent / DEFAULT SYNC
        private static SyncEventsMediator instance = null;
        private static object lockInstance = new Object();
        private SyncEventsMediator() { }
        /// <summary>
        /// Lazy creation under a lock, so concurrent first reads all get the same object. Every
        /// read takes the lock, including those after the instance exists.
        /// </summary>
        public static SyncEventsMediator DefaultInstance
        {
            get
            {
                lock (lockInstance)
                {
                    if (instance == null)
                    {
                        instance = new SyncEventsMediator();
                    }

                    return instance;
                }
            }
        }

        // SyncStatus sync event handler
        SyncStatusHandler onSyncStatusEvent;
        /// <summary>
        /// Lock-free subscribe. It reads the current delegate, builds the combined one, and
        /// publishes it only if the field still holds what was read; if another thread changed it
        /// meanwhile, CompareExchange returns a different value and the loop retries. Delegates are
        /// immutable, so d + value never alters a list that a Raise call is invoking.
        /// </summary>
        public event SyncStatusHandler SyncStatusEvent
        {
            add { SyncStatusHandler d;
                do { d = onSyncStatusEvent;
                } while (Interlocked.CompareExchange<SyncStatusHandler>(ref onSyncStatusEvent, d + value, d) != d);
            }
            // Same retry loop using delegate removal. Removing a handler that is not subscribed
            // leaves the list unchanged, and removing the last one sets the field back to null.
            remove { SyncStatusHandler d;

                do { d = onSyncStatusEvent;
                } while (Interlocked.CompareExchange<SyncStatusHandler>(ref onSyncStatusEvent, d - value, d) != d);
            }
        }

        /// <summary>
        /// Handlers receive the mediator as sender, and the sender argument is not passed on.
        /// Handlers run on the raising thread, one after another in subscription order.
        /// </summary>
        public void RaiseSyncStatusEvent(object sender, List<string> newPaths, List<object> projects, List<string> ignoredResources, bool updateLocks)
        {
            // Copying the field to a local before the null check means a handler removed
            // concurrently cannot turn the field null between the check and the call.
            SyncStatusHandler handler = onSyncStatusEvent;
            if (handler != null) handler(this, new SyncStatusEventArgs(newPaths, projects, ignoredResources, updateLocks));
        }

        /// <summary>
        /// Overload for publishers without ignored-resource data. The args are built with
        /// ignoredResources null.
        /// </summary>
        public void RaiseSyncStatusEvent(object sender, List<string> newPaths, List<object> projects, bool updateLocks)
        {
            SyncStatusHandler handler = onSyncStatusEvent;
            if (handler != null) handler(this, new SyncStatusEventArgs(newPaths, projects, updateLocks));
        }
        #endregion

        #region Event Source Methods / SyncViewEvent / SYNC VIEW ONLY
         // SyncView event handler
        SyncViewHandler onSyncViewEvent;
        /// <summary>
        /// Same compare-and-swap subscription as SyncStatusEvent, kept on a separate field so
        /// sync-view listeners are not called for status changes.
        /// </summary>
        public event SyncViewHandler SyncViewEvent
        {
            add
            {
                SyncViewHandler d;
                do
                {
                    d = onSyncViewEvent;
                } while (Interlocked.CompareExchange<SyncViewHandler>(ref onSyncViewEvent, d + value, d) != d);
            }
            remove
            {
                SyncViewHandler d;

                do
                {
                    d = onSyncViewEvent;
                } while (Interlocked.CompareExchange<SyncViewHandler>(ref onSyncViewEvent, d - value, d) != d);
            }
        }

        /// <summary>
        /// Returns true only when at least one handler was subscribed, so the caller can tell
        /// whether the view data reached anyone. Unlike the status event, the caller's sender is
        /// passed through.
        /// </summary>
        public bool RaiseSyncViewEvent(object sender, string cfa, SyncViewDTO syncView)
        {
            SyncViewHandler handler = onSyncViewEvent;
            if (handler != null)
            {
                handler(sender, new SyncViewEventArgs(cfa, syncView));
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Event Source Methods / ScheduledUpdatesEvent / IGNORED AND LOCKED RESOURCES ONLY
        //ScheduledUpdates sync event handler
        ScheduledUpdatesHandler onScheduledUpdatesEvent;
        /// <summary>
        /// Same lock-free add and remove pattern, on the field for scheduled refreshes.
        /// </summary>
        public event ScheduledUpdatesHandler ScheduledUpdatesEvent
        {
            add
            {
                ScheduledUpdatesHandler d;
                do
                {
                    d = onScheduledUpdatesEvent;
                } while (Interlocked.CompareExchange<ScheduledUpdatesHandler>(ref onScheduledUpdatesEvent, d + value, d) != d);
            }
            remove
            {
                ScheduledUpdatesHandler d;

                do
                {
                    d = onScheduledUpdatesEvent;
                } while (Interlocked.CompareExchange<ScheduledUpdatesHandler>(ref onScheduledUpdatesEvent, d - value, d) != d);
            }
        }
        /// <summary>
        /// Fires only when a subscriber exists and reports nothing back. The caller's sender is
        /// forwarded to handlers.
        /// </summary>
        public void RaiseScheduledUpdatesEvent(object sender, String cfa, bool syncView, bool ignoredResources, bool lockedResources)
        {
            ScheduledUpdatesHandler handler = onScheduledUpdatesEvent;
            if (handler != null)
            {
                handler(sender, new ScheduledUpdatesEventArgs(cfa, syncView, ignoredResources, lockedResources));
            }
        }

        //SandboxCorruption event handler
        EventHandler<SandboxCorruptionEventArgs> onSandboxCorruptionEvent;
        /// <summary>
        /// Uses the standard EventHandler&lt;T&gt; shape, with the same compare-and-swap accessors
        /// as the custom delegates.
        /// </summary>
        public event EventHandler<SandboxCorruptionEventArgs> SandboxCorruptionEvent
        {
            add
            {
                EventHandler<SandboxCorruptionEventArgs> d;
                do
                {
                    d = onSandboxCorruptionEvent;
                } while (Interlocked.CompareExchange<EventHandler<SandboxCorruptionEventArgs>>(ref onSandboxCorruptionEvent, d + value, d) != d);
            }
            remove
            {
                EventHandler<SandboxCorruptionEventArgs> d;

                do
                {
                    d = onSandboxCorruptionEvent;
                } while (Interlocked.CompareExchange<EventHandler<SandboxCorruptionEventArgs>>(ref onSandboxCorruptionEvent, d - value, d) != d);
            }
        }

        EventHandler<SandboxCorruptionEventArgs> onSandboxMigrationEvent;
        /// <summary>
        /// Separate delegate field, but the same args type as the corruption event, so handlers of
        /// either receive only the sandbox string.
        /// </summary>
        public event EventHandler<SandboxCorruptionEventArgs> SandboxMigrationEvent
        {
            add
            {
                EventHandler<SandboxCorruptionEventArgs> d;
                do
                {
                    d = onSandboxMigrationEvent;
                } while (Interlocked.CompareExchange<EventHandler<SandboxCorruptionEventArgs>>(ref onSandboxMigrationEvent, d + value, d) != d);
            }
            remove
            {
                EventHandler<SandboxCorruptionEventArgs> d;

                do
                {
                    d = onSandboxMigrationEvent;
                } while (Interlocked.CompareExchange<EventHandler<SandboxCorruptionEventArgs>>(ref onSandboxMigrationEvent, d - value, d) != d);
            }
        }

        /// <summary>
        /// The mediator, not the given sender, is passed as sender.
        /// </summary>
        public void RaiseSandboxCorruptionEvent(object sender, string sandbox)
        {
            EventHandler<SandboxCorruptionEventArgs> handler = onSandboxCorruptionEvent;
            if (handler != null)
                handler(this, new SandboxCorruptionEventArgs(sandbox));
        }

        /// <summary>
        /// Same as the corruption raise, but invokes only migration subscribers.
        /// </summary>
        public void RaiseSandboxMigrationEvent(object sender, string sandbox)
        {
            EventHandler<SandboxCorruptionEventArgs> handler = onSandboxMigrationEvent;
            if (handler != null)
                handler(this, new SandboxCorruptionEventArgs(sandbox));
        }
        #endregion

        #region Event Source Methods / LoadedComponents  / LOADED COMPONENTS ONLY
         // LoadedComponents event handler
        LoadedComponentsHandler onLoadedComponentsEvent;
        /// <summary>
        /// Lock-free subscription for loaded-component changes, on its own delegate field.
        /// </summary>
        public event LoadedComponentsHandler LoadedComponentsEvent
        {
            add
            {
                LoadedComponentsHandler d;
                do
                {
                    d = onLoadedComponentsEvent;
                } while (Interlocked.CompareExchange<LoadedComponentsHandler>(ref onLoadedComponentsEvent, d + value, d) != d);
            }
            remove
            {
                LoadedComponentsHandler d;

                do
                {
                    d = onLoadedComponentsEvent;
                } while (Interlocked.CompareExchange<LoadedComponentsHandler>(ref onLoadedComponentsEvent, d - value, d) != d);
            }
        }

        /// <summary>
        /// Handlers see the mediator as sender and get the caller's list itself, not a copy.
        /// </summary>
        public void RaiseLoadedComponentsEvent(object sender, string cfa, List<LoadedComponent> loadedComponents)
        {
            LoadedComponentsHandler handler = onLoadedComponentsEvent;
            if (handler != null) handler(this, new LoadedComponentsEventArgs(cfa, loadedComponents));
        }
        #endregion

        #region Event Source Methods / SyncTargets / SYNC TARGETS ONLY
         // SyncTargets event handler
        SyncTargetsChangedHandler onSyncTargetsChangedEvent;
        /// <summary>
        /// Lock-free subscription for changes to sync targets.
        /// </summary>
        public event SyncTargetsChangedHandler SyncTargetsChangedEvent
        {
            add
            {
                SyncTargetsChangedHandler d;
                do
                {
                    d = onSyncTargetsChangedEvent;
                } while (Interlocked.CompareExchange<SyncTargetsChangedHandler>(ref onSyncTargetsChangedEvent, d + value, d) != d);
            }
            remove
            {
                SyncTargetsChangedHandler d;

                do
                {
                    d = onSyncTargetsChangedEvent;
                } while (Interlocked.CompareExchange<SyncTargetsChangedHandler>(ref onSyncTargetsChangedEvent, d - value, d) != d);
            }
        }

        /// <summary>
        /// Takes no sender parameter at all; the mediator is always the sender seen by handlers.
        /// </summary>
        public void RaiseSyncTargetsChangedEvent(string cfa, List<TargetWorkspace> targetWorkspaces)
        {
            SyncTargetsChangedHandler handler = onSyncTargetsChangedEvent;
            if (handler != null) handler(this, new SyncTargetsChangedEventArgs(cfa, targetWorkspaces));
        }
        #endregion

        #endregion //Events Framework
    }

    #region FilesystemClient Sync Support

    /// <summary>
    /// Mutable flags for one resource's sync state. Several can be true at once, and LockInfo holds
    /// lock text beside the Locked flag.
    /// </summary>
    public class SyncInfo
    {
        public bool Unresolved;
        public bool Addition;
        public bool Conflict;
        public bool Outgoing;
        public bool Incoming;
        public bool Ignored;
        public bool Locked;
        public bool Shared;
        public bool Solution;
        public String LockInfo { get; set; }

        public SyncInfo()
        {
        }

        /// <summary>
        /// Compares only the five change-state flags; Ignored, Locked, Shared, Solution and
        /// LockInfo play no part. For example, two Outgoing entries match even if only one is
        /// Locked. Both arguments must be non-null.
        /// </summary>
        public static bool Match(SyncInfo element, SyncInfo other)
        {
           return element.Conflict == other.Conflict
                && element.Incoming == other.Incoming
                && element.Outgoing == other.Outgoing
                && element.Unresolved == other.Unresolved
                && element.Addition == other.Addition;
        }

        /// <summary>
        /// Lists each set flag followed by a space, so Outgoing plus Locked gives "{Outgoing Locked
        /// }" and an instance with no flags set gives "{}". Solution and LockInfo are never
        /// printed.
        /// </summary>
        public override string ToString()
        {
            string result = "{";
            if (Conflict) result += "Conflict ";
            if (Outgoing) result += "Outgoing ";
            if (Incoming) result += "Incoming ";
            if (Unresolved) result += "Unresolved ";
            if (Addition) result += "Addition ";
            if(Ignored) result += "Ignored ";
            if(Locked) result += "Locked ";
            if(Shared) result += "Shared ";
            result += "}";
            return result;
        }

    }

    /// <summary>
    /// Singleton whose only job is to react to sandbox logins. The subscription is made in the
    /// private constructor, so no logins are handled until DefaultInstance is first read.
    /// </summary>
    public class WorkspaceTracker
    {
        private static object lockInstance = new Object();
        private static WorkspaceTracker instance = null;

        private WorkspaceTracker()
        {
            // Subscribes once per process, since the constructor runs only for the single
            // instance. The handler is never removed here.
            FilesystemEventMediator.DefaultInstance.SandboxLoggedIn += new EventHandler<SandboxLoginEventArgs>(OnSandboxLoggedIn);

        }

        public static WorkspaceTracker DefaultInstance
        {
            get
            {
                lock (lockInstance)
                {
                    if (instance == null)
                    {
                        instance = new WorkspaceTracker();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Looks up the workspaces tracked for this sandbox under the logged-in repository's URI,
        /// then activates each one through an OperationRunner with a HiddenProgressViewer.
        /// </summary>
        private void OnSandboxLoggedIn(object sender, SandboxLoginEventArgs e)
        {
            List<TrackedWorkspaceData> workspaces = SandboxHistoryManager.DefaultInstance.GetTrackedRepositoryWorkspacesForSandbox(e.sandbox, e.repository.ConnectionInfo.RepositoryURI);

            HiddenProgressViewer progressViewer = new HiddenProgressViewer();
            OperationRunner<object, object> runner = new OperationRunner<object, object>(progressViewer);
            runner.Run(
                delegate(object inuput, IProgressMonitor monitor)
                {
                    // With no tracked workspaces it returns before any progress work starts, so
                    // BeginWork and Done are never called.
                    if (workspaces.Count == 0) return null;
                    // One progress unit per workspace, and each activation gets a one-unit
                    // SubProgressMonitor. Three workspaces give a total of three units, one
                    // consumed per activation.
                    monitor = ProgressMonitorUtil.BeginWork(monitor, string.Empty, workspaces.Count);
                    try
                    {
                        foreach (TrackedWorkspaceData workspace in workspaces)
                        {
                            // A failure is traced as a warning for that workspace only, and the
                            // loop goes on to the next one. One failed activation therefore does
                            // not stop the others.
                            try
                            {
                                FilesystemClient.DefaultInstance.Activate(e.sandbox, e.repository, workspace.WorkspaceId, new SubProgressMonitor(monitor, 1));
                            }
                            catch (Exception ex)
                            {
                                RTCTrace.Msg(TraceLevel.Warning, string.Format("Could not activate workspace {0} in repository {1} for sandbox {2}: {3}", workspace.WorkspaceId, workspace.RepositoryURI, workspace.Sandbox, ex));
                            }
                        }
                    }
                    finally
                    {
                        // Done runs in finally, so the monitor is completed even if something
                        // outside the inner catch throws.
                        monitor.Done();
                    }
                    return null;
                },
                new object(),
                null);

        }
    }
    #endregion //FilesystemClient Sync Support

    /// <summary>
    /// Singleton that adds the debug client's user configuration path to collected log zips.
    /// Instance must be read before either register method runs, because both write through the
    /// static instance field directly.
    /// </summary>
    public class ContributeLogPaths
    {
        private static object defaultCFAlockInstance = new Object();
        private static object lockInstance = new Object();

        private static bool bDefaultCFAInitialized = false;
        private static bool bInitialized = false;
        private static ContributeLogPaths instance = null;
        private IFilesystemRestClient defaultCFAclient;
        private IDebugRestClient client;

        /// <summary>
        /// Subscribing in the constructor means the contribute handler is attached only once, when
        /// Instance is first read.
        /// </summary>
        private ContributeLogPaths()
        {
            Logger.FireContributePaths += contributePaths;
        }

        /// <summary>
        /// Fetches the default filesystem REST client once. It uses its own lock and flag, kept
        /// apart from the debug-client registration, so the two can be done independently.
        /// </summary>
        public static void  registerIFSEventListener()
      {
        lock (defaultCFAlockInstance)
        {
            if (!bDefaultCFAInitialized)
            {
              instance.defaultCFAclient = FSServiceInterfaceManager.DefaultInstance.GetFilesystemRestClient(null);
                bDefaultCFAInitialized = true;
            }
        }
      }

      /// <summary>
      /// Fetches the debug client and calls postInstall only on the first call. Later calls,
      /// including the overload with a local file area, do nothing, because both share bInitialized
      /// and lockInstance.
      /// </summary>
      public static void registerEventListener()
        {
          lock (lockInstance)
          {
              if (!bInitialized)
              {
                instance.client = FSServiceInterfaceManager.DefaultInstance.GetDebugRestClient(null);
                instance.client.postInstall(null);
              bInitialized = true;
              }
          }
        }

        /// <summary>
        /// Like the parameterless form, but asks for a debug client for localFileArea. Whichever
        /// overload runs first decides which client is kept.
        /// </summary>
        public static void registerEventListener(string localFileArea)
        {
            lock (lockInstance)
            {
                if (!bInitialized)
                {
                    instance.client = FSServiceInterfaceManager.DefaultInstance.GetDebugRestClient(localFileArea, null);
                    instance.client.postInstall(null);
                    bInitialized = true;
                }
            }
        }

      /// <summary>
      /// Shares lockInstance with registerEventListener, so creating the instance and registering
      /// the debug client never interleave.
      /// </summary>
      public static ContributeLogPaths Instance
      {
        get
        {
          lock (lockInstance)
          {
            if (instance == null)
            {
              instance = new ContributeLogPaths();
            }

            return instance;
          }
        }
      }

      /// <summary>
      /// Runs when the logger fires its contribute event. It asks the debug client for its debug
      /// information and adds UserConfigurationPath to the zip, so registerEventListener must have
      /// completed first or client is still null.
      /// </summary>
      private void contributePaths(object sender, EventArgs e)
        {
          Logger.AddLogFileToZip(instance.client.getDebugInformation(null).UserConfigurationPath);
      }
    }

    /// <summary>
    /// Preference hook giving one yes or no answer: whether sandbox listening should be enabled.
    /// </summary>
    public interface IScmPreferences
    {
        bool ShouldEnableSandboxListening();
    }
}
