/*
 * Raises one process-wide status event: SendStatusEvent wraps a ServiceStatus in
 * EventArgs<ServiceStatus> and hands the caller's sender to subscribers.
 */
using System;

namespace IXSALIA.Utilities.Service.Controller
{
    public static class ControllerHelper
    {
        /// <summary>
        /// Declared as a plain EventHandler, so subscribers cast the args to
        /// EventArgs&lt;ServiceStatus&gt; to read EventData.
        /// </summary>
        public static event EventHandler StatusChanged;

        public static void SendStatusEvent(Object sender, ServiceStatus status)
        {
            EventArgs<ServiceStatus> args = new EventArgs<ServiceStatus>(status);	
            if(StatusChanged != null) StatusChanged(sender, args);
        }
    }
}
