/*
 * Runs a log-receiving service. Start gets an asynchronous receiver from a gateway factory, and
 * that receiver passes each message to a MessageHandler; Stop tears both down. Each status change
 * is stored in status and raised through StatusChanged. Any exception thrown inside Start goes to
 * Interpret, which asks Diagnose for a category. Message bus errors lead to Recover, which starts
 * again on a new thread. Other errors lead to Restart until 100 have been counted, and the next
 * one stops the service.
 */
using IXSALIA.Monitor.LogManager;
using IXSALIA.Infrastructure.Gateway;
using RabbitMQ.Client.Exceptions;
using log4net;
using System;
using System.Configuration;
using System.Threading;
using System.Diagnostics;
using IXSALIA.Utilities.Service.Controller;

namespace IXSALIA.Monitor.LogService
{
    public class Controller : IServiceController // this class is responsible for service state transitions
    {
        #region Properties
        /// <summary>
        /// Name of the app setting that holds the receiver name; the constructor throws
        /// ConfigurationErrorsException when that setting is missing or empty.
        /// </summary>
        public const string LogReceiverKey = "LogReceiverName";
        public string logReceiverName;
        /// <summary>
        /// Can be injected through the second constructor. Start creates a default GatewayFactory
        /// when none is set, and Stop disposes it and clears it.
        /// </summary>
        public IGatewayFactory GatewayFactory { get; set; }

        public event EventHandler<IXSALIA.Utilities.Service.Controller.EventArgs<ServiceStatus>> StatusChanged;

        /// <summary>
        /// Null whenever the service is not receiving; Start does nothing while it is set.
        /// </summary>
        protected IAsyncConsumerProcessor receiver;
        protected MessageHandler mh;
      
        protected ILog logger;
        /// <summary>
        /// Restarted by each Start, so the ten-minute check in resetCounter measures time since the
        /// latest start.
        /// </summary>
        protected Stopwatch processTimer;
        protected ServiceStatus status;

        protected int ExceptionCounter;

        #endregion
        public Controller()
        {
            logReceiverName = ConfigurationManager.AppSettings[LogReceiverKey];
            if (string.IsNullOrEmpty(logReceiverName))
                throw new ConfigurationErrorsException(string.Format("the configuration key {0} is required, please add it to the app setting section of your configuration file", LogReceiverKey));
            processTimer = new Stopwatch();
            status = ServiceStatus.Stopped;
            ExceptionCounter = 0;
            mh = new MessageHandler();
        }

        public Controller(IGatewayFactory gf) : this()
        {
            GatewayFactory = gf;
        }
        /// <summary>
        /// Stores the new status before raising the event, so handlers and the later checks in
        /// Interpret and Recover read the updated value.
        /// </summary>
        private void SendStatusEvent(ServiceStatus status)
        {
            this.status = status;
            IXSALIA.Utilities.Service.Controller.EventArgs<ServiceStatus> eventArgs = new IXSALIA.Utilities.Service.Controller.EventArgs<ServiceStatus>(status);

            if (StatusChanged != null)
                StatusChanged(this, eventArgs);
        }

        public void Start()
        {
            if (receiver == null)
            {
                // The logger is first assigned here and Interpret uses it, so Start must run
                // before any call to Interpret.
                logger = IXSALIA.Monitor.LogManager.Logger.Get("IXSALIA.Monitor.LogService");
                
                processTimer.Restart();
                try
                {
                    if(GatewayFactory == null)
                    GatewayFactory = new GatewayFactory();
                    // Started is announced before the receiver exists. If GetAsyncReceiver throws,
                    // Interpret replaces that status with Unknown.
                    SendStatusEvent(ServiceStatus.Started);
                    receiver = GatewayFactory.GetAsyncReceiver(logReceiverName, new MessageConsumer(mh.ConsumeMessage));
                }
                catch (Exception e)
                {
                    // Restart calls Start again from inside this catch; Recover retries on a new
                    // thread, so a long bus outage does not nest on this stack.
                    Interpret(e);
                }
            }
        }

        public void Stop()
        {
            // Cleaning is set first. While it holds, Interpret only logs, so exceptions raised
            // during teardown trigger no further action.
            SendStatusEvent(ServiceStatus.Cleaning);
            if (receiver != null)
                receiver.Stop();
            receiver = null;

            mh.Dispose();
            // The next Start opens a new factory; Stop may come before Start has made one.
            if (GatewayFactory != null)
                GatewayFactory.Dispose();
            GatewayFactory = null;
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// Pause and Continue only raise status events; the receiver keeps consuming messages.
        /// </summary>
        public void Pause()
        {
            SendStatusEvent(ServiceStatus.Paused);
        }

        public void Continue()
        {
            SendStatusEvent(ServiceStatus.Started);
        }

        public void Interpret(Exception e)
        {
            logger.Error(e.Message, e );
            if (status == ServiceStatus.Cleaning) return;

            SendStatusEvent(ServiceStatus.Unknown);

            switch (Diagnose(e))
            {
                case Diagnostic.MessageBusUnavailable:
                    Recover(e);
                    break;
                case Diagnostic.Unknown:
                    logger.Error(e.Message, e);
                    Restart();
                    break; 
                case Diagnostic.FatalForUnknownReasons:
                    Stop();
                    logger.Fatal(e.Message, e);
                    break;
                default:
                    break;
            }
        }

        public void Recover(Exception e)
        {
            SendStatusEvent(ServiceStatus.Recovering);
            if (status != ServiceStatus.Cleaning)
            {
                // Waits one second before each new attempt, so a bus outage gives about one retry
                // per second.
                Thread.Sleep(1000);
                new Thread(Start).Start();
            }
            
        }

        protected enum Diagnostic
        {
            MessageBusUnavailable,
            FatalForUnknownReasons,
            Unknown
        }

        protected Diagnostic Diagnose(Exception e)
        {
            resetCounter();
            if (e is RabbitMQ.Client.Exceptions.OperationInterruptedException ||
                  e is RabbitMQ.Client.Exceptions.BrokerUnreachableException ||
                    e is RabbitMQ.Client.Exceptions.AlreadyClosedException)
            {
                return Diagnostic.MessageBusUnavailable;
            }
            else
            {
                // The post-increment compares the old value. Counts 0 to 99 return Unknown, so the
                // 101st unexplained error since the last reset returns FatalForUnknownReasons.
                if ((ExceptionCounter++) < 100) return Diagnostic.Unknown;
                return Diagnostic.FatalForUnknownReasons;
            }
        }

        private void resetCounter()
        {
            if (processTimer.Elapsed > TimeSpan.FromMinutes(10))
            {
                ExceptionCounter = 0;
            }
        }
    }
}
