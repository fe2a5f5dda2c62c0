namespace IXSALIA.Infrastructure.Gateway.Converter
{
    using System;
    using System.Collections.Generic;
    using RabbitMQ.Client;
    using System.Text;

    /// <summary>
    /// StringToMessageConverter is a simple string typed message pusblishing converter. This converter will push the text of the message using text/plain ContentType and UTF-8 endcoding as default.
	/// </summary>
	public class StringToMessageConverter : IConvertToMessage
    {
        /// <summary>
        /// ContentType for sending a Plain Text string
        /// </summary>
        public static readonly string PLAIN_TEXT = "text/plain";
        
        /// <summary>
        /// Character set UTF-8
        /// </summary>
        public const string _defaultCharSet = "utf-8";
        
        /// <summary>
        /// Character set (UTF-8, etc.)
        /// </summary>
        private string _charSet;

        /// <summary>
        /// Gets or sets the character set.
        /// </summary>
        public string CharSet
        {
            get => this._charSet;
            set => this._charSet = value;
        }
        
        /// <summary>
        /// Initializes a new instance of the StringToMessageConverter class.
        /// </summary>
        public StringToMessageConverter()
        {
            // CharSet can be replaced with any name Encoding.GetEncoding accepts; the same name
            // travels in ContentEncoding so MessageToStringConverter decodes with it.
            this.CharSet = _defaultCharSet;
        }

        /// <summary>
        /// Convert a packetToSend to a Message object
        /// </summary>
        /// <param name="channel">Valid AMPQ channel  usable to create a new Message object</param>
        /// <param name="packetToSend">message object, this object will be serialized using the properties of the converter</param>
        /// <returns>Message object</returns>
        public virtual Message ConvertObjectToMessage(IModel channel, Object packetToSend)
        {
            // Validate the parameters
            if (!(packetToSend is string))
            {
                // A null packetToSend also fails here, since null is not a string; this check runs
                // before the channel check.
                throw new ApplicationException("paketToSend has to be a string to convert to a Message using this converter");
            }

            if (channel == null)
            {
                throw new ApplicationException("The channel is null, a valid channel is required to create a message");
            }

            // Create the Properties and Body of the message
            IBasicProperties properties = channel.CreateBasicProperties();
            // Headers start as an empty table rather than null.
            properties.Headers = new Dictionary<string, object>();
            // An unknown CharSet throws here, at conversion time, not when the property is set.
            // With UTF-8, "héllo" becomes 6 bytes, because é takes 2.
            byte[] encodedText = Encoding.GetEncoding(this.CharSet).GetBytes((string)packetToSend);

            // Specify the Properties
            properties.ContentType = PLAIN_TEXT;
            // Writing the charset used for the body lets the receiving side decode it the same
            // way.
            properties.ContentEncoding = this.CharSet;

            // Return the new Message
            return
                new Message
                    {
                        Body = encodedText,
                        Properties = properties,
                        RoutingKey = string.Empty
                    };
        }
    }
}
