/*
 * Provides static helpers for getting the entry assembly's simple name, running the framework
 * installer over a type's assembly, reading app settings with a default that is written back to
 * the config file, and checking strings against a case-insensitive regular expression, where the
 * throwing check builds on the boolean one; it also declares a serializable exception type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;

namespace IXSALIA.Utilities.Common
{
    public static class UtilitiesHelper
    {
        public static string GetMyProgramFullName()
        {
            // Keeps only the text before the first comma of the full name, so a display name such
            // as "App, Culture=neutral, ..." yields "App".
            return System.Reflection.Assembly.GetEntryAssembly().FullName.Split(',')[0];

        }

        /// <summary>
        /// Builds the command-line style arguments that InstallHelper parses; the log file is named
        /// after the type's full name, and passing false appends "/u" so the same assembly is
        /// uninstalled instead.
        /// </summary>
        public static void Install(Type type, bool install)
        {
            var output = new List<string>();
            output.Add(string.Format("/logfile={0}.installLog.txt", type.FullName));
            output.Add("/LogToConsole=true");
            output.Add("/ShowCallStack=true");
            output.Add(type.Assembly.Location);
            if (!install)
                output.Add("/u");

            System.Configuration.Install.ManagedInstallerClass.InstallHelper(output.ToArray());
        }

        /// <summary>
        /// Returns the setting as stored when it is non-empty; otherwise it either throws or
        /// returns defaultValue, depending on throwExceptionIfNull.
        /// </summary>
        public static string GetConfigValue(string key, string defaultValue, bool throwExceptionIfNull)
        {
            string value = ConfigurationManager.AppSettings[key];

            if (string.IsNullOrEmpty(value))
            {
                // When the key is missing or empty, defaultValue is saved to the executable's
                // config file before any throw, so the file gains an editable entry even when this
                // call throws; otherwise defaultValue is returned.
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings.Add(key, defaultValue);
                config.Save(ConfigurationSaveMode.Modified);
                if (throwExceptionIfNull)
                {
                    throw new ConfigurationErrorsException(string.Format("couldn't read the configuration key.  Please add a value to config key {0} in your configuration file", key));
                }
                value = defaultValue;

            }
            return value;
        }

        /// <summary>
        /// Returns value unchanged when it matches, so calls can be chained into an assignment.
        /// </summary>
        public static string ValidateValue(string value, string pattern)
        {
            if (TryValidateValue(value, pattern))
                return value;
            else
                throw new System.FormatException(string.Format("The value {0} needs to conform to the pattern {1}", value, pattern));

        }
        public static bool TryValidateValue(string value, string pattern)
        {
            // Match succeeds on a match anywhere in value unless the pattern is anchored, so "\d"
            // accepts "a1b"; Singleline lets "." also match newlines.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.Match match = regex.Match(value);
            return match.Success;
        }
    }

    [Serializable]
    public class FakeException : Exception
    {
        public FakeException(string message) : base(message)
        {
        }

        public FakeException(string message, Exception exception) : base(message, exception)
        {

        }

        /// <summary>
        /// Serialization constructor, needed so the [Serializable] exception can be rebuilt from
        /// serialized data.
        /// </summary>
        public FakeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context)
        {
        }
    }
}
