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
        Fatal,

        /// <summary>
        /// Other names the callers use for the same five levels.
        /// </summary>
        DEBUG = Debug,
        INFO = Information,
        Info = Information,
        WARN = Warning,
        ERROR = Error,
        FAIL = Error,
        FATAL = Fatal,
        FatalError = Fatal
    }
}
