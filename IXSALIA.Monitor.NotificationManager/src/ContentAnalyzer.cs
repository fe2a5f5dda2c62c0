/*
 * Classifies text by testing it against three case-insensitive regular expressions built once in
 * the constructor. Analyze starts from Ok and ORs in Blocked for card terms or fourteen digits,
 * and InternalUseOnly for report, social-security, digit-group, stacktrace or exception matches,
 * so one result can carry both flags.
 */
namespace IXSALIA.Monitor.NotificationManager
{
    using System.Text.RegularExpressions;

    public interface IContentAnalyzer
    {
        ContentFlag Analyze(string content);
    }

    public class ContentAnalyzer : IContentAnalyzer
    {
        private Regex BlockedWords;
        private Regex IUOWords;
        private Regex ApplicationData;

        public ContentAnalyzer()
        {
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            // The pattern is unanchored, so any fourteen-digit run inside a longer number also
            // matches.
            string blockedWords = "(credit\\s+card|creditcard|\\d{14})";
            string iuoWords = "(report|social\\s+security\\s+number|ss#|\\d{3}\\s+\\d{2}\\s+\\d{3})";
            string appWords = "(stacktrace|exception)";
            BlockedWords = new Regex(blockedWords, options);
            IUOWords = new Regex(iuoWords, options);
            ApplicationData = new Regex(appWords, options);
        }

        public ContentFlag Analyze(string content)
        {
            ContentFlag flags = ContentFlag.Ok;
            if (BlockedWords.IsMatch(content))
                flags |= ContentFlag.Blocked;
            if (IUOWords.IsMatch(content))
                flags |= ContentFlag.InternalUseOnly;
            if (ApplicationData.IsMatch(content))
                flags |= ContentFlag.InternalUseOnly;

            return flags;
        }
    }

    [System.Flags]
    public enum ContentFlag
    {
        Ok = 0,
        InternalUseOnly = 1,
        Blocked = 2,
        /// <summary>
        /// These aliases reuse the three values, so they compare equal to them.
        /// </summary>
        Open = Ok,
        POLICY_NOTICE_OK = Ok,
        POLICY_NOTICE_INTERNAL_ONLY = InternalUseOnly,
        POLICY_NOTICE_BLOCKED = Blocked,
    }
}
