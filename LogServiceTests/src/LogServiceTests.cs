/*
 * Tests for the log service: some start the service and the integration-test processes through
 * TestBus and poll the log files under /tmp/IXSALIA, while others drive RunningState,
 * DiagnosticState, RecoveryState, Controller and MessageHandler directly in this process. Before
 * each test, ListenToStates empties the static StatusChanged event of ServiceStateBase and records
 * every state event into events, so order assertions see only that test's events. FailingFactory
 * takes the gateway's place and records the stack depth of each receiver request, so a test can
 * check that later retries are no deeper than earlier ones. ExposedController opens Controller's
 * protected logger, status, timer and Diagnose to the tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GatewayTests;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Infrastructure.Gateway.Stubs;
using IXSALIA.Monitor.LogManager;
using IXSALIA.Monitor.LogService;
using IXSALIA.Monitor.LogService.States;
using IXSALIA.Utilities.Service.Controller;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RabbitMQ.Client.Exceptions;

namespace LogServiceTests
{
    [TestClass]
    public class LogServiceTests
    {
        /// <summary>
        /// State events reported since the current test began, in arrival order; rebuilt by
        /// ListenToStates before every test.
        /// </summary>
        private List<StateEventArgs> events;

        /// <summary>
        /// The static handler list outlives a test, so it is reset through reflection by setting
        /// the private field to null. The field is found by its name "StatusChanged"; if that name
        /// stopped matching, GetField would return null and the SetValue call would throw
        /// NullReferenceException.
        /// </summary>
        [TestInitialize]
        public void ListenToStates()
        {
            // The states report on one static event: begin each test with no other listener.
            typeof(ServiceStateBase).GetField("StatusChanged", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            events = new List<StateEventArgs>();
            ServiceStateBase.StatusChanged += (sender, e) => events.Add(e.EventData);
        }

        /// <summary>
        /// Returns "" for a file that does not exist yet, so polling before the service creates its
        /// log just sees no match. FileShare.ReadWrite lets the file be opened while the logger
        /// still holds it open for writing.
        /// </summary>
        private static string Read(string path)
        {
            if (!File.Exists(path)) return "";
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Counts the lines that contain text; a '\r' left on a line by the split does not matter
        /// because Contains is used. For "a x\nb\nc x" and "x" the result is 2.
        /// </summary>
        private static int Lines(string path, string text)
        {
            return Read(path).Split('\n').Count(line => line.Contains(text));
        }

        [TestMethod]
        public void LogServiceWritesTheIntegrationTestEntries()
        {
            const string file = "/tmp/IXSALIA/Logs/Utilities/Integration/Test.log";
            // The count taken before the processes start lets the test pass on a log file that
            // still holds entries from earlier runs; it needs two new matching lines on top of
            // that count.
            int before = Lines(file, "INFO  test message");
            // The service starts before the process that produces entries. In the finally block
            // they are stopped in the reverse order.
            Process service = TestBus.Start("IXSALIA.Monitor.LogService", "IXSALIA.Monitor.LogService.exe");
            Process test = TestBus.Start("Utilities.Integration.Test", "Utilities.Integration.Test.exe");
            try
            {
                Assert.IsTrue(TestBus.WaitFor(() => Lines(file, "INFO  test message") >= before + 2));
            }
            finally
            {
                TestBus.Stop(test);
                TestBus.Stop(service);
            }
        }

        [TestMethod]
        public void IntegrationTestLogsAtInformationEachSecond()
        {
            // Every drained entry is checked: its routing key is the sending program's name and
            // LogLevel 1 is the level that MessageHandlerWritesAtTheEntrysLevel shows being
            // written as INFO.
            Assert.IsTrue(TestBus.RunUntil("Utilities.Integration.Test", "Utilities.Integration.Test.exe", () => TestBus.Count("logQueue") >= 2));
            foreach (var entry in TestBus.Drain("logQueue"))
            {
                Assert.AreEqual("test message", TestBus.Text(entry));
                Assert.AreEqual("Utilities.Integration.Test", entry.RoutingKey);
                Assert.AreEqual(1, entry.BasicProperties.Headers["LogLevel"]);
            }
        }

        [TestMethod]
        public void LogManagerServiceRunsUnderTheServiceHost()
        {
            // The /service switch is the one the installer adds to the service's command line, so
            // the executable runs under the service host here.
            Process service = TestBus.Start("IXSALIA.Monitor.LogService", "IXSALIA.Monitor.LogService.exe", "/service", true);
            try
            {
                // The Guid makes the text unique, so a line left by an earlier run cannot satisfy
                // the wait.
                string text = "service entry " + Guid.NewGuid();
                // LogLevel 3 is written as ERROR, matching the 0 to 4 order DEBUG, INFO, WARN,
                // ERROR, FATAL checked in MessageHandlerWritesAtTheEntrysLevel.
                TestBus.Publish("logs", "Tests.Service", text, properties => properties.Headers = new Dictionary<string, object> { { "LogLevel", 3 } });
                Assert.IsTrue(TestBus.WaitFor(() => Read("/tmp/IXSALIA/Logs/Tests/Service.log").Contains("ERROR " + text)));
                Assert.IsTrue(TestBus.PauseContinueAndStop(service));
            }
            finally
            {
                // Runs even when an assertion above throws, so the service process does not
                // outlive the test.
                TestBus.Stop(service);
            }
        }

        [TestMethod]
        public void RunningStateReceivesAgainAfterPauseAndContinue()
        {
            // The state is driven without a controller. The entry is published only after
            // Continue, so its appearance in the log shows the receiver takes messages again after
            // a pause.
            var state = new RunningState();
            try
            {
                state.Start();
                state.Pause();
                state.Continue();
                string text = "after continue " + Guid.NewGuid();
                TestBus.Publish("logs", "Tests.Running", text, properties => properties.Headers = new Dictionary<string, object> { { "LogLevel", 1 } });
                Assert.IsTrue(TestBus.WaitFor(() => Read(@"/tmp/IXSALIA/Tests\Tests\Running.log").Contains("INFO  " + text)));
            }
            finally
            {
                state.Dispose();
            }
        }

        [TestMethod]
        public void AnAbandonedRunningStateLeavesLoggingOn()
        {
            // The logger is taken before the state is dropped. The collection and the wait for
            // finalizers give any finalizer of the dropped RunningState the chance to run before
            // the entry is written, and the entry must still reach the file.
            log4net.ILog log = Logger.Get("Tests.Abandoned");
            Abandon();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            string text = Guid.NewGuid().ToString();
            log.Info(text);
            StringAssert.Contains(Read(@"/tmp/IXSALIA/Tests\Tests\Abandoned.log"), text);
        }

        /// <summary>
        /// NoInlining keeps the new RunningState inside this frame, so no local of the calling test
        /// still refers to it when GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Abandon()
        {
            new RunningState();
        }

        [TestMethod]
        public void StateControllerRecoversFromAnError()
        {
            // The factory throws on its first two receiver requests and returns null on the third,
            // so three calls mean two recoveries.
            var factory = new FailingFactory(new InvalidOperationException("the bus refused the receiver"), 2);
            new ServiceStateController(factory).Start();
            Assert.IsTrue(TestBus.WaitFor(() => factory.Calls == 3));
            // Each failed attempt reports Started, Errored, Diagnosed and Recovered. Two failures
            // followed by a successful start give nine events, and events[2] is the first
            // Diagnosed, whose detail is Unknown because InvalidOperationException is not a bus
            // error.
            StateEvent[] attempt = { StateEvent.Started, StateEvent.Errored, StateEvent.Diagnosed, StateEvent.Recovered };
            CollectionAssert.AreEqual(attempt.Concat(attempt).Concat(new[] { StateEvent.Started }).ToArray(), events.Select(e => e.state).ToArray());
            Assert.AreEqual(Diagnostic.Unknown, events[2].stateDetails);
            // A retry does not nest inside the one before.
            Assert.AreEqual(factory.Frames[1], factory.Frames[2]);
        }

        [TestMethod]
        public void MessageHandlerWritesAtTheEntrysLevel()
        {
            string text = Guid.NewGuid().ToString();
            var handler = new MessageHandler();
            // Levels 0 through 4 are each written once with the same unique text and routing key.
            for (int level = 0; level < 5; level++)
            {
                var message = new IXSALIA.Infrastructure.Gateway.Converter.StringToMessageConverter().ConvertObjectToMessage(new NullModel(), text);
                message.Properties.Headers["LogLevel"] = level;
                message.RoutingKey = "Tests.Levels";
                handler.ConsumeMessage(message, new NullModel(), new DeliveryHeader());
            }
            // The fourth space-separated field of each matching line is taken as the level name,
            // and the names must come out in the order they were sent.
            string[] written = Read(@"/tmp/IXSALIA/Tests\Tests\Levels.log").Split('\n').Where(line => line.Contains(text)).Select(line => line.Split(' ')[3]).ToArray();
            CollectionAssert.AreEqual(new[] { "DEBUG", "INFO", "WARN", "ERROR", "FATAL" }, written);
        }

        [TestMethod]
        public void ControllerDiagnosesBusErrorsAndCountsTheOthers()
        {
            // ExposedController starts in Cleaning with its own logger, so Diagnose can be called
            // without running the service.
            var controller = new ExposedController();
            Assert.AreEqual("MessageBusUnavailable", controller.Diagnosis(new AlreadyClosedException(null)));
            // The first 100 generic exceptions diagnose as Unknown and the 101st is fatal. The bus
            // error before them does not count toward the hundred.
            for (int i = 0; i < 100; i++)
                Assert.AreEqual("Unknown", controller.Diagnosis(new Exception("boom")));
            Assert.AreEqual("FatalForUnknownReasons", controller.Diagnosis(new Exception("boom")));
            // Once the window is older than 10 minutes the count starts again.
            typeof(Stopwatch).GetField("elapsed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller.Timer, TimeSpan.FromMinutes(11).Ticks);
            // The Stopwatch's private elapsed field is set through reflection to 11 minutes in
            // ticks, which moves the window past its limit without waiting.
            Assert.AreEqual("Unknown", controller.Diagnosis(new Exception("boom")));
        }

        [TestMethod]
        public void ControllerRetriesABusErrorOnAFreshStack()
        {
            // A broker outage goes through Controller's retry path instead of
            // ServiceStateController's. As before, three calls mean two retries.
            var factory = new FailingFactory(new BrokerUnreachableException(null), 2);
            new Controller(factory).Start();
            Assert.IsTrue(TestBus.WaitFor(() => factory.Calls == 3));
            // A long outage does not nest one retry inside another.
            Assert.AreEqual(factory.Frames[1], factory.Frames[2]);
        }

        [TestMethod]
        public void ControllerOnlyLogsWhileCleaning()
        {
            var controller = new ExposedController();
            var statuses = new List<ServiceStatus>();
            controller.StatusChanged += (sender, e) => statuses.Add(e.EventData);
            // While the status is Cleaning, Interpret must not raise StatusChanged.
            controller.Interpret(new Exception("boom"));
            Assert.AreEqual(0, statuses.Count);
        }

        [TestMethod]
        public void DiagnosticStateTurnsFatalAtTheHundredthError()
        {
            var state = new DiagnosticState();
            // One bus error comes first, followed by 100 generic errors. Only the generic ones
            // count: 99 of them report Unknown and the hundredth reports FatalForUnknownReasons.
            state.SetException(new BrokerUnreachableException(null));
            state.Start();
            for (int i = 0; i < 100; i++)
            {
                state.SetException(new Exception("boom"));
                state.Start();
            }
            List<object> details = events.Select(e => e.stateDetails).ToList();
            Assert.AreEqual(Diagnostic.MessageBusUnavailable, details[0]);
            Assert.AreEqual(99, details.Count(detail => Diagnostic.Unknown.Equals(detail)));
            Assert.AreEqual(Diagnostic.FatalForUnknownReasons, details.Last());
        }

        [TestMethod]
        public void RecoveryStateRecoversStopsWhenFatalAndResumesAfterPause()
        {
            // With a recoverable diagnosis, Start reports Recovered. Continue runs on a task with
            // a 5-second limit, so a Continue that blocks fails the test instead of hanging it.
            // The expected list shows that Continue reports Recovered again, Pause reports
            // nothing, and a fatal diagnosis makes Start report Stopped.
            var state = new RecoveryState { Diagnosis = Diagnostic.Unknown };
            state.Start();
            state.Pause();
            Assert.IsTrue(Task.Run(() => state.Continue()).Wait(5000));
            state.Diagnosis = Diagnostic.FatalForUnknownReasons;
            state.Start();
            CollectionAssert.AreEqual(new[] { StateEvent.Recovered, StateEvent.Recovered, StateEvent.Stopped }, events.Select(e => e.state).ToArray());
        }

        /// <summary>
        /// Sets the protected logger and status that Controller's Diagnose and Interpret use, and
        /// returns diagnoses as enum names so they can be compared as text.
        /// </summary>
        private class ExposedController : Controller
        {
            public ExposedController()
            {
                logger = log4net.LogManager.GetLogger("LogServiceTests");
                status = ServiceStatus.Cleaning;
            }

            public Stopwatch Timer
            {
                get { return processTimer; }
            }

            public string Diagnosis(Exception e)
            {
                return Diagnose(e).ToString();
            }
        }

        /// <summary>
        /// Throws the given exception on the first failures calls of GetAsyncReceiver and returns
        /// null after that. Frames holds the stack depth of each call, so equal entries show a
        /// retry that does not nest inside the one before it.
        /// </summary>
        private class FailingFactory : IGatewayFactory
        {
            public readonly List<int> Frames = new List<int>();
            private readonly Exception error;
            private readonly int failures;

            public FailingFactory(Exception error, int failures)
            {
                this.error = error;
                this.failures = failures;
            }

            public int Calls
            {
                get { return Frames.Count; }
            }

            /// <summary>
            /// The depth is recorded before the throw, so failed calls are counted too.
            /// </summary>
            public IAsyncConsumerProcessor GetAsyncReceiver(string ReceiverName, MessageConsumer handler)
            {
                Frames.Add(new StackTrace().FrameCount);
                if (Frames.Count <= failures) throw error;
                return null;
            }

            public IPublisher GetPublisher(string PublisherName, ConvertToMessage converter)
            {
                return null;
            }

            public void Dispose()
            {
            }
        }
    }
}
