/*
 * Runs as either a receiver or a transmitter, chosen by the Mode setting. As a receiver, it
 * registers MessageProcessor.ConsumeMessage with the gateway and blocks the main thread forever.
 * As a transmitter, it reads one file and republishes its text through a publisher whose converter
 * sets the routing key, pausing SleepTime between sends until a key is pressed. The gateway
 * factory is disposed when Main leaves its using block.
 */
using System;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Utilities;
using System.Configuration;
using System.IO;
using System.Threading;

namespace MessageBusPublisher
{
    class Program
    {
        private static volatile string mode;
        private static IExceptionManager EM;
        static void Main(string[] args)
        {
            EM = new ExceptionManager();
            using (GatewayFactory factory = new GatewayFactory())
            {
                mode = ConfigurationManager.AppSettings["Mode"];
                // A blank or missing Mode means transmitter. Because the switch lower-cases the
                // value, "Receiver" also selects the receiver, and any unknown value falls to the
                // publishing branch.
                mode = string.IsNullOrWhiteSpace(mode) ? "Transmitter" : mode;
                MessageProcessor processor = new MessageProcessor(EM);
                switch (mode.ToLower())
                {
                    case "receiver":
                        factory.GetAsyncReceiver("orderReceiver", processor.ConsumeMessage);
                        // The receiver consumes on its own threads until the program is ended.
                        Thread.Sleep(Timeout.Infinite);
                        break;
                    case "transmitter":
                    default:
                        Publish(factory);
                        break;
                }
            }
        }

        private static void Publish(GatewayFactory gf)
        {
            MessageProcessor processor = new MessageProcessor(EM);
            IPublisher publisher = gf.GetPublisher("orderPublisher", processor.ConvertObjectToMessage);
            // The DummyFile text is read once, so later edits to the file do not reach subsequent
            // sends.
            string file = GetFile();
            // A keypress is only checked between sends, so stopping can lag by one sleep plus one
            // publish.
            while (!Console.KeyAvailable)
            {
                Thread.Sleep(MessageProcessor.getSleepTime());
                publisher.Publish(file);
            }
        }

        private static string GetFile()
        {
            string fileName = ConfigurationManager.AppSettings["DummyFile"];
            FileInfo fi = new FileInfo(fileName);
            string fileData = string.Empty;
            using (StreamReader sr = fi.OpenText())
            {
                fileData = sr.ReadToEnd();
            }
            return fileData;
        }
    }
}
