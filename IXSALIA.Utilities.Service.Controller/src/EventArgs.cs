/*
 * Generic event arguments carrying one value, set in the constructor and read-only afterwards
 * through EventData.
 */
using System;

namespace IXSALIA.Utilities.Service.Controller
{
    public class EventArgs<T> : EventArgs
    {
        public T EventData { get; private set; }
        
        public EventArgs(T eventData)
        {
            EventData = eventData;
        }
    }
}
