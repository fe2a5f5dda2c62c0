/*
 * Runs the notification service's lifecycle: the constructor reads three required app settings, a
 * volatile status field tracks the current state, and StatusChanged is raised on each transition.
 * Stop disposes the message handler, gateway factory and logger. Pause and Continue only switch
 * between Ready and Stopping. Interpret sorts exceptions: RabbitMQ connection failures raise
 * BusFailure and enter Recover, which keeps retrying Start; any other exception stops and restarts
 * the service, up to a limit of 100, after which a fatal entry is written.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Monitor.NotificationManager;
using IXSALIA.Utilities.Logging;
using IXSALIA.Utilities.Service.Controller;

using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;

namespace IXSALIA.Monitor.NotificationService
{
    public partial class Controller : IServiceController
    {
        /// <summary>
        /// GetConfigKey throws if any of these app settings is absent or empty.
        /// </summary>
        public const string EmailServerConfigKey = "EmailServer";
        public const string NotificationKey = "NotificationReceiverName";
        public const string LogPublisherKey = "LogPublisherName";

        /// <summary>
        /// Of these values, only MessageBusUnavailable is ever assigned here, in Interpret.
        /// </summary>
        private enum Diagnostic        
        {
            MessageBusUnavailable = 0,
            FatalForUnknownReasons,
            Unknown
        }

        /// <summary>
        /// Recover's loop reads this field while Stop, Pause, Continue and Interpret write it;
        /// volatile makes each read see the latest write.
        /// </summary>
        private volatile ServiceStatus status;
        private string emailServer;
        private string notificationReceiver;
        private string logPublisher;
        private Diagnostic diagnosis;
        private IGatewayFactory GatewayFactory { get; set; }
        /// <summary>
        /// Recover keeps looping while this is null, and Stop sets it back to null.
        /// </summary>
        private IAsyncConsumerProcessor receiver;
        private MessageHandler mh;
        private Logger logger;

        private Stopwatch processTimer;
        /// <summary>
        /// Set to 0 only in the constructor, so it counts every non-bus exception over the object's
        /// lifetime.
        /// </summary>
        private int ExceptionCounter;

        public Controller()
        {
            this.processTimer = new Stopwatch();
            this.status = ServiceStatus.Initializing;
            this.ExceptionCounter = 0;
            // Reading settings here means a missing key fails construction with
            // ConfigurationErrorsException, before any Start.
            this.ReadConfig();
        }

        public event EventHandler<EventArgs<ServiceStatus>> StatusChanged;

        #region Private Methods

        private void ReadConfig()
        {
            this.emailServer = this.GetConfigKey(EmailServerConfigKey);
            this.notificationReceiver = this.GetConfigKey(NotificationKey);
            this.logPublisher = this.GetConfigKey(LogPublisherKey);
        }

        private string GetConfigKey(string key)
        {
            string val = ConfigurationManager.AppSettings[key];
            // An absent key gives null, which is rejected the same way as an empty value.
            if (string.IsNullOrEmpty(val))
                throw new ConfigurationErrorsException(string.Format("the configuration key {0} is required, please add it to the app config section of your configuration file", key));
            return val;
        }

        private void SendStatusEvent(ServiceStatus status)
        {
            EventArgs<ServiceStatus> args = new EventArgs<ServiceStatus>(status);
            // With no subscribers the event is null and nothing is raised.
            if (this.StatusChanged != null)
                this.StatusChanged(this, args);
        }

        #endregion

        #region IServiceController
        public void Stop()
        {
            // Setting Stopped first makes Recover's loop exit and makes Interpret ignore later
            // exceptions.
            this.status = ServiceStatus.Stopped;
            this.receiver = null;
            this.SendStatusEvent(IXSALIA.Utilities.Service.Controller.ServiceStatus.Stopped);
            if (this.mh != null) this.mh.Dispose();
            // Closing the gateway's and the logger's connections ends the receiver's workers; the
            // next Start opens new ones.
            if (this.GatewayFactory != null) this.GatewayFactory.Dispose();
            this.GatewayFactory = null;
            if (this.logger != null) this.logger.Dispose();
        }

        public void Pause()
        {
            if (this.status == ServiceStatus.Ready)
            {
                // A paused service is held as Stopping internally; Continue only resumes from that
                // state.
                this.status = ServiceStatus.Stopping;
                this.SendStatusEvent(IXSALIA.Utilities.Service.Controller.ServiceStatus.Paused);
            }
        }

        public void Continue()
        {
            if (this.status == ServiceStatus.Stopping)
            {
                this.status = ServiceStatus.Ready;
                this.SendStatusEvent(IXSALIA.Utilities.Service.Controller.ServiceStatus.Ready);
            }
        }

        public void Interpret(Exception e)
        {
            if (this.status != ServiceStatus.Stopped)
            {
                logger.Write("Service entered Exception interpretation mode", LogType.Information);
                logger.Write(e.Message, LogType.Error);
                // These three RabbitMQ exception types mean the broker connection was lost, so the
                // service retries instead of restarting.
                if (e is OperationInterruptedException || e is BrokerUnreachableException || e is AlreadyClosedException)
                {
                    SendStatusEvent(IXSALIA.Utilities.Service.Controller.ServiceStatus.BusFailure);
                    diagnosis = Diagnostic.MessageBusUnavailable;
                    Recover(e);
                }
                else
                {
                    Stop();
                    // The post-increment compares the old value, so counts 0 to 99 restart (100
                    // restarts in all); the 101st such exception leaves the service stopped.
                    if (ExceptionCounter++ < 100)
                        Start();
                    else                    
                        using (Logger fatal = new Logger(this.logPublisher)) fatal.Write(e.Message, LogType.Fatal);
                }
            }            
        }

        /// <summary>
        /// Blocks the calling thread, retrying Start every 10 seconds until a receiver is running
        /// or the status is Stopped.
        /// </summary>
        public void Recover(Exception e)
        {
            logger.Write("Service entered Recovery Mode ", LogType.Information);
            SendStatusEvent(IXSALIA.Utilities.Service.Controller.ServiceStatus.Recovering);
            while (this.status != ServiceStatus.Stopped && this.receiver == null)
            {
                // The sleep comes before Start, so the first retry happens 10 seconds after the
                // failure.
                Thread.Sleep(10000);
                Start();
            }
        }

        #endregion
    }
}
