namespace IXSALIA.Utilities.Logging
{
    /// <summary>
    /// Logging type enumeration.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Values run from Debug as zero to Fatal as four.
        /// </summary>
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
