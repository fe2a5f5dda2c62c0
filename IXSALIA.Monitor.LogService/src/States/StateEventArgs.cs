using IXSALIA.Utilities.Service.Controller;

namespace IXSALIA.Monitor.LogService.States
{
    public class StateEventArgs
    {
        public StateEvent state {get;set;}
        /// <summary>
        /// DiagnosticState sets this only with Diagnosed. RecoveryState's Recovered and Stopped
        /// events leave it null.
        /// </summary>
        public object stateDetails {get;set;}
        /*
         * the state details can be:
         *      None (null)
         *      Diagnostic
         * */
    }
}
