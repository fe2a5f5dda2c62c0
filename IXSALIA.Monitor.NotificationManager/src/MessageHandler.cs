using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Utilities.Common;
using IXSALIA.Utilities.Logging;
using IXSALIA.Utilities.Notifications;
using IXSALIA.Utilities.Notifications.Converter;
using IXSALIA.Utilities.Service.Controller;

namespace IXSALIA.Monitor.NotificationManager
{
    /// <summary>
    ///     Main class of the notification manager,
    ///     this class creates a connection to the mail
    ///     server and consumes messages.
    /// </summary>
    public partial class MessageHandler : IMessageConsumer, IDisposable
    {
        #region variables
        public const string SafeHostListAppSetting = "safeEmailHostList";
        private ServiceStatus status;
        private SmtpClient client;
        private List<string> SafeHostList;
        private bool disposed;
        private ILog Logger;
        #endregion

        #region properties and event handlers
        public IContentAnalyzer Analyzer
        {
            get; set;
        }
        #endregion

        #region constructor

        public MessageHandler(string SmtpMailServerName, ILog logger)
            : this(SmtpMailServerName, new ContentAnalyzer(), logger)
        {
        }


        public MessageHandler(string SmtpMailServerName, IContentAnalyzer analyzer, ILog logger)
        {
            client = new SmtpClient(SmtpMailServerName);
            client.SendCompleted += SendCompletedCallback;
            disposed = false;
            status = ServiceStatus.Busy;
            Analyzer = analyzer;
            Logger = logger;

            // The host list comes from a single setting of host names separated by commas or
            // semicolons, with a default of "NA".
            string safe = UtilitiesHelper.GetConfigValue(SafeHostListAppSetting, "NA", false);
            UtilitiesHelper.ValidateValue(safe, @"([A-Z0-9.-]+\.[A-Z]{2,4}\s*(,|;)?)+");
            SafeHostList = new List<string>();
            SafeHostList.AddRange(safe.Split(new char[] { ',', ';' }).Select(host => host.Trim()));
        }

        ~MessageHandler()
        {
            Dispose(false);
        }
        #endregion
        /// <summary>
        /// Event handler called on the service status change,
        /// it ensures that the message handler is aware of what 
        /// the service itself is doing and that it stops and
        /// starts in unison with the actual service.
        /// </summary>
        public virtual void OnChange(object sender, EventArgs<ServiceStatus> args)
        {
            this.status = args.EventData;
        }

        #region IMessageConsumer Members


        /// <summary>
        /// Each delivery is acknowledged only after ProcessMessage returns, once its send has
        /// completed; one that arrives while the service is stopped goes back to the queue.
        /// </summary>
        public void ConsumeMessage(Message message, RabbitMQ.Client.IModel channel, DeliveryHeader header)
        {
            if (disposed)
            {
                // Once disposed, the message is rejected with requeue so it stays on the queue for
                // another consumer.
                channel.BasicReject(header.DeliveryTag, true);
                channel.Dispose();
                return;
            }
            NotificationConverter converter = new NotificationConverter();
            try
            {
                Notification notification = converter.ConvertMessageToObject(message);
                ProcessMessage(notification, header.DeliveryTag.ToString());
                if (status == ServiceStatus.Stopped)
                    channel.BasicReject(header.DeliveryTag, true);
                else
                    channel.BasicAck(header.DeliveryTag, false);
            }
            catch (System.Exception e)
            {
                Logger.Write(string.Format("An exception occurred, message: {0}, stack trace {1}, source {2}", e.Message, e.StackTrace, e.Source), LogType.Error);
                // Rejected without requeue so a message that fails to convert or process is not
                // redelivered over and over.
                channel.BasicReject(header.DeliveryTag, false);
            }
            // Only the handler's own starting status turns Active; a status set by OnChange stays.
            if (status == ServiceStatus.Busy)
                status = ServiceStatus.Active;
        }

