/*
 * Names the states a service can report in status events.
 */
namespace IXSALIA.Utilities.Service.Controller
{
    public enum ServiceStatus
    {
        /// <summary>
        /// As the first member, Paused has value 0 and is the default of an unset ServiceStatus.
        /// </summary>
        Paused,
        Stopped,
        InProgress,
        Disabled,
        Recovering,
        Initiated,
        Running,
        Started,
        Cleaning,
        Unknown,
        Initializing,
        Ready,
        Stopping,
        BusFailure,
        Busy,
        Active,
        Idle,
        Initialized
    }
}
