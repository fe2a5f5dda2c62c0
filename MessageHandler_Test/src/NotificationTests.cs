/*
 * Covers notifications from end to end and in parts. Notifier publishes on
 * "notificationPublisher"; the NotificationService process takes notifications from the queue and
 * reports each delivery on logQueue. Other tests call ExceptionManager, ContentAnalyzer,
 * MessageHandler and NotificationConverter directly, passing NullModel or RecordingModel as the
 * channel and RecordingLog as the log. MessageHandler's behaviour is switched with OnChange and
 * ServiceStatus values, and its results are read back from the log entries and the rejects it
 * records.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GatewayTests;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Infrastructure.Gateway.Stubs;
using IXSALIA.Monitor.NotificationManager;
using IXSALIA.Utilities;
using IXSALIA.Utilities.Logging;
using IXSALIA.Utilities.Notifications;
using IXSALIA.Utilities.Notifications.Converter;
using IXSALIA.Utilities.Service.Controller;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RabbitMQ.Client;

namespace MessageHandler_Test
{
    /// <summary>
    /// The notification pipeline: ExceptionManager and Notifier, the converter, the handler and the
    /// NotificationService against the local broker and SMTP server.
    /// </summary>
    [TestClass]
    public class NotificationTests
    {
        /// <summary>
        /// Builds a notification with a fixed sender and one To recipient; to can be changed so a
        /// test can address an outside domain.
        /// </summary>
        private static Notification Mail(string subject, string body, string to = "operations@example.com")
        {
            var notification = new Notification { From = new MailAddress("backend@example.com"), Subject = subject, Body = body };
            notification.To.Add(to);
            return notification;
        }

        [TestMethod]
        public void NotificationServiceMailsAPublishedNotification()
        {
            // The service takes the notification already waiting on its queue.
            using (var notifier = new Notifier("notificationPublisher"))
                notifier.Transmit(Mail("service test", "nothing much here"));
            // The notification is published before the service runs, so it is already waiting when
            // the service starts. Single fails the test if logQueue holds any entry besides the
            // one delivery report.
            Assert.IsTrue(TestBus.RunUntil("IXSALIA.Monitor.NotificationService", "IXSALIA.Monitor.NotificationService.exe", () => TestBus.Count("logQueue") > 0));
            StringAssert.Contains(TestBus.Text(TestBus.Drain("logQueue").Single()), "was successfully delivered");
        }

        [TestMethod]
        public void NotificationManagerServiceRunsUnderTheServiceHost()
        {
            using (var notifier = new Notifier("notificationPublisher"))
                notifier.Transmit(Mail("service host test", "nothing much here"));
            // The service is started as a service host with /service, the switch the installer
            // puts on its command line.
            Process service = TestBus.Start("IXSALIA.Monitor.NotificationService", "IXSALIA.Monitor.NotificationService.exe", "/service", true);
            try
            {
                Assert.IsTrue(TestBus.WaitFor(() => TestBus.Count("logQueue") > 0));
                StringAssert.Contains(TestBus.Text(TestBus.Drain("logQueue").Single()), "was successfully delivered");
                // Paused, the service holds a notification until it continues; the host takes the
                // signal on its own thread, so it gets a second first.
                TestBus.Signal(service, "USR1");
                Thread.Sleep(1000);
                using (var notifier = new Notifier("notificationPublisher"))
                    notifier.Transmit(Mail("paused service test", "nothing much here"));
                // The short wait has to run out with logQueue still empty, which shows the paused
                // service sent nothing.
                Assert.IsFalse(TestBus.WaitFor(() => TestBus.Count("logQueue") > 0, 5));
                // The test expects USR1 to pause the service, USR2 to continue it and TERM to stop
                // it; after TERM the process has 20 seconds to exit.
                TestBus.Signal(service, "USR2");
                Assert.IsTrue(TestBus.WaitFor(() => TestBus.Count("logQueue") > 0));
                StringAssert.Contains(TestBus.Text(TestBus.Drain("logQueue").Single()), "was successfully delivered");
                TestBus.Signal(service, "TERM");
                Assert.IsTrue(service.WaitForExit(20000));
            }
            finally
            {
                // Runs even when an assertion above throws, so the service process does not
                // outlive the test.
                TestBus.Stop(service);
            }
        }

        [TestMethod]
        public void ExceptionManagerLogsAndNotifies()
        {
            var log = new RecordingLog();
            var exception = new Exception("order failed");
            // An entry in Exception.Data shows up in the logged text as "order: 42".
            exception.Data["order"] = 42;
            using (var notifier = new Notifier("notificationPublisher"))
                Assert.IsTrue(new ExceptionManager(log, notifier).ManageException(exception, LogType.Warning));
            Assert.AreEqual(LogType.Warning, log.Entries.Single().Key);
            StringAssert.StartsWith(log.Entries.Single().Value, "order failed" + Environment.NewLine + "Source: ");
            StringAssert.Contains(log.Entries.Single().Value, "order: 42");

            // The notification is read back from the raw queue entry by rebuilding a Message from
            // its properties and body, so the check also covers what the converter writes.
            Assert.IsTrue(TestBus.WaitFor(() => TestBus.Count("notificationQueue") > 0));
            BasicGetResult sent = TestBus.Drain("notificationQueue").Single();
            Notification notification = new NotificationConverter().ConvertMessageToObject(new Message { Properties = sent.BasicProperties, Body = sent.Body });
            Assert.AreEqual("order failed", notification.Subject);
            Assert.AreEqual("backend@example.com", notification.From.Address);
            Assert.AreEqual("operations@example.com", notification.To.Single().Address);
        }

        [TestMethod]
        public void ExceptionManagerSkipsNullAndReportsAFailingNotifier()
        {
            var log = new RecordingLog();
            // A null exception counts as handled: the result is true and nothing is logged.
            Assert.IsTrue(new ExceptionManager(log, new NullNotifier()).ManageException(null));
            Assert.AreEqual(0, log.Entries.Count);
            // A notifier that throws makes ManageException return false instead of passing the
            // exception on.
            Assert.IsFalse(new ExceptionManager(log, new FailingNotifier()).ManageException(new Exception("boom")));
        }

        [TestMethod]
        public void ContentAnalyzerFlagsEachKindOfContent()
        {
            var analyzer = new ContentAnalyzer();
            Assert.AreEqual(ContentFlag.Ok, analyzer.Analyze("nothing much here"));
            Assert.AreEqual(ContentFlag.InternalUseOnly, analyzer.Analyze("ss number 123 45 678"));
            Assert.AreEqual(ContentFlag.InternalUseOnly, analyzer.Analyze("an Exception was thrown"));
            // ContentFlag values combine as bits, so a single text can be both Blocked and
            // InternalUseOnly.
            Assert.AreEqual(ContentFlag.Blocked | ContentFlag.InternalUseOnly, analyzer.Analyze("creditcard report"));
        }

        [TestMethod]
        public void CheckCountsOutsideRecipientsInCopies()
        {
            // The To address is on one domain and the copy goes to another. A copy in CC alone or
            // in Bcc alone is enough to set InternalUseOnly.
            var handler = new MessageHandler("localhost", new NullLogger());
            Notification copied = Mail("report", "", "person@corporation.com");
            copied.CC.Add("other.person@competitor.com");
            Assert.AreEqual(ContentFlag.InternalUseOnly, handler.Check(copied));
            Notification hidden = Mail("report", "", "person@corporation.com");
            hidden.Bcc.Add("other.person@competitor.com");
            Assert.AreEqual(ContentFlag.InternalUseOnly, handler.Check(hidden));
        }

        [TestMethod]
        public void MissingSettingGivesItsDefault()
        {
            // A key that is not in the configuration returns the given default.
            Assert.AreEqual("NA", IXSALIA.Utilities.Common.UtilitiesHelper.GetConfigValue("missingSetting", "NA", false));
        }

        [TestMethod]
        public void HandlerRequeuesWhenStoppedSendsInTurnWhenReadyAndHoldsFlaggedMail()
        {
            var log = new RecordingLog();
            var handler = new MessageHandler("localhost", log);
            var converter = new NotificationConverter();
            // Only the stopped phase uses RecordingModel, because only there do the requeue
            // rejects need counting.
            var channel = new RecordingModel();
            // Stopped stays stopped: nothing is sent and each message goes back to the queue.
            handler.OnChange(this, new EventArgs<ServiceStatus>(ServiceStatus.Stopped));
            // While stopped, neither message is logged; each one is rejected with requeue, so
            // Requeued reaches 2.
            for (ulong tag = 1; tag <= 2; tag++)
                handler.ConsumeMessage(converter.ConvertObjectToMessage(new NullModel(), Mail("stopped", "nothing much here")), channel, new DeliveryHeader { DeliveryTag = tag });
            Assert.AreEqual(0, log.Entries.Count);
            Assert.AreEqual(2, channel.Requeued);

            // A message that follows another closely waits for the first send to complete.
            handler.OnChange(this, new EventArgs<ServiceStatus>(ServiceStatus.Ready));
            for (ulong tag = 3; tag <= 4; tag++)
                handler.ConsumeMessage(converter.ConvertObjectToMessage(new NullModel(), Mail("ready", "nothing much here")), new NullModel(), new DeliveryHeader { DeliveryTag = tag });
            // In Ready, each send is logged with its delivery tag, and the order 3 then 4 shows
            // the second send waits for the first.
            CollectionAssert.AreEqual(new[] { "the message 3 was successfully delivered", "the message 4 was successfully delivered" }, log.Entries.Select(entry => entry.Value).ToArray());

            // The last entry for the flagged mail is an Error. Its text must end with the flag
            // name, and the regex accepts either of the two names the test allows.
            handler.ConsumeMessage(converter.ConvertObjectToMessage(new NullModel(), Mail("flagged", "credit card 411121454632168", "buyer@competitor.com")), new NullModel(), new DeliveryHeader { DeliveryTag = 5 });
            KeyValuePair<LogType, string> heldBack = log.Entries.Last();
            Assert.AreEqual(LogType.Error, heldBack.Key);
            StringAssert.Matches(heldBack.Value, new System.Text.RegularExpressions.Regex("held back, its content is flagged (Blocked|POLICY_NOTICE_BLOCKED)$"));
        }

        [TestMethod]
        public void HandlerHoldsWhilePausedWithoutNesting()
        {
            var log = new RecordingLog();
            var handler = new MessageHandler("localhost", log);
            var converter = new NotificationConverter();
            // The loop runs once with a 1-second pause and once with a 3-second pause. Each time,
            // the send must still be blocked 200 ms after the pause length has passed, and it must
            // finish within 20 seconds once the status is Ready.
            foreach (int seconds in new[] { 1, 3 })
            {
                handler.OnChange(this, new EventArgs<ServiceStatus>(ServiceStatus.Paused));
                var consuming = Task.Run(() => handler.ConsumeMessage(converter.ConvertObjectToMessage(new NullModel(), Mail("paused", "nothing much here")), new NullModel(), new DeliveryHeader()));
                Assert.IsFalse(consuming.Wait(seconds * 1000 + 200));
                handler.OnChange(this, new EventArgs<ServiceStatus>(ServiceStatus.Ready));
                Assert.IsTrue(consuming.Wait(20000));
            }
            // The longer pause leaves the send no deeper in the stack.
            Assert.AreEqual(log.Frames[0], log.Frames[1]);
        }

        [TestMethod]
        public void ConverterRoundTripsTheMailFields()
        {
            Notification notification = Mail("round trip", "<b>body</b>");
            notification.CC.Add("copy@example.com");
            // A display name in a Bcc address checks that the full address text, and not only the
            // address, survives the JSON written by NotificationContractResolver.
            notification.Bcc.Add("\"Hidden Copy\" <hidden@example.com>");
            notification.IsBodyHtml = true;
            var converter = new NotificationConverter();
            // A complete round trip through the converter; each mail field it keeps is compared
            // afterwards.
            Notification back = converter.ConvertMessageToObject(converter.ConvertObjectToMessage(new NullModel(), notification));
            Assert.AreEqual(notification.From, back.From);
            Assert.AreEqual(notification.To.ToString(), back.To.ToString());
            Assert.AreEqual(notification.CC.ToString(), back.CC.ToString());
            Assert.AreEqual(notification.Bcc.ToString(), back.Bcc.ToString());
            Assert.AreEqual("round trip", back.Subject);
            Assert.AreEqual("<b>body</b>", back.Body);
            Assert.IsTrue(back.IsBodyHtml);
        }

        [TestMethod]
        public void ConverterRefusesWhatIsNotANotification()
        {
            var converter = new NotificationConverter();
            // A null Message and an empty Message both give ArgumentException.
            Assert.ThrowsException<ArgumentException>(() => converter.ConvertMessageToObject(null));
            Assert.ThrowsException<ArgumentException>(() => converter.ConvertMessageToObject(new Message()));
            var changes = new Action<IBasicProperties>[]
            {
                properties => properties.Headers["type"] = Encoding.UTF8.GetBytes("System.Net.Mail.MailMessage"),
                properties => properties.ContentEncoding = "utf-16",
                properties => properties.ContentType = "text/plain",
            };
            // Each change is applied to a newly converted message, so the only difference is the
            // one header or property under test, and each one must give FormatException.
            foreach (Action<IBasicProperties> change in changes)
            {
                Message message = converter.ConvertObjectToMessage(new NullModel(), Mail("refused", ""));
                change(message.Properties);
                Assert.ThrowsException<FormatException>(() => converter.ConvertMessageToObject(message));
            }
        }

        /// <summary>
        /// Entries go into a concurrent queue because the paused test consumes on a Task.Run
        /// thread; Entries returns a snapshot list. Frames holds the stack depth of each write,
        /// which the paused test compares between its two sends.
        /// </summary>
        private class RecordingLog : ILog
        {
            public readonly ConcurrentQueue<KeyValuePair<LogType, string>> Queue = new ConcurrentQueue<KeyValuePair<LogType, string>>();

            public List<KeyValuePair<LogType, string>> Entries
            {
                get { return Queue.ToList(); }
            }

            public readonly List<int> Frames = new List<int>();

            public void Write(string message, LogType level)
            {
                Frames.Add(new StackTrace().FrameCount);
                Queue.Enqueue(new KeyValuePair<LogType, string>(level, message));
            }
        }

        /// <summary>
        /// Re-implementing IModel in this class makes calls through IModel reach this BasicReject,
        /// which hides NullModel's version. Requeued counts only rejects made with requeue set.
        /// </summary>
        private class RecordingModel : NullModel, IModel
        {
            public int Requeued;

            public new void BasicReject(ulong deliveryTag, bool requeue)
            {
                if (requeue) Requeued++;
            }
        }

        /// <summary>
        /// Every Transmit throws, which gives the false result of ManageException.
        /// </summary>
        private class FailingNotifier : INotify
        {
            public void Transmit(Notification message)
            {
                throw new InvalidOperationException("the bus is down");
            }
        }
    }
}
