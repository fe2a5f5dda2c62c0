using System;

namespace IXSALIA.Utilities.Logging.Converter
{
    /// <summary>
    /// Contains the headers standards for log messages
    /// </summary>
    public static class LogPropertiesStandards
    {
        /// <summary>
        /// The log level property name
        /// </summary>
        public const string LogLevelPropertyName = "LogLevel";
    }
}
