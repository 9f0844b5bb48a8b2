/*
 * Connects the client to the filesystem daemon that serves one local file area and keeps that
 * daemon in step with the client's repository logins. It owns a DaemonConnection and turns that
 * connection's Connected and Disconnecting events into its own events of the same names, raised to
 * every subscriber. Its own handlers run on those events: on connect they send each Live or Stale
 * repository's login to the daemon and check the daemon's version, and on disconnect they post a
 * shutdown request. Daemon REST proxies are created on first request and cached per interface
 * type. Proxy lookup, the full login sync and single-repository login notifications each take a
 * 5-second timed lock on this instance and retry until they get it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using com.ibm.team.repository;
using com.ibm.team.repository.client;
using com.ibm.team.repository.common;

using com.ibm.team.filesystem.service.fsdaemon;

using com.ibm.team.foundation.core.events;
using com.ibm.team.foundation.core.locking;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.foundation.core.status;
using com.ibm.team.foundation.core.tracing;

using com.ibm.team.repository.common.events;
using com.ibm.team.filesystem.common.events;

using com.ibm.team.filesystem.service.rest;

using com.ibm.team.filesystem.client.rest.parameters;
using com.ibm.team.filesystem.client.resources;
using com.ibm.team.RTC.NET.diagnostic;


namespace com.ibm.team.filesystem.client
{
    class CopyFileArea
    {
        /// <summary>
        /// The file area path. It is passed to the connection and placed in every CfaEventArgs, in
        /// the login trace messages and in the sandbox logged-in notification.
        /// </summary>
        private readonly string localFileArea;
        /// <summary>
        /// Created once in the constructor. Every proxy made by GetServiceInterface is bound to
        /// this connection.
        /// </summary>
        private readonly DaemonConnection daemonConnection;
        /// <summary>
        /// Cache of daemon proxies keyed by the requested interface type. It is read and written
        /// only inside the timed lock in GetServiceInterface.
        /// </summary>
        private readonly IDictionary<Type, Object> serviceInterfaces;
        /// <summary>
        /// When set, Disconnect removes it from the global LogFileProviders list.
        /// </summary>
        private readonly LogFileProvider logFileProvider;

        /// <summary>
        /// The constructor subscribes its own handlers to Connected and Disconnecting, so they sit
        /// in each event's invocation list ahead of any subscriber added later. On Connected,
        /// SynchronizeLoginStates is added before CheckVersion.
        /// </summary>
        public CopyFileArea(String localFileArea)
        {
            this.localFileArea = localFileArea;
            serviceInterfaces = new Dictionary<Type, Object>();
            daemonConnection = new DaemonConnection(localFileArea);
            daemonConnection.Connected += OnDaemonConnected;
            daemonConnection.Disconnecting += OnDaemonDisconnecting;

            Connected += SynchronizeLoginStates;
            Connected += CheckVersion;

            Disconnecting += PostShutdown;
        }

        /// <summary>
        /// Raised from OnDaemonConnected with a CfaEventArgs for this file area and the
        /// connection's progress monitor.
        /// </summary>
        public event ProgressMonitorEventHandler<CfaEventArgs> Connected;

        /// <summary>
        /// Raised from OnDaemonDisconnecting. PostShutdown is always one of its handlers.
        /// </summary>
        public event ProgressMonitorEventHandler<CfaEventArgs> Disconnecting;

        public DaemonConnection DaemonConnection
        {
            get
            {
                return daemonConnection;
            }
        }

        /// <summary>
        /// Only delegates to the connection. Connected handlers run when the connection raises its
        /// own Connected event, not from this method.
        /// </summary>
        public void StartDaemon(IProgressMonitor monitor)
        {
            daemonConnection.Start(monitor);
        }

        /// <summary>
        /// A failure in Stop is only traced as a warning. The log provider is still removed and the
        /// caller sees no exception.
        /// </summary>
        public void Disconnect(IProgressMonitor monitor)
        {
            if (daemonConnection != null)
            {
                try
                {
                    daemonConnection.Stop(monitor);
                }
                catch (Exception e)
                {
                    RTCTrace.Msg(TraceLevel.Warning, String.Format("Exception while closing daemon connection: {0}", e));
                }
            }

            if (logFileProvider != null)
            {
                LogFileProviders.Providers.Remove(logFileProvider);
            }
        }


        /// <summary>
        /// Handlers are invoked through ProgressMonitorEvents with a shared MultiStatus. Any
        /// severity other than OK in that status is only traced, so a failing handler does not fail
        /// the connection event.
        /// </summary>
        private void OnDaemonConnected(object sender, System.EventArgs e, IProgressMonitor monitor)
        {
            // notify all listeners
            if (Connected != null)
            {
                MultiStatus events = new MultiStatus(FilesystemClientResources.CopyFileArea_error_while_notify_connected);
                // The invocation list is passed so that RaiseEvent can call each handler
                // separately, with the same monitor and status collector.
                ProgressMonitorEvents.RaiseEvent(Connected.GetInvocationList(), this, new CfaEventArgs(localFileArea), monitor, events);

                if (events.Severity != Status.OK_STATUS.Severity)
                {
                    RTCTrace.Msg(TraceLevel.Warning, events);
                }
            }
        }

        /// <summary>
        /// Same pattern as OnDaemonConnected, but for the disconnecting side and with its own error
        /// title.
        /// </summary>
        private void OnDaemonDisconnecting(object sender, System.EventArgs e, IProgressMonitor monitor)
        {
            // notify all listeners
            if (Disconnecting != null)
            {
                MultiStatus events = new MultiStatus(FilesystemClientResources.CopyFileArea_error_while_notify_disconnected);
                ProgressMonitorEvents.RaiseEvent(Disconnecting.GetInvocationList(), this, new CfaEventArgs(localFileArea), monitor, events);

                if (events.Severity != Status.OK_STATUS.Severity)
                {
                    RTCTrace.Msg(TraceLevel.Warning, events);
                }
            }
        }

        /// <summary>
        /// Asks the daemon to shut down through the cached lifecycle proxy. The proxy is created
        /// here if no earlier call has created it.
        /// </summary>
        private void PostShutdown(object sender, CfaEventArgs eventArgs, IProgressMonitor monitor)
        {
            ILifecycleRestClient service = GetServiceInterface<ILifecycleRestClient>();
            service.postShutdown(monitor);
        }

        /// <summary>
        /// Sends the login state of every known repository to the daemon. The monitor gets
        /// repositories.Length + 2 units: one up front, one per Live or Stale repository, and one
        /// in the finally block. For example, 3 repositories give 5 units. Units for skipped
        /// repositories are never reported, but Done still closes the monitor.
        /// </summary>
        private void SynchronizeLoginStates(object sender, CfaEventArgs eventArgs, IProgressMonitor monitor)
        {
            int count = 0;
            while (true)
            {
                // If the lock is not obtained within the timeout, a warning with the attempt count
                // is traced and the while loop tries again with no upper limit.
                using (TimedLock<object> @lock = new TimedLock<object>(this, 5000))
                {
                    if (@lock.HasLock)
                    {
                        IFilesystemRestClient client = GetServiceInterface<IFilesystemRestClient>();

                        // for each repository check the state and send the new state to the daemon
                        ITeamRepositoryClient repositoryClient = TeamPlatform.GetTeamRepositoryClient();
                        ITeamRepository[] repositories = repositoryClient.GetTeamRepositories();

                        monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.CopyFileArea_operation_logging_in_with_daemon, repositories.Length + 2);
                        monitor.Worked(1);

                        try
                        {
                            foreach (ITeamRepository repository in repositories)
                            {
                                // Only Live and Stale repositories are passed on. Offline ones,
                                // which SynchronizeLoginState would log out, are not touched from
                                // this path.
                                if (repository.State == TeamRepositoryState.Live || repository.State == TeamRepositoryState.Stale)
                                {
                                    SynchronizeLoginState(repository, client, new SubProgressMonitor(monitor, 1));
                                }
                            }
                        }
                        finally
                        {
                            monitor.Worked(1);
                            monitor.Done();
                        }

                        // Leaves the retry loop after one pass made while holding the lock.
                        break;
                    }

                    // count rises by one for each failed attempt, so the trace shows how long this
                    // thread has waited.
                    RTCTrace.Msg(TraceLevel.Warning, String.Format("Failed to acquire lock in function {2} {0} times for thread {1}", ++count, Thread.CurrentThread.ManagedThreadId, "SynchronizeLoginStates"));
                }
            }
        }

        /// <summary>
        /// A daemon version problem is traced as a warning only. The connection and the remaining
        /// Connected handlers go on.
        /// </summary>
        private void CheckVersion(object sender, CfaEventArgs eventArgs, IProgressMonitor monitor)
        {
            // check the version of the daemon
            ILifecycleRestClient service = GetServiceInterface<ILifecycleRestClient>();
            Status status = FSDaemonVersionChecker.CheckVersion(service, monitor);
            if (status.Severity != Status.OK_STATUS.Severity)
            {
                RTCTrace.Msg(TraceLevel.Warning, status.ToString());
            }
        }

        /// <summary>
        /// Live or Stale repositories are logged in to the daemon, Offline ones are logged out, and
        /// any other state does nothing. Login errors from the daemon are caught and recorded on
        /// the repository; logout errors are not caught here.
        /// </summary>
        private void SynchronizeLoginState(ITeamRepository rep, IFilesystemRestClient client, IProgressMonitor monitor)
        {
            if (rep.State == TeamRepositoryState.Live || rep.State == TeamRepositoryState.Stale)
            {
                RTCTrace.Msg(TraceLevel.Warning, String.Format("CopyFileArea: Daemon {0} logging in for repository {1}", localFileArea, rep.ConnectionInfo.DisplayName));

                // Credentials are copied from the repository's connection info into the login
                // parameters.
                ParmsLogin parms = new ParmsLogin();

                parms.name = rep.ConnectionInfo.Name;
                parms.repositoryUrl = rep.ConnectionInfo.RepositoryURI;
                parms.userId = rep.ConnectionInfo.UserName;
                parms.password = rep.ConnectionInfo.Password;

                // Proxy fields are filled only when a proxy is enabled; otherwise they keep
                // ParmsLogin's defaults.
                if (rep.ConnectionInfo.IsProxyEnabled)
                {
                    parms.proxyHost = rep.ConnectionInfo.ProxyHost;
                    parms.proxyPort = rep.ConnectionInfo.ProxyPort;
                    parms.proxyUserName = rep.ConnectionInfo.ProxyUser;
                    parms.proxyPassword = rep.ConnectionInfo.ProxyPassword;
                }

                int connectionTimeout = rep.ConnectionInfo.ConnectionTimeout;
                // A timeout of zero or less becomes 100 seconds. For example, 0 gives 100 and 30
                // stays 30.
                if (connectionTimeout <= 0)
                {
                    parms.connectionTimeoutInSeconds = 100;
                }
                else
                {
                    parms.connectionTimeoutInSeconds = connectionTimeout;
                }

                try
                {
                    // All 100 units go to the postLogin sub-monitor.
                    monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.Login, 100);
                    client.postLogin(parms, new SubProgressMonitor(monitor, 100));

                    // Runs only after postLogin returned without throwing. It passes true, so the
                    // OperationRunner path is taken.
                    FireDaemonLoggedInEvent(rep, true);
                }
                catch (TeamRepositoryException e)
                {
                    // A server version check failure sets ClientVersionMismatch. Any other
                    // TeamRepositoryException is treated as a lost connection. Exceptions of other
                    // types are not caught and reach the caller after monitor.Done.
                    if (IsVersionMismatch(e))
                    {
                        rep.ErrorState = TeamRepositoryErrorState.ClientVersionMismatch;
                    }
                    else
                    {
                        rep.ErrorState = TeamRepositoryErrorState.RepositoryConnectionLost;
                    }

                    // The message combines the repository URI with the original message, and the
                    // new exception keeps the original as its inner exception.
                    rep.ErrorMessage = string.Format(FilesystemClientResources.SCM_LOGIN_FAILURE_MESSAGE, rep.ConnectionInfo.RepositoryURI, e.Message);

                    // The error is reported through the mediator instead of being thrown. A
                    // failing repository therefore does not stop SynchronizeLoginStates from
                    // handling the remaining ones.
                    TeamRepositoryException teamRepositoryException = new TeamRepositoryException(rep.ErrorMessage, e);
                    // client should log the error and continue if one or few repos are not accessable
                    TransportErrorEventMediator.DefaultInstance.RaiseScmLoginError(rep, teamRepositoryException);
                }
                finally
                {
                    monitor.Done();
                }
            }
            else if (rep.State == TeamRepositoryState.Offline)
            {
                // The Offline branch starts no work on the monitor; the monitor goes straight to
                // postLogout.
                RTCTrace.Msg(TraceLevel.Warning, String.Format("CopyFileArea: Daemon {0} logging out for repository {1}", localFileArea, rep.ConnectionInfo.DisplayName));

                // log out of the given repository
                ParmsLogout parms = new ParmsLogout();
                parms.repositoryUrl = rep.ConnectionInfo.RepositoryURI;
                client.postLogout(parms, monitor);
            }
        }

        /// <summary>
        /// With background true, OnSandboxLoggedIn runs inside an OperationRunner with a hidden
        /// progress viewer, and localFileArea is supplied as the delegate's sandbox argument. With
        /// false, it is called directly on the current thread.
        /// </summary>
        private void FireDaemonLoggedInEvent(ITeamRepository repository, bool background)
        {
            if (background)
            {
                HiddenProgressViewer viewer = new HiddenProgressViewer();
                OperationRunner<string, Object> runner = new OperationRunner<string, Object>(viewer);

                runner.Run(delegate(String sandbox, IProgressMonitor monitor)
                {
                    monitor = ProgressMonitorUtil.BeginWork(monitor, string.Empty, 1);
                    try
                    {
                        FilesystemEventMediator.DefaultInstance.OnSandboxLoggedIn(localFileArea, repository);
                    }
                    finally
                    {
                        monitor.Done();
                    }
                    return null;
                }, localFileArea, null);
            }
            else
            {
                FilesystemEventMediator.DefaultInstance.OnSandboxLoggedIn(localFileArea, repository);
            }
        }

        /// <summary>
        /// Returns true when the exception is a TeamRepositoryException whose RemoteExceptionType
        /// is the ServerVersionCheckException class name. Otherwise it looks for that name inside
        /// any detail description of an inner CoreException. With no such inner exception, or no
        /// details, the result is false.
        /// </summary>
        private static bool IsVersionMismatch(Exception exception)
        {
            bool versionMismatch = false;
            TeamRepositoryException teamRepositoryException = exception as TeamRepositoryException;
            if (teamRepositoryException != null)
            {
                if (teamRepositoryException.RemoteExceptionType != null && 
                    teamRepositoryException.RemoteExceptionType.Equals("com.ibm.team.repository.client.ServerVersionCheckException"))
                {
                    return true;
                }
            }

            // The inner exception is checked even when the outer exception is not a
            // TeamRepositoryException.
            Exception innerException = exception.InnerException;
            if (innerException is com.ibm.team.foundation.core.exception.CoreException)
            {
                com.ibm.team.foundation.core.exception.ExceptionDetail[] details = ((com.ibm.team.foundation.core.exception.CoreException)innerException).Details;

                if (details != null)
                {
                    foreach (com.ibm.team.foundation.core.exception.ExceptionDetail innerDetail in details)
                    {
                        if (innerDetail.Description != null)
                        {
                            // A substring match is used, so the class name may appear anywhere in
                            // the description text.
                            int index = innerDetail.Description.IndexOf("com.ibm.team.repository.client.ServerVersionCheckException");
                            if (index >= 0)
                            {
                                versionMismatch = true;
                                break;
                            }
                        }
                    }
                }
            }

            return versionMismatch;
        }

        /// <summary>
        /// Updates the daemon for one repository under the same timed lock as the full sync. A
        /// 100-unit monitor is begun once, outside the retry loop, and passed whole to
        /// SynchronizeLoginState. Unlike SynchronizeLoginStates, this path also reaches the Offline
        /// logout branch.
        /// </summary>
        public void NotifyLoginStateChange(ITeamRepository repository, IProgressMonitor monitor)
        {
            int count = 0;
            monitor = ProgressMonitorUtil.BeginWork(monitor, FilesystemClientResources.Synchronize_Daemon_Login_State, 100);
            while (true)
            {
                using (TimedLock<object> @lock = new TimedLock<object>(this, 5000))
                {
                    if (@lock.HasLock)
                    {
                        IFilesystemRestClient client = GetServiceInterface<IFilesystemRestClient>();
                        SynchronizeLoginState(repository, client, monitor);
                        break;
                    }

                    RTCTrace.Msg(TraceLevel.Warning, String.Format("Failed to acquire lock in function {2} {0} times for thread {1}", ++count, Thread.CurrentThread.ManagedThreadId, "NotifyLoginStateChange"));
                }
            }
        }

        /// <summary>
        /// Returns the cached proxy for T, or creates and caches one on the first request. Each
        /// later call for the same T returns that same object. Doing the check and the insert under
        /// the lock stops two threads from creating two proxies for one type.
        /// </summary>
        public T GetServiceInterface<T>()
        {
            int count = 0;
            T retVal;
            while (true)
            {
                using (TimedLock<object> @lock = new TimedLock<object>(this, 5000))
                {
                    if (@lock.HasLock)
                    {
                        Type clazz = typeof(T);
                        if (serviceInterfaces.ContainsKey(clazz))
                        {
                            // The stored object was created under the key typeof(T), so the cast
                            // matches.
                            retVal = (T)serviceInterfaces[clazz];
                            break;
                        }

                        // The new proxy is tied to this instance's daemon connection.
                        T service = FSDaemonRestInvocationProxy.CreateDaemonProxy<T>(daemonConnection);
                        serviceInterfaces[clazz] = service;
                        retVal = service;
                        break;
                    }

                    RTCTrace.Msg(TraceLevel.Warning, String.Format("Failed to acquire lock in function {2} {0} times for thread {1}", ++count, Thread.CurrentThread.ManagedThreadId, "GetServiceInterface"));
                }
            }

            return retVal;
        }
    }
}
