namespace IXSALIA.Infrastructure.Gateway.Converter
{
    using RabbitMQ.Client;
    using System.IO;
    using System.Text;

    public static class MessageToStringConverter
    {
        /// <summary>
        /// Convert a existing Message object to its original string object
        /// </summary>
        /// <param name="message">message object to convert</param>
        /// <returns>Original message text, or an empty string when the ContentType is not "text/plain"</returns>
        public static string Convert(Message message)
        {
            string returnValue = string.Empty;

            // Only "text/plain" messages are decoded; any other content type, including a null
            // one, gives back the empty string.
            if (message.Properties.ContentType==StringToMessageConverter.PLAIN_TEXT)
            {
                // A missing ContentEncoding falls back to UTF-8, the same default
                // StringToMessageConverter writes; an unknown encoding name makes GetEncoding
                // throw.
                Encoding enc = Encoding.GetEncoding(message.Properties.ContentEncoding ?? StringToMessageConverter._defaultCharSet);

                MemoryStream stream = new MemoryStream(message.Body);

                // Byte order mark detection is off, so the text is read with the encoding named by
                // the message.
                StreamReader reader = new StreamReader(stream, enc, false);

                returnValue= reader.ReadToEnd();
            }

            return returnValue;
        }
    }
}
