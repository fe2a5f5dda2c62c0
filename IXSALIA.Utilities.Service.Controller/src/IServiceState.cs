/*
 * Disposable state object exposing the lifecycle commands Start, Stop, Pause and Continue.
 */
using System;

namespace IXSALIA.Utilities.Service.Controller
{
    public interface IServiceState : IDisposable
    {
        void Start();
        void Stop();
        void Pause();
        void Continue();
    }
}