        private void ProcessMessage(Notification notification, string deliveryTag)
        {
            // Busy, the initial status, has no case of its own and falls to default, so messages
            // are sent in that state too.
            switch (status)
            {
                case ServiceStatus.Idle:
                case ServiceStatus.Paused:
                case ServiceStatus.Initialized:
                    // While the service is idle, paused or initializing, this checks once a second
                    // until the status changes, then processes the message once more.
                    while (status == ServiceStatus.Idle || status == ServiceStatus.Paused || status == ServiceStatus.Initialized)
                        Thread.Sleep(1000);
                    ProcessMessage(notification, deliveryTag);
                    break;
                // Nothing is sent, and ConsumeMessage puts the message back on the queue.
                case ServiceStatus.Stopped:
                    break;
                case ServiceStatus.Active:
                default:
                    ContentFlag flag = Check(notification);
                        // Any flag above Open holds the notification back instead of sending it.
                        if (flag > ContentFlag.Open)
                            SendErrorNotification(ContentFlag.Blocked);
                        else
                        {
                            // Each send ends before the next message is taken, since the client
                            // refuses a send while another is pending; the completion callback
                            // reports its outcome.
                            Exception error = null;
                            try
                            {
                                client.Send(notification);
                            }
                            catch (Exception e)
                            {
                                error = e;
                            }
                            SendCompletedCallback(client, new AsyncCompletedEventArgs(error, false, deliveryTag));
                        }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// The analyzer always runs, but its result only counts when at least one recipient is
        /// outside the safe host list. If every recipient is on the list, or there are none, the
        /// result is Open.
        /// </summary>
        public ContentFlag Check(Notification notification)
        {
            string contentString = notification.Subject + " " + notification.Body;
            ContentFlag contentResult = Analyzer.Analyze(contentString);
            return checkEmailAddresses(notification) ? contentResult : ContentFlag.Open;
        }

        private bool checkEmailAddresses(Notification notification)
        {
            MailAddress[] allAdresses = new MailAddress[notification.To.Count + notification.CC.Count + notification.Bcc.Count];
            notification.To.CopyTo(allAdresses, 0);
            notification.CC.CopyTo(allAdresses, notification.To.Count);
            notification.Bcc.CopyTo(allAdresses, notification.To.Count + notification.CC.Count);
            bool isOutgoingMail = false;
            // Each lambda only ever sets the flag to true, so the parallel writes agree and a
            // single outside recipient is enough.
            Parallel.ForEach(notification.To, address => { if (isOutgoingCheck(address)) isOutgoingMail = true; });
            Parallel.ForEach(notification.CC, address => { if (isOutgoingCheck(address)) isOutgoingMail = true; });
            Parallel.ForEach(notification.Bcc, address => { if (isOutgoingCheck(address)) isOutgoingMail = true; });
            return isOutgoingMail;
        }

        private bool isOutgoingCheck(MailAddress address)
        {
            // Host names match whatever their case.
            return !SafeHostList.Contains(address.Host, StringComparer.OrdinalIgnoreCase);
        }
       
        #region IDisposable Members


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag keeps repeated Dispose calls from disposing the client more than once.
            if (!disposed)
            {
                client.Dispose();
            }
            client = null;
            disposed = true;
        }

        #endregion

        /// <summary>
        /// This method is the callback called after the smtp client has either
        /// sent the notification or attempted to.
        /// </summary>
        private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            // Get the unique identifier for this asynchronous operation.
            // convert the token from the asynchronous operation back
            // to a string and get the delivery tag for the original message.
            string deliveryTag = (string)e.UserState;

            if (e.Cancelled)
              Logger.Write(string.Format("The message {0} has been cancelled",deliveryTag), LogType.Info);
            else if(e.Error != null)
                Logger.Write(string.Format("The message {0} encountered an error during transmission, {1}", deliveryTag, e.Error), LogType.Error);
            else
                Logger.Write(string.Format("the message {0} was successfully delivered", deliveryTag), LogType.Debug);
        }
    }
}
