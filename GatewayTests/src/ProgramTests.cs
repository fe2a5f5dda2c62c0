/*
 * End-to-end tests that run the built sample programs under mono against a broker on localhost,
 * looking at queues only through TestBus. The assembly initializer declares the configured
 * topology once, before any test publishes. Each test publishes its input, starts or runs a
 * program, then polls queue counts until the program has finished its work. Afterwards the test
 * drains the queues it checks, which leaves them empty for the next test. One test instead hosts
 * the receiver in process, pairing a GatewayFactory with a RecordingExceptionManager that counts
 * the failures it is told about.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Utilities;
using IXSALIA.Utilities.Logging;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RabbitMQ.Client;

namespace GatewayTests
{
    /// <summary>
    /// The gateway programs against the local broker; each test takes what it left on the queues.
    /// </summary>
    [TestClass]
    public class ProgramTests
    {
        /// <summary>
        /// AssemblyInitialize runs once, before any test in this assembly, so every program finds
        /// its queues and bindings already declared.
        /// </summary>
        [AssemblyInitialize]
        public static void DeclareTopology(TestContext context)
        {
            // The factory declares the exchanges, queues and bindings of this project's configuration.
            new GatewayFactory().Dispose();
        }

        [TestMethod]
        public void SimpleAsyncReceiverAcksEachTextMessage()
        {
            // Goes to the orders exchange with key order.test; the test relies on the configured
            // binding to route both messages to orderQueue.
            TestBus.Publish("orders", "order.test", "first");
            TestBus.Publish("orders", "order.test", "second");
            var receiver = TestBus.Start("SimpleAsyncReceiver", "SimpleAsyncReceiver.exe");
            try
            {
                // WaitFor polls every 200 ms for up to 20 seconds. The queue's message count
                // covers only ready messages, so it reaches zero as soon as both are delivered.
                Assert.IsTrue(TestBus.WaitFor(() => TestBus.Count("orderQueue") == 0));
                // Gives the receiver time to ack what it was handed before it is killed.
                Thread.Sleep(500);
            }
            finally
            {
                // Kills the receiver if it is still running, then waits for it to exit.
                TestBus.Stop(receiver);
            }
            // A message left unacked would go back to the queue once the receiver is gone.
            Thread.Sleep(500);
            Assert.AreEqual(0u, TestBus.Count("orderQueue"));
        }

        [TestMethod]
        public void HelloWorldPublishesLogsAndReportsEachPass()
        {
            // Runs the program until its first notification arrives, then stops it; a false result
            // means no notification came within the wait.
            Assert.IsTrue(TestBus.RunUntil("HelloWorld_SampleApp", "HelloWorld_SampleApp.exe", () => TestBus.Count("notificationQueue") > 0));
            // First throws if the program put nothing on orderQueue.
            BasicGetResult order = TestBus.Drain("orderQueue").First();
            Assert.AreEqual("Hello world", TestBus.Text(order));
            Assert.AreEqual("text/plain", order.BasicProperties.ContentType);
            Assert.AreEqual("utf-8", order.BasicProperties.ContentEncoding);
            // The routing key starts with an assembly-qualified name; only that prefix is checked.
            StringAssert.StartsWith(order.RoutingKey, "IXSALIA.Infrastructure.Gateway, Version=");
            // Each log entry carries the level of its own Write.
            List<LogType> levels = TestBus.Drain("logQueue").Select(log => (LogType)log.BasicProperties.Headers["LogLevel"]).ToList();
            CollectionAssert.Contains(levels, LogType.Debug);
            CollectionAssert.Contains(levels, LogType.Warning);
            // At least one notification was reported, matching the condition that ended the run.
            Assert.AreNotEqual(0, TestBus.Drain("notificationQueue").Count);
        }

        [TestMethod]
        public void MessageBusPublisherTransmitsTheDummyFile()
        {
            // The run ends as soon as the first order reaches orderQueue.
            Assert.IsTrue(TestBus.RunUntil("MessageBusPublisher", "MessageBusPublisher.exe", () => TestBus.Count("orderQueue") > 0));
            BasicGetResult order = TestBus.Drain("orderQueue").First();
            Assert.AreEqual("order.uk.GAP", order.RoutingKey);
            // The body has to equal the project's order.xml exactly once decoded as UTF-8.
            Assert.AreEqual(File.ReadAllText(Path.Combine(TestBus.Root, "MessageBusPublisher", "order.xml")), TestBus.Text(order));
        }

        [TestMethod]
        public void MessageBusPublisherReceiverAcksAndRequeuesWhatFails()
        {
            // Counts each failure the processor hands to the exception manager.
            var manager = new RecordingExceptionManager();
            TestBus.Publish("orders", "order.uk.GAP", "<order />");
            // Same order, but its charset cannot be decoded, so consuming it fails each time.
            TestBus.Publish("orders", "order.uk.GAP", "<order />", properties => properties.ContentEncoding = "no-such-charset");
            var factory = new GatewayFactory();
            // Task.Run lets the test keep going while GetAsyncReceiver is still setting up its
            // workers.
            var receiving = Task.Run(() => factory.GetAsyncReceiver("orderReceiver", new MessageBusPublisher.MessageProcessor(manager).ConsumeMessage));
            try
            {
                // The receiver is handed back while it consumes, and Stop ends its workers.
                Assert.IsTrue(receiving.Wait(5000));
                // The unreadable message comes back after each failure.
                Assert.IsTrue(TestBus.WaitFor(() => manager.Count > 1));
                // Stop has to leave orderQueue with no consumer, as the next line checks.
                receiving.Result.Stop();
                Assert.AreEqual(0u, TestBus.Consumers("orderQueue"));
            }
            finally
            {
                // Disposing in finally closes the factory's connections even when an assertion
                // above fails.
                factory.Dispose();
            }
            // Gives the broker time to requeue anything left unacked once the connections are
            // gone.
            Thread.Sleep(500);
            List<BasicGetResult> left = TestBus.Drain("orderQueue");
            // Only the undecodable message remains; the readable one was acked.
            Assert.AreEqual(1, left.Count);
            Assert.AreEqual("no-such-charset", left[0].BasicProperties.ContentEncoding);
        }

        [TestMethod]
        public void RabbitClientDrainsTheLogQueue()
        {
            // Three log entries go to the logs exchange with key Tests.RabbitClient.
            for (int i = 0; i < 3; i++)
                TestBus.Publish("logs", "Tests.RabbitClient", "entry " + i);
            string output = TestBus.Run("RabbitClient_Test", "RabbitClient_Test.exe");
            // Each of the three entries is acknowledged once.
            Assert.AreEqual(3, Regex.Matches(output, "acknowledged message").Count);
            StringAssert.Contains(output, "to process 3 messages");
            Assert.AreEqual(0u, TestBus.Count("logQueue"));
            // A second run finds logQueue empty and reports an average of 0 over 0 messages.
            StringAssert.Contains(TestBus.Run("RabbitClient_Test", "RabbitClient_Test.exe"), "It took an average of 0 milli seconds to process 0 messages");
        }

        private class RecordingExceptionManager : IExceptionManager
        {
            /// <summary>
            /// Incremented with Interlocked, so failures reported from concurrent consumer threads
            /// are not lost.
            /// </summary>
            public int Count;

            public bool ManageException(Exception ex)
            {
                // The one-argument overload forwards to the two-argument one with LogType.FAIL.
                return ManageException(ex, LogType.FAIL);
            }

            public bool ManageException(Exception ex, LogType loglevel)
            {
                Interlocked.Increment(ref Count);
                // Returns true for every exception.
                return true;
            }
        }
    }
}
