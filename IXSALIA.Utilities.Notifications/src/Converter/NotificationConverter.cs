using System;
using System.Collections.Generic;
using System.Text;
using IXSALIA.Infrastructure.Gateway;
using RabbitMQ.Client;
using Newtonsoft.Json;
using System.IO;

namespace IXSALIA.Utilities.Notifications.Converter
{
    /// <summary>
    /// Defines the <see cref="NotificationConverter"/>.
    /// </summary>
    public class NotificationConverter : IConvertToMessage
    {
        public const string PLAIN_TEXT = "text/plain";
        public const string DEFAULT_CHAR_SET = "utf-8";
        public const string CONTENT_TYPE = "application/json";
        /// <summary>
        /// Gets or sets the char set.
        /// </summary>
        public string CharSet { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationConverter"/> class.
        /// </summary>
        public NotificationConverter()
        {
            // The default matches the only encoding ConvertMessageToObject accepts.
            this.CharSet = NotificationConverter.DEFAULT_CHAR_SET;
        }

        /// <summary>
        /// Converts the object to packet.
        /// </summary>
        /// <param name="channel">The <see cref="IModel"/> channel.</param>
        /// <param name="packetToSend">The object to send<see cref="object"/>.</param>
        /// <returns>The <see cref="Message"/>.</returns>
        public Message ConvertObjectToMessage(IModel channel, object packetToSend)
        {
            // Any other type throws InvalidCastException here.
            Notification notification = (Notification) packetToSend;
            if (channel == null)
                throw new ArgumentException("The channel is null, a valid channel is required to create a message");
            byte[] body = null;
            IBasicProperties properties = channel.CreateBasicProperties();
            string jsonNotification = JsonConvert.SerializeObject(notification, NotificationContractResolver.Settings);
            // CharSet must be an encoding name Encoding.GetEncoding recognises.
            body = Encoding.GetEncoding(this.CharSet).GetBytes(jsonNotification);
            properties.ContentType = NotificationConverter.CONTENT_TYPE;
            // Readers check this value, so a converter with another CharSet produces messages that
            // ConvertMessageToObject refuses.
            properties.ContentEncoding = this.CharSet;
            properties.Headers = new Dictionary<string, object>();
            //Adding the notification type
            properties.Headers.Add("type", notification.GetType().ToString());
            Message returnObject = new Message();
            returnObject.Body = body;
            returnObject.Properties = properties;
            returnObject.RoutingKey = string.Empty;
            return returnObject;
        }

        /// <summary>
        /// Converts the message to a notification.
        /// </summary>
        /// <param name="message">The message<see cref="Message"/>.</param>
        /// <returns>The <see cref="Notification"/>.</returns>
        public Notification ConvertMessageToObject(Message message)
        {
            if (message == null)
                throw new ArgumentException("The message passed to the converter is null");
            IBasicProperties properties = message.Properties;
            if (properties == null)
                throw new ArgumentException("Message properties are required to convert the message to a notification");
            // Only an exact "utf-8" encoding, a JSON content type and a type header naming
            // Notification itself are accepted; anything else throws FormatException. The broker
            // hands a string header back as its UTF-8 bytes.
            if (properties.ContentEncoding == NotificationConverter.DEFAULT_CHAR_SET
                && properties.ContentType == NotificationConverter.CONTENT_TYPE
                && (properties.Headers["type"] is byte[] type ? Encoding.UTF8.GetString(type) : properties.Headers["type"].ToString()) == typeof(Notification).ToString()
                )
            {
                return ConvertBytesToNotification(message.Body);
            }
            else throw new FormatException("Can't convert message to notification, the message contains an invalid serialized object");
        }

        public Notification ConvertBytesToNotification(byte[] value)
        {
            Notification returnedValue = null;
            using (MemoryStream ms = new MemoryStream(value))
            {
                Encoding charSet = Encoding.GetEncoding(this.CharSet);
                // False turns off byte-order-mark detection, so the body is decoded only with
                // CharSet.
                StreamReader sr = new StreamReader(ms, charSet, false);
                JsonTextReader reader = new JsonTextReader(sr);
                JsonSerializer serializer = JsonSerializer.Create(NotificationContractResolver.Settings);
                // A payload that is not a Notification yields null rather than throwing.
                returnedValue = serializer.Deserialize(reader, typeof(Notification)) as Notification;
            }
            return returnedValue;
        }
    }
}
