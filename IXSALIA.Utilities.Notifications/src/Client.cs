/*
 * Sends Notification objects through a publisher obtained from a GatewayFactory, under the
 * publisher name given at construction. Send creates a fresh NotificationConverter and asks the
 * factory for a publisher on each call. Dispose releases the factory and clears both fields.
 */
using System;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Utilities.Notifications.Converter;

namespace IXSALIA.Utilities.Notifications
{
    internal class Client : IDisposable
    {
        #region Declarations

        protected GatewayFactory gf;
        protected string _publisherName;

        #endregion

        #region Construction

        internal Client(string publisherName)
        {
            _publisherName = publisherName;
            gf = new GatewayFactory();
        }

        ~Client()
        {
            Dispose(false);
        }

        #endregion

        #region Methods

        internal void Send(Notification message)
        {
            var converter = new NotificationConverter();
            // The converter's ConvertObjectToMessage method is passed as a delegate, which the
            // publisher uses to turn the Notification into a gateway message.
            var publisher = gf.GetPublisher(_publisherName, converter.ConvertObjectToMessage);
            publisher.Publish(message);
        }

        #endregion

        #region Disposal

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// From the finalizer, disposing is false, so the factory is not disposed and only the
        /// references are cleared.
        /// </summary>
        internal void Dispose(bool disposing)
        {
            if (disposing && gf != null)
            {
                gf.Dispose();
            }
            gf = null;
            _publisherName = null;

        }

        #endregion
    }
}
