/*
 * Gives every state one static event. SendStatusEvent wraps a StateEventArgs and raises
 * StatusChanged with the sending state as sender, so a single subscription hears transitions from
 * all states.
 */
using System;
using IXSALIA.Utilities.Service.Controller;

namespace IXSALIA.Monitor.LogService.States
{
    public class ServiceStateBase
    {
        public static event EventHandler<IXSALIA.Utilities.Service.Controller.EventArgs<StateEventArgs>> StatusChanged;

        public void SendStatusEvent(StateEventArgs transitionEvent)
        {
            IXSALIA.Utilities.Service.Controller.EventArgs<StateEventArgs> eventArgs = new IXSALIA.Utilities.Service.Controller.EventArgs<StateEventArgs>(transitionEvent);

            if (StatusChanged != null)
            StatusChanged(this, eventArgs);
        }
    }

    public enum StateEvent
    {
        Started,
        Errored,
        Diagnosed,
        Recovered,
        Stopped
    }
}
