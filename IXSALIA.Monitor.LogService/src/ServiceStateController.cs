/*
 * Holds the service's running, diagnostic and recovery states and forwards Start, Stop, Pause and
 * Continue to whichever state is current. All three states share the running state's logger.
 * Transitions come from the static ServiceStateBase.StatusChanged event: an error moves to
 * diagnosis with the exception, a diagnosis moves to recovery, and recovery or stop returns to
 * running. Because the event is static, the handler stays attached, and keeps the controller
 * reachable, until Dispose removes it.
 */
using System;
using IXSALIA.Monitor.LogService.States;
using IXSALIA.Utilities.Service.Controller;

namespace IXSALIA.Monitor.LogService
{
    /// <summary>
    /// 	State-machine base implementation
    /// </summary>
    public class ServiceStateController : System.IDisposable
    {
        #region Protected Members

        protected  RunningState runningState;
        protected  DiagnosticState diagnosticState;
        protected  RecoveryState recoveryState; 
        /// <summary>
        /// Starts as runningState and is replaced only through ChangeState.
        /// </summary>
        protected  IXSALIA.Utilities.Service.Controller.IServiceState state;
        private bool disposed;
        #endregion

        /// <summary>
        /// 	CTOR
        /// </summary>
        internal ServiceStateController()
        {
            runningState = new RunningState();
            diagnosticState = new DiagnosticState();
            recoveryState = new RecoveryState();
            // The other states reuse the logger that the running state built in its constructor,
            // so all three write to one log.
            recoveryState.logger = runningState.logger;
            diagnosticState.logger = runningState.logger;
            // A static event, so a status raised by any ServiceStateBase instance reaches this
            // handler.
            ServiceStateBase.StatusChanged += new EventHandler<IXSALIA.Utilities.Service.Controller.EventArgs<StateEventArgs>>(ServiceStateBase_StatusChanged);
            state = runningState;
            disposed = false;
        }
        /// <summary>
        /// 	CTOR
        /// </summary>
        public ServiceStateController(IXSALIA.Infrastructure.Gateway.IGatewayFactory gf) : this ()
        {
           // With the factory set here, RunningState.Start keeps it instead of creating a default
           // GatewayFactory.
           runningState.GatewayFactory = gf; 
        }

        ~ServiceStateController()
        {
           Dispose(false);
        }

        #region Events
        private void ServiceStateBase_StatusChanged(object sender, IXSALIA.Utilities.Service.Controller.EventArgs<StateEventArgs> e)
        {
            StateEventArgs arg = e.EventData;    
            // Statuses without a case here, such as Started, leave the state unchanged.
            switch (arg.state)
            {
                case StateEvent.Errored:
                    // The current state is switched before Start runs, so calls forwarded in the
                    // meantime reach the diagnostic state. stateDetails must hold an Exception, or
                    // the cast throws.
                    ChangeState(diagnosticState);
                    diagnosticState.SetException((Exception)arg.stateDetails);
                    diagnosticState.Start();
                break;

                case StateEvent.Diagnosed:
                    ChangeState(recoveryState);
                    // For Diagnosed, stateDetails must hold a Diagnostic, or the cast throws
                    // InvalidCastException.
                    recoveryState.Diagnosis = (Diagnostic)arg.stateDetails;   
                    recoveryState.Start();
                break;

                case StateEvent.Recovered:
                    ChangeState(runningState);   
                    // The restart runs on a new thread, so a long outage does not nest one attempt
                    // inside another.
                    new System.Threading.Thread(runningState.Start).Start();
                break;

                case StateEvent.Stopped:
                    // Only points back to running and does not start it; a later Start call does
                    // that.
                    ChangeState(runningState);   
                break;
            }
        }
      
        #endregion

        #region Methods
        protected virtual void ChangeState(IServiceState newState)
        {
            state = newState;
        }
        /// <summary>
        /// 	Starts the state machine
        /// </summary>
        public virtual void Start()
        {
            // Each public operation goes to the state current at call time, which the event
            // handler may change between calls.
            state.Start();
        }

        /// <summary>
        /// 	Stops the state machine
        /// </summary>
        public virtual void Stop()
        {
            state.Stop();
        }

        /// <summary>
        /// 	Pause the state machine
        /// </summary>
        public virtual void Pause()
        {
            state.Pause();
        }

        /// <summary>
        /// 	Resume the state machine
        /// </summary>
        public virtual void Continue()
        {
            state.Continue();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected void Dispose(bool disposing)
        {
            // The flag makes repeated calls do nothing after the first, which unhooks the event
            // and disposes all three states.
            if (!disposed) {
               ServiceStateBase.StatusChanged -= ServiceStateBase_StatusChanged;
               runningState.Dispose();
               diagnosticState.Dispose();
               recoveryState.Dispose();
               disposed = true;
            }
        }
        #endregion
    }
}
