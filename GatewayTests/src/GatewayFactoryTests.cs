/*
 * Checks that the gateway factory, the gateway manager, the string converters and the async
 * receiver refuse bad configuration and bad arguments. Bad configuration is tested in two ways.
 * Some checks run in process against this test host's own configuration. Others copy the built
 * SimpleAsyncReceiver into a temporary folder with a written configuration and read its standard
 * error. Converter and argument checks run on NullModel and NullConnection, so no broker is
 * needed. The manager example runs as a built program against the local broker through TestBus.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Infrastructure.Gateway.Converter;
using IXSALIA.Infrastructure.Gateway.Stubs;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Sample.Configuration.AMQP.Gateway;

namespace GatewayTests
{
    [TestClass]
    public class GatewayFactoryTests
    {
        /// <summary>
        /// Declares AMQPConnection/ConnectionSettings as a ConnectionSection, so that the second
        /// written configuration's AMQPConnection element is read as that section rather than as an
        /// undeclared element.
        /// </summary>
        private const string SectionType = "<configSections><sectionGroup name=\"AMQPConnection\"><section name=\"ConnectionSettings\" type=\"IXSALIA.Infrastructure.Gateway.Config.ConnectionSection, IXSALIA.Infrastructure.Gateway\" /></sectionGroup></configSections>";

        [TestMethod]
        public void UnknownNamesAreConfigurationErrors()
        {
            // The using block disposes the factory even when an assertion throws.
            using (var factory = new GatewayFactory())
            {
                // The method group becomes a ConvertToMessage delegate; the same converter serves
                // both publisher lookups.
                ConvertToMessage converter = new StringToMessageConverter().ConvertObjectToMessage;
                // Neither this publisher name nor the receiver name below appears in the host's
                // configuration, so each lookup has to fail as a configuration error.
                Assert.ThrowsException<ConfigurationErrorsException>(() => factory.GetPublisher("noSuchPublisher", converter));
                Assert.ThrowsException<ConfigurationErrorsException>(() => factory.GetAsyncReceiver("noSuchReceiver", (message, channel, header) => { }));
                // lostPublisher names a connection that the ConnectionList does not hold.
                Assert.ThrowsException<ConfigurationErrorsException>(() => factory.GetPublisher("lostPublisher", converter));
            }
        }

        [TestMethod]
        public void MissingSectionOrConnectionsAreConfigurationErrors()
        {
            // The first configuration has no gateway section at all. The second declares the
            // section but leaves its ConnectionList empty.
            string[] configurations =
            {
                "<configuration />",
                "<configuration>" + SectionType + "<AMQPConnection><ConnectionSettings><ConnectionList /></ConnectionSettings></AMQPConnection></configuration>",
            };
            // The directory of the built receiver, in the same build configuration as this test,
            // is the folder copied below.
            string build = Path.GetDirectoryName(TestBus.Program("SimpleAsyncReceiver", "SimpleAsyncReceiver.exe"));
            foreach (string configuration in configurations)
            {
                // A copy of the receiver program reads each configuration as its own file.
                string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(folder);
                // Copies every built file, so the copied executable finds its libraries next to
                // it.
                foreach (string file in Directory.GetFiles(build))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                // Written as SimpleAsyncReceiver.exe.config, the name the runtime reads as that
                // executable's configuration.
                File.WriteAllText(Path.Combine(folder, "SimpleAsyncReceiver.exe.config"), configuration);
                // Standard error is redirected so the test can read the exception the receiver
                // prints.
                var info = new ProcessStartInfo("mono", Path.Combine(folder, "SimpleAsyncReceiver.exe")) { UseShellExecute = false, RedirectStandardError = true };
                using (Process receiver = Process.Start(info))
                {
                    // Reads standard error to its end before WaitForExit, so the child cannot
                    // block on a full pipe while the test waits for it.
                    StringAssert.Contains(receiver.StandardError.ReadToEnd(), "System.Configuration.ConfigurationErrorsException");
                    receiver.WaitForExit();
                }
                Directory.Delete(folder, true);
            }
        }

        [TestMethod]
        public void StringConverterRefusesWhatItCannotSend()
        {
            var converter = new StringToMessageConverter();
            // With a real channel but an int body, the converter refuses the object as one it
            // cannot send.
            Assert.ThrowsException<ApplicationException>(() => converter.ConvertObjectToMessage(new NullModel(), 42));
            // Even with a string body, a null channel is refused.
            Assert.ThrowsException<ApplicationException>(() => converter.ConvertObjectToMessage(null, "text"));
        }

        [TestMethod]
        public void StringConvertersRoundTripTheirCharSetAndSkipOtherContent()
        {
            Message message = new StringToMessageConverter { CharSet = "utf-16" }.ConvertObjectToMessage(new NullModel(), "h\u00e9llo");
            Assert.AreEqual("utf-16", message.Properties.ContentEncoding);
            Assert.AreEqual(10, message.Body.Length);
            // The reverse converter decodes with the ContentEncoding stored on the message, so the
            // text comes back intact.
            Assert.AreEqual("h\u00e9llo", MessageToStringConverter.Convert(message));
            message.Properties.ContentType = "application/json";
            // Once the content type is no longer text, the reverse converter gives an empty string
            // instead of decoding the body.
            Assert.AreEqual("", MessageToStringConverter.Convert(message));
        }

        [TestMethod]
        public void AsyncReceiverChecksItsArguments()
        {
            MessageConsumer handler = (message, channel, header) => { };
            // Each call supplies exactly one bad argument: a null connection, a null handler, a
            // blank queue name, or zero threads.
            Assert.ThrowsException<ApplicationException>(() => new AsyncConsumerProcessor(null, 1, handler, "orderQueue"));
            Assert.ThrowsException<ApplicationException>(() => new AsyncConsumerProcessor(new NullConnection(), 1, null, "orderQueue"));
            Assert.ThrowsException<ApplicationException>(() => new AsyncConsumerProcessor(new NullConnection(), 1, handler, " "));
            Assert.ThrowsException<ApplicationException>(() => new AsyncConsumerProcessor(new NullConnection(), 0, handler, "orderQueue"));
        }

        [TestMethod]
        public void GatewayManagerExampleGetsBothTextsBack()
        {
            // Runs the example to its end and captures everything it printed.
            string output = TestBus.Run("Sample.Configuration.AMQP/Example", "Sample.Configuration.AMQP.Example.exe");
            // The example prints each text it received on a line of its own, ended with "\n".
            Assert.AreEqual("first sample text\nsecond sample text\n", output);
            // An empty sampleQueue shows the example consumed both texts it published.
            Assert.AreEqual(0u, TestBus.Count("sampleQueue"));
        }

        [TestMethod]
        public void GatewayManagerWithoutItsSectionIsAConfigurationError()
        {
            // This test host's AMQPConnection/ConnectionSettings is the factory's, not the manager's.
            Assert.ThrowsException<ConfigurationErrorsException>(() => new GatewayManager());
        }
    }
}
