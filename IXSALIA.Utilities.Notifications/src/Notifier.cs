/*
 * Notifier is the public entry point for sending notifications, and it wraps a Client bound to one
 * publisher name. That name comes either from the constructor argument or from the app settings
 * key NOTIFICATION_KEY_NAME. Transmit forwards each message to Client.Send, and Dispose disposes
 * that Client.
 */
using System;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Utilities.Notifications.Converter;

namespace IXSALIA.Utilities.Notifications
{
    public class Notifier : INotify, IDisposable
    {
        public const string NOTIFICATION_KEY_NAME = "notificationPublisherName";
        Client server;

        public Notifier ()
	    {
            string publisherName = System.Configuration.ConfigurationManager.AppSettings[NOTIFICATION_KEY_NAME];
            // Only an absent key gives null and throws; any value that is present, even an empty
            // one, is passed on to Client.
            if (publisherName != null)
                Initialize(publisherName);
            else
                throw new ArgumentException(String.Format("The notification utility needs to know the endpoint name to send notifications to, please enter it in either the app config with key '{0}' or pass the name in the constructor.", NOTIFICATION_KEY_NAME));
	    }

	    public Notifier(string publisherName)
	    {
            Initialize(publisherName);
	    }

        private void Initialize(string publisherName)
        {
            server = new Client(publisherName);
        }

        /// <summary>
        /// The finalizer passes false, so it leaves the Client alone; Client has its own finalizer.
        /// </summary>
        ~Notifier()
        {
            Dispose(false);
        }

        public void Transmit(Notification message)
        {
            server.Send(message);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Disposing releases the Client and with it the shared gateway factory, once.
            if (disposing && server != null) server.Dispose();
            server = null;
        }
    }
}
