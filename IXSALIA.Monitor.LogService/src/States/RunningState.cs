/*
 * Implements the running state. It reads the receiver name from app settings, and Start opens an
 * asynchronous receiver through a gateway factory that hands each message to
 * MessageHandler.ConsumeMessage. Failures in Start are logged and reported as an Errored status
 * event carrying the exception, which the controller uses to enter diagnosis. Stop and Pause tear
 * down and clear the receiver and factory, so Start and Continue build fresh ones; Dispose also
 * shuts down log4net.
 */
using System;
using IXSALIA.Monitor.LogService.States; 
using System.Configuration;
using IXSALIA.Monitor.LogManager;
using IXSALIA.Infrastructure.Gateway;
using log4net; 
using IXSALIA.Utilities.Service.Controller;

namespace IXSALIA.Monitor.LogService.States
{
    /// <summary>
    /// 	Sets up the state for the running state of the log manager service
    /// 	such as setting up receivers and disposing of them
    /// </summary>
    public class RunningState : ServiceStateBase, IServiceState, IDisposable
    {
        public const string LogReceiverKey = "LogReceiverName";
        public string logReceiverName;
        /// <summary>
        /// 	CTOR
        /// </summary>
        public RunningState()
        {
            // Construction throws ConfigurationErrorsException when the setting is missing or
            // empty, so no running state, and therefore no controller, exists without it.
            logReceiverName = ConfigurationManager.AppSettings[LogReceiverKey];
            if (string.IsNullOrEmpty(logReceiverName))
                throw new ConfigurationErrorsException(string.Format("the configuration key {0} is required, please add it to the app setting section of your configuration file", LogReceiverKey));

            status = IXSALIA.Utilities.Service.Controller.ServiceStatus.Running;
            mh = new MessageHandler ();
            disposed = false;
            _logger = Logger.Get("IXSALIA.Monitor.LogService");
        }
        ~RunningState()
        {
            Dispose(false);
        }
        /// <summary>
        /// 	CTOR
        /// </summary>
        public RunningState(IXSALIA.Infrastructure.Gateway.IGatewayFactory gf) : this()
        {
            GatewayFactory = gf; 
        }

        #region Properties
        /// <summary>
        /// Set by the constructor or by the controller, and cleared by Stop and Dispose.
        /// </summary>
        public IGatewayFactory GatewayFactory { get; set; } 
        public ILog logger
        {
            get
            {
                return _logger;
            }
        } 
        #endregion

        #region Protected Members
        protected IAsyncConsumerProcessor receiver;
        protected MessageHandler mh;
        protected ILog _logger;
        protected ServiceStatus status;
        private bool disposed;
        #endregion
        #region IServiceState Members

        /// <summary>
        /// 	Starts the service up
        /// </summary>
        public void Start()
        {
           try
            {
                // A factory already supplied is kept. A missing one, never given or cleared by
                // Stop, is replaced with the default GatewayFactory.
                if (GatewayFactory == null)
                GatewayFactory = new IXSALIA.Infrastructure.Gateway.GatewayFactory();
    
                // Started is raised before the receiver opens, so if GetAsyncReceiver then throws,
                // an Errored event follows it.
                SendStatusEvent(new StateEventArgs() { state = StateEvent.Started });
                receiver = GatewayFactory.GetAsyncReceiver(logReceiverName, mh.ConsumeMessage);   
             }
            catch (Exception ex)
            {
                logger.Error("Exception encountered during gateway processing", ex);
                // stateDetails carries the exception, which the controller casts back to Exception
                // for the diagnostic state.
                SendStatusEvent(new StateEventArgs () { state = StateEvent.Errored , stateDetails = ex});
            }
        }

        /// <summary>
        /// 	Stops the service
        /// </summary>
        public void Stop()
        {   
            // Both checks let Stop run when Start failed or never ran.
            if (receiver != null)
                receiver.Stop();
            mh.Dispose();
            if (GatewayFactory != null)
                GatewayFactory.Dispose();
            // Start opens a new factory and receiver after a Stop or Pause.
            GatewayFactory = null;
            receiver = null;
        }

        public void Pause()
        {   
            // A pause fully tears down the receiver and factory, the same as a stop.
            Stop();
        }

        public void Continue()
        {   
            // Resuming rebuilds everything through Start, including a new default factory if none
            // is set.
            Start();
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected void Dispose(bool disposing)
        {
            // On a repeated call, or from the finalizer, the guard skips the shutdown steps, but the
            // fields below are still cleared.
            if (disposing && !disposed) {
                if (receiver != null)
                    receiver.Stop();
                if (GatewayFactory != null)
                    GatewayFactory.Dispose();
                // log4net's global shutdown, which closes appenders for every logger in the
                // process, not only this one.
                log4net.LogManager.Shutdown();
            }
            receiver = null;
            // After this the logger property returns null, including for the diagnostic and
            // recovery states, which read it at construction.
            _logger = null;
            GatewayFactory = null;
            disposed = true;
        }
    }
}
