/*
 * Defines the Diagnostic categories and the state that waits out an error before reporting
 * recovery. Start branches on Diagnosis, which the caller sets beforehand. Bus failures wait ten
 * seconds, database errors poll connectivity once a second, and other non-fatal cases only wait
 * while stopped; each of these then raises Recovered. A fatal diagnosis logs and raises Stopped
 * instead.
 */
using System;
using System.Linq;
using System.Threading;
using IXSALIA.Utilities.Service.Controller;
using log4net;
using IXSALIA.Monitor.LogService.States;

namespace IXSALIA.Monitor.LogService.States
{
    public enum Diagnostic
    {
        MessageBusUnavailable,
        DatabaseError,
        FatalForUnknownReasons,
        Unknown
    }

    public class RecoveryState : ServiceStateBase, IServiceState, IDisposable
    {
        /// <summary>
        /// If never set, Start reads the default value, MessageBusUnavailable, because it is the
        /// enum's first member.
        /// </summary>
        internal Diagnostic Diagnosis {private get;set;}
        protected bool isStopped;
        public ILog logger {get;set;}
        
        public RecoveryState()
        {
            isStopped = false;
            logger = log4net.LogManager.GetLogger("Ixsalia.Monitor.LogService.States.RecoveryState");
        }
        public void Start()
        {
            switch (Diagnosis)
            {
                case Diagnostic.DatabaseError: 
                    // While isStopped is true, Pause or Stop holds the thread here even when
                    // connectivity is fine.
                    while (isStopped || !checkDBConnectivity())
                    {
                        Thread.Sleep(1000);
                    }
                    SendStatusEvent(new StateEventArgs(){state = StateEvent.Recovered});
                    break;
                case Diagnostic.MessageBusUnavailable:
                    Thread.Sleep(10000);
                    while (isStopped)
                    {
                        Thread.Sleep(1000);
                    }
                    SendStatusEvent(new StateEventArgs(){state = StateEvent.Recovered});
                    break;
                case Diagnostic.Unknown:
                default:
                    while (isStopped)
                    {
                        Thread.Sleep(1000);
                    }
                    SendStatusEvent(new StateEventArgs(){state = StateEvent.Recovered});
                    break;
                case Diagnostic.FatalForUnknownReasons:
                    logger.Fatal("Can't recover from error, stop service down");
                    SendStatusEvent(new StateEventArgs(){state = StateEvent.Stopped});
                    break;
            }
        }
        private bool checkDBConnectivity(){return true;}

        public void Stop()
        {
            isStopped = true;
        }
        public void Pause()
        {
            Stop();
        }
        /// <summary>
        /// Clears the flag and runs Start again on the caller's thread, so recovery repeats its
        /// branch from the beginning.
        /// </summary>
        public void Continue()
        {
            isStopped = false;
            Start();
        }

        public void Dispose(){}
    }
}
