namespace IXSALIA.Utilities.Logging
{
    /// <summary>
    /// Interface for logger.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Implementations decide how to treat each level.
        /// </summary>
        void Write(string message, LogType level);
    }
}
