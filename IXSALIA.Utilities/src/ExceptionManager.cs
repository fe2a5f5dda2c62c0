/*
 * Turns an exception into a text report, writes it through a logger and sends it as a notification
 * to recipients read from app settings. Both constructors set the logger and notifier, either
 * passed in or built with fixed names, and then call Initialize. Initialize reads the recipient
 * list and the sender from configuration and fails construction when either is missing.
 * ManageException formats the whole exception chain, logs it, addresses a Notification to every
 * configured recipient and hands it to the notifier, returning false if any step throws.
 */
using System;
using System.Linq;
using System.Text;
using IXSALIA.Utilities.Logging;
using IXSALIA.Utilities.Notifications;
using System.Configuration;
using System.Net.Mail;

namespace IXSALIA.Utilities
{
    /// <summary>
    /// This class mixes up the logging and the notification mechanisms
    /// 
    /// Since this is a bit different having ExceptionManager.Logger and ExceptionManager.Notifier we don't implement the interfaces.
    /// </summary>
    public class ExceptionManager : IExceptionManager
    {
        public ILog Logger { get; set; }
        public INotify Notifier { get; set; }

        public const string NotificationToEmail = "notificationToEmail";
        public const string NotificationFromEmail = "notificationFromEmail";
        public MailAddressCollection Emails { get; private set; }
        public MailAddress From { get; private set; }
        
        public ExceptionManager(ILog logger, INotify notifier)
        {
            Emails = new MailAddressCollection();

            this.Logger = logger;
            this.Notifier = notifier;
            this.Initialize();
        }

        public ExceptionManager()
        {
            this.Logger = new Logger("logExchange");
            this.Notifier = new Notifier("notificationExchange");
            this.Initialize();
        }

        protected void Initialize()
        {
            // Both keys must be non-blank, otherwise an ArgumentException is thrown before any
            // exception can be managed.
            if (String.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[NotificationToEmail])) throw new ArgumentException(String.Format("the key {0} app setting is required", NotificationToEmail));
            if (String.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[NotificationFromEmail])) throw new ArgumentException(String.Format("the key {0} app setting is required", NotificationFromEmail));

            Emails = new MailAddressCollection();
            // Recipients may be separated by commas or semicolons, so a value with two entries
            // joined by ';' yields two addresses; an empty entry, as from a trailing separator,
            // makes MailAddress throw.
            foreach (string addr in ConfigurationManager.AppSettings[NotificationToEmail].Split(',', ';'))
            {
                Emails.Add(new MailAddress(addr));
            }
            From = new MailAddress(ConfigurationManager.AppSettings[ExceptionManager.NotificationFromEmail]);
        }
        public bool ManageException(Exception ex)
        {
            return this.ManageException(ex, LogType.FAIL);
        }

        public bool ManageException(Exception ex, LogType loglevel)
        {
            // A null exception counts as handled: nothing is logged or sent and true is returned.
            if (ex == null) return true;

            // this is the exception with all its details
            try
            {
                String log = ExceptionToString(ex);
                this.Logger.Write(log, loglevel);

                // The subject is only the outermost message, while the body holds the full
                // formatted chain; the notification is disposed as soon as Transmit returns.
                using (Notification notif = new Notification { Body = log, Subject = ex.Message, From = this.From })
                {
                    foreach (MailAddress to in this.Emails)
                    {
                        notif.To.Add(to);
                    }

                    // FIRE AND FORGET!!
                    this.Notifier.Transmit(notif);
                }
            }
            catch
            {
                // Any failure in formatting, logging or sending surfaces only as false; if logging
                // throws, no notification is sent.
                return false;
            }

            return true;
        }

        protected string ExceptionToString(Exception ex)
        {
            if (ex == null) throw new ArgumentException("The parameter ex has to be passed to the method");

            // The report lists the message, Source, TargetSite and StackTrace, then a "data"
            // header and one "key: value" line per Data entry when there are any.
            StringBuilder exceptionString = new StringBuilder().AppendLine(ex.Message);
            exceptionString.AppendLine("Source: " + ex.Source);
            exceptionString.AppendLine("TargetSite: " + ex.TargetSite);
            exceptionString.AppendLine("StackTrace: " + ex.StackTrace);

            if (ex.Data.Count > 0) exceptionString.AppendLine("data");
            foreach (System.Collections.DictionaryEntry val in ex.Data)
            {
                exceptionString.AppendLine(string.Format("{0}: {1}", val.Key, val.Value));
            }

            // Recurses so each inner exception is appended as its own block, outermost first.
            if (ex.InnerException != null) exceptionString.Append(ExceptionToString(ex.InnerException));

            return exceptionString.ToString();
        }
    }
}
