// Stand-in for the Jazz SDK's com.ibm.team.filesystem.service.fsdaemon: the connection to a sandbox's filesystem daemon and its REST proxies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using com.ibm.team.filesystem.service;
using com.ibm.team.foundation.core.events;
using com.ibm.team.foundation.core.operationrunner;
using com.ibm.team.repository;

namespace com.ibm.team.filesystem.service.fsdaemon
{
    public class DaemonConnection
    {
        private readonly string localFileArea;
        private readonly ClientNotificationChannel notificationChannel = new ClientNotificationChannel();
        private FilesystemDaemon daemon;

        public DaemonConnection(string localFileArea)
        {
            this.localFileArea = localFileArea;
        }

        public event ProgressMonitorEventHandler<EventArgs> Connected;

        public event ProgressMonitorEventHandler<EventArgs> Disconnecting;

        public string LocalFileArea
        {
            get { return localFileArea; }
        }

        public IClientNotificationChannel NotificationChannel
        {
            get { return notificationChannel; }
        }

        /// <summary>The running daemon of this sandbox, null before Start and after Stop.</summary>
        public FilesystemDaemon Daemon
        {
            get { return daemon; }
        }

        public void Start(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, "Starting the filesystem daemon", 2);
            try
            {
                daemon = FilesystemDaemon.Start(localFileArea, notificationChannel);
                monitor.Worked(1);
                if (Connected != null)
                {
                    Connected(this, EventArgs.Empty, new SubProgressMonitor(monitor, 1));
                }
            }
            finally
            {
                monitor.Done();
            }
        }

        public void Stop(IProgressMonitor monitor)
        {
            monitor = ProgressMonitorUtil.BeginWork(monitor, "Stopping the filesystem daemon", 2);
            try
            {
                if (daemon == null)
                {
                    return;
                }
                if (Disconnecting != null)
                {
                    Disconnecting(this, EventArgs.Empty, new SubProgressMonitor(monitor, 1));
                }
                daemon.Stop();
                daemon = null;
            }
            finally
            {
                monitor.Done();
            }
        }
    }

    public static class FSDaemonRestInvocationProxy
    {
        public static T CreateDaemonProxy<T>(DaemonConnection connection)
        {
            return (T)new DaemonProxy(typeof(T), connection).GetTransparentProxy();
        }

        /// <summary>Sends each call of a REST interface to the handler of the same name and parameter types on the connection's daemon.</summary>
        private class DaemonProxy : RealProxy
        {
            private readonly DaemonConnection connection;

            public DaemonProxy(Type serviceInterface, DaemonConnection connection)
                : base(serviceInterface)
            {
                this.connection = connection;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                try
                {
                    FilesystemDaemon daemon = connection.Daemon;
                    if (daemon == null)
                    {
                        throw new TeamRepositoryException(String.Format("The filesystem daemon of {0} is not running.", connection.LocalFileArea));
                    }
                    Type[] parameterTypes = ((MethodInfo)call.MethodBase).GetParameters().Select(p => p.ParameterType).ToArray();
                    MethodInfo handler = daemon.GetType().GetMethod(call.MethodName, parameterTypes);
                    if (handler == null)
                    {
                        throw new TeamRepositoryException(String.Format("The filesystem daemon has no service {0}.{1}.", call.MethodBase.DeclaringType.Name, call.MethodName));
                    }
                    // The daemon's handler runs here in the same process through reflection,
                    // whereas the SDK's proxy sends each call as a REST request over HTTP to the
                    // separate daemon process.
                    object result = handler.Invoke(daemon, call.Args);
                    FilesystemDaemon.NotifyChanges();
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    return new ReturnMessage(e.InnerException, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }
        }
    }

    /// <summary>A source of log files that the host's log collection adds to its archive.</summary>
    public class LogFileProvider
    {
    }

    public static class LogFileProviders
    {
        public static readonly List<LogFileProvider> Providers = new List<LogFileProvider>();
    }
}
