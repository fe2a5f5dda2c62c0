/*
 * Moves order messages between the gateway layer and the message bus in both directions. As a
 * converter, it builds outgoing messages through the base class and then sets a fixed routing key
 * on each. As a consumer, it decodes each delivered plain-text body, waits for the configured
 * delay and then acknowledges the delivery. If handling fails, the exception goes to the exception
 * manager and the delivery is rejected with requeue. The same SleepTime setting also paces the
 * publisher loop in Program.
 */
using RabbitMQ.Client;
using System;
using System.IO;
using System.Text;
using System.Configuration;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Infrastructure.Gateway.Converter;
using IXSALIA.Utilities;
using System.Xml;
using System.Threading;
using System.Xml.Serialization;

namespace MessageBusPublisher
{
    class MessageProcessor : StringToMessageConverter, IMessageConsumer
    {
        public IExceptionManager EM { get; set; }

        public MessageProcessor(IExceptionManager em)
        {
            this.EM = em;
        }
        public void ConsumeMessage(Message message, IModel channel, DeliveryHeader header)
        {
            // This is read outside the try block, but getSleepTime swallows its own errors, so it
            // cannot throw here.
            int sleepTime = getSleepTime();
            try
            {
                string xmlRecordString = ConvertFromMessageToString(message);
                XmlDocument xmldocOutput = new XmlDocument();

                Thread.Sleep(sleepTime);
                // Only this delivery is acknowledged (multiple is false), and only after the
                // delay, so the broker holds it unacked during the wait.
                channel.BasicAck(header.DeliveryTag, false);
            }
            catch (Exception e)
            {
                EM.ManageException(e);
                // Requeue is true, so the broker redelivers the message rather than discarding it.
                channel.BasicReject(header.DeliveryTag, true);
            }
        }

        public static int getSleepTime()
        {
            // The default is 1000 ms. A missing key keeps it, and so does a value Convert.ToInt32
            // cannot parse, such as "1.5", because that throws inside the try before the
            // assignment.
            int sleepTime = 1000;
            try
            {
                string configuredSleepTime = ConfigurationManager.AppSettings["SleepTime"];
                if (configuredSleepTime != null)
                    sleepTime = Convert.ToInt32(configuredSleepTime);
            }
            catch
            {
            }
            return sleepTime;
        }

        public override Message ConvertObjectToMessage(IModel channel, object packetToSend)
        {
            Message message = base.ConvertObjectToMessage(channel, packetToSend);
            message.RoutingKey = "order.uk.GAP";
            return message;
        }

        public string ConvertFromMessageToString(Message message)
        {
            string postBackData = string.Empty;
            // A body with any other content type yields an empty string instead of an error.
            if (message.Properties.ContentType == PLAIN_TEXT)
            {
                // Uses the base class charset when the message names no encoding, and
                // byte-order-mark detection is off, so the chosen encoding decides how the bytes
                // are read.
                Encoding TextEncoding = System.Text.Encoding.GetEncoding(message.Properties.ContentEncoding ?? _defaultCharSet);
                MemoryStream ms = new MemoryStream(message.Body);
                StreamReader sr = new StreamReader(ms, TextEncoding, false);
                postBackData = sr.ReadToEnd();
            }

            return postBackData;
        }
    }
}
