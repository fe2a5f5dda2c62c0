/*
 * Classifies an exception for the state machine and reports the result as a Diagnosed event.
 * SetException must be called before Start. The class keeps one current exception; a new exception
 * with the same message updates the counter and time in that exception's Data instead of replacing
 * it. Start records the message in errorList, chooses a Diagnostic, waits while paused, and raises
 * the event unless Stop was called. Unexplained errors are counted in a ten-minute window, and
 * from the hundredth onward they are diagnosed as fatal.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using IXSALIA.Utilities.Service.Controller;
using RabbitMQ.Client.Exceptions;
using log4net;

namespace IXSALIA.Monitor.LogService.States
{
    public class DiagnosticState : ServiceStateBase, IServiceState, IDisposable
    {
        protected Diagnostic diagnosis;
        protected Exception exception;
        protected int counter;
        protected Stopwatch stopwatch;
        protected Dictionary<string,DateTime> errorList;
        protected bool paused;
        private bool stopped;
        public ILog logger {get;set;}

        public DiagnosticState()
        {
            errorList = new Dictionary<string, DateTime>();
            diagnosis = Diagnostic.Unknown;
            paused= false;
            stopped = false;
            logger = log4net.LogManager.GetLogger("Ixsalia.Monitor.LogService.States.DiagnosticState");
        }
        public void SetException(Exception ex)
        {
            // The message text is the only signature. Two exceptions of different types with the
            // same text count as one, and the first exception object is kept.
            if (exception != null && ExceptionSignature(ex) == ExceptionSignature(exception))
            {
                if (exception.Data.Contains("counter"))
                    exception.Data["counter"] = ((int) exception.Data["counter"]) + 1;
                else exception.Data.Add("counter", 1);
                exception.Data["time"] = DateTime.Now;
            }
            else
            {
                ex.Data.Add("time", DateTime.Now);
                ex.Data.Add("counter", 1);
                exception = ex;
            }
        }

        private string ExceptionSignature(Exception ex)
        {
            return ex.Message;
        }

        public void Start()
        {
            // Must run before Diagnose, because its first call creates and starts the stopwatch
            // that errorsInInterval reads.
            long lastError = MilliSecondsSinceLastError();
            long sameError = MilliSecondsSinceSameError();
            // Stored only after both timings have been read, so MilliSecondsSinceSameError sees
            // the previous occurrence of this message, or gives -1 if there is none.
            errorList[ExceptionSignature(exception)] = DateTime.Now;

            Diagnose(exception);
            // Blocks the caller, polling once a second; only Continue ends this wait.
            while (paused)
            {
                Thread.Sleep(1000);
            }

            // After Stop the diagnosis is still computed, but no event is sent.
            if (!stopped)
            SendStatusEvent(new StateEventArgs(){state = StateEvent.Diagnosed, stateDetails = diagnosis});
        }

        protected void Diagnose(Exception e)
        {
            if (MessageBusError(e))
            {
                diagnosis = Diagnostic.MessageBusUnavailable;
            }
            else if (DatabaseError(e))
            {
                diagnosis = Diagnostic.DatabaseError;
            }
            else if(errorsInInterval() < 100)
            {
                diagnosis = Diagnostic.Unknown;
            }
            else
            {
                logger.Fatal("Fatal error occured", exception);
                diagnosis = Diagnostic.FatalForUnknownReasons;
            }
        }

        /// <summary>
        /// Counts this error and the others since the window opened; the count starts again once
        /// the window is older than 10 minutes, as in the Controller.
        /// </summary>
        private int errorsInInterval()
        {
            // Example: with counter at 99 and a window younger than ten minutes, this returns 100
            // and Diagnose reports fatal. Once the window is older, the stopwatch restarts and
            // this error counts as 1.
            if (stopwatch.Elapsed > TimeSpan.FromMinutes(10))
            {
                stopwatch.Restart();
                counter = 0;
            }
            return ++counter;
        }

        private bool DatabaseError(Exception e)
        {
            return false;
        }

        private static bool MessageBusError(Exception e)
        {
            return e is OperationInterruptedException ||
                    e is BrokerUnreachableException ||
                    e is AlreadyClosedException;
        }

        private long MilliSecondsSinceSameError()
        {
            // Keyed by message text, matching ExceptionSignature; -1 means this message was not
            // seen before.
            if (!errorList.ContainsKey(exception.Message)) return -1;
            return (long)DateTime.Now.Subtract(errorList[exception.Message]).TotalMilliseconds;
        }

        /// <summary>
        /// The first call starts the stopwatch and returns -1. Later calls return milliseconds
        /// since that first call, or since errorsInInterval last opened a new window.
        /// </summary>
        private long MilliSecondsSinceLastError()
        {
            if (stopwatch == null)
            {
                stopwatch = new Stopwatch();
                stopwatch.Start();
                return -1;
            }

            return stopwatch.ElapsedMilliseconds;
        }

        public void Stop()
        {
            stopped = true;
        }
        public void Pause()
        {
            paused = true;
        }
        public void Continue()
        {
            paused = false;
        }

        public void Dispose(){}
    }
}
