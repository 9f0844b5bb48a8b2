// Stand-in for the Jazz SDK's com.ibm.team.filesystem.service notification channel: the daemon's notifications to the client, by name.
using System;
using System.Collections.Generic;

namespace com.ibm.team.filesystem.service
{
    public class NotificationEventArgs : EventArgs
    {
        public readonly string name;
        public readonly object notification;

        public NotificationEventArgs(string name, object notification)
        {
            this.name = name;
            this.notification = notification;
        }
    }

    public interface IClientNotificationChannel
    {
        void AddListener(string name, EventHandler<NotificationEventArgs> listener);
        void RemoveListener(string name, EventHandler<NotificationEventArgs> listener);
    }

    public class ClientNotificationChannel : IClientNotificationChannel
    {
        private readonly Dictionary<string, EventHandler<NotificationEventArgs>> listeners = new Dictionary<string, EventHandler<NotificationEventArgs>>();

        public void AddListener(string name, EventHandler<NotificationEventArgs> listener)
        {
            lock (listeners)
            {
                EventHandler<NotificationEventArgs> current;
                listeners.TryGetValue(name, out current);
                listeners[name] = current + listener;
            }
        }

        public void RemoveListener(string name, EventHandler<NotificationEventArgs> listener)
        {
            lock (listeners)
            {
                EventHandler<NotificationEventArgs> current;
                if (listeners.TryGetValue(name, out current))
                {
                    listeners[name] = current - listener;
                }
            }
        }

        /// <summary>Sends a notification to the listeners of that name; answers whether anybody listened.</summary>
        public bool Notify(string name, object notification)
        {
            EventHandler<NotificationEventArgs> current;
            lock (listeners)
            {
                listeners.TryGetValue(name, out current);
            }
            if (current == null)
            {
                return false;
            }
            current(this, new NotificationEventArgs(name, notification));
            return true;
        }
    }
}
