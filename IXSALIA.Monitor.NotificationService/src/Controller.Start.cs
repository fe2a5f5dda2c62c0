/*
 * Starts the notification service controller. Each new start builds a logger, a message handler
 * subscribed to status changes, and a restarted process timer. It creates a GatewayFactory only if
 * none is set, reports Ready, then asks the factory for the async receiver.
 */
using System;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Monitor.NotificationManager;
using IXSALIA.Utilities.Logging;
using IXSALIA.Utilities.Service.Controller;

namespace IXSALIA.Monitor.NotificationService
{
    public partial class Controller
    {
        /// <summary>
        /// Does nothing while a receiver is held. The receiver consumes on its own threads; any
        /// failure to start it goes to Interpret.
        /// </summary>
        public void Start()
        {
            if (this.receiver == null)
            {
                this.logger = new Logger(this.logPublisher);
                this.mh = new MessageHandler(this.emailServer, this.logger);
                // From here on the handler hears each status change, including the Ready sent
                // below.
                this.StatusChanged += this.mh.OnChange;
                this.processTimer.Restart();
                try
                {
                    if (this.GatewayFactory == null)
                        this.GatewayFactory = new GatewayFactory();
                    // Ready is reported before the receiver is requested, so a failure on the next
                    // line reaches Interpret only after Ready was sent.
                    this.status = ServiceStatus.Ready;
                    this.SendStatusEvent(ServiceStatus.Ready);
                    this.receiver = this.GatewayFactory.GetAsyncReceiver(this.notificationReceiver, this.mh.ConsumeMessage);
                }
                catch (Exception e)
                {
                    this.Interpret(e);
                }
            }
        }
    }
}
