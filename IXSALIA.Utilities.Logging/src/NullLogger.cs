namespace IXSALIA.Utilities.Logging
{
    /// <summary>
    /// A do nothing logger
    /// </summary>
    public class NullLogger : ILog
    {
        /// <summary>
        /// Accepts any message and level, including null, and drops them without throwing.
        /// </summary>
        public void Write(string message, LogType level)
        {
            //NOTHING
        }
    }
}
