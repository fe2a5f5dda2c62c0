/*
 * Contract for controlling a service: four lifecycle commands, two exception hooks, and a
 * StatusChanged event whose arguments carry a ServiceStatus.
 */
using System;

namespace IXSALIA.Utilities.Service.Controller
{
    public interface IServiceController
    {
        event EventHandler<EventArgs<ServiceStatus>> StatusChanged;

        void Start();
        void Stop();
        void Pause();
        void Continue();

        void Interpret(Exception ex);
        void Recover(Exception ex);
    }
}
