/*
 * Implements IServiceController without real service work: every command writes a console line and
 * then raises StatusChanged with a fixed status. No state is kept, so commands can be called in
 * any order or repeated, and the exceptions passed to Interpret and Recover are not examined.
 */
using System;

namespace IXSALIA.Utilities.Service.Controller
{
    public class NullServiceController : IServiceController
    {
        public event EventHandler<EventArgs<ServiceStatus>> StatusChanged;
		
		/// <summary>
		/// Uses this instance as sender; with no subscribers the event is null and nothing is
		/// raised.
		/// </summary>
		void	SendStatusEvent(ServiceStatus status)
		{
            EventArgs<ServiceStatus> args = new EventArgs<ServiceStatus>(status);		
			if(StatusChanged != null)	StatusChanged(this, args);
		}

        #region IServiceController Members

        public void Start()
        {
            Console.WriteLine("service started");
            SendStatusEvent(ServiceStatus.InProgress);
        }

        public void Stop()
        {
            Console.WriteLine("service stopped");
            SendStatusEvent(ServiceStatus.Stopped);
        }

        public void Pause()
        {
            Console.WriteLine("service paused");
            SendStatusEvent(ServiceStatus.Paused);
        }

        public void Continue()
        {
            Console.WriteLine("service continued");
            // Reports the same InProgress status as Start, so subscribers cannot tell a resume
            // from a fresh start.
            SendStatusEvent(ServiceStatus.InProgress);
        }

        public void Interpret(Exception ex)
        {
            Console.WriteLine("exception diagnostic phase initiated");
            SendStatusEvent(ServiceStatus.Disabled);
        }

        public void Recover(Exception ex)
        {
            Console.WriteLine("exception recovery mode initiated");
            SendStatusEvent(ServiceStatus.Recovering);
        }

        #endregion
    }
}
