using System;
using RabbitMQ.Client;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Infrastructure.Gateway.Converter;
using IXSALIA.Utilities.Common;

namespace IXSALIA.Utilities.Logging.Converter
{
    /// <summary>
    /// Converts logging string to AMQP message.
    /// </summary>
    public class LogToMessageConverter : StringToMessageConverter
    {
        /// <summary>
        /// Gets or sets the log level.
        /// </summary>
        public LogType LogLevel
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogToMessageConverter"/> class.
        /// </summary>
        /// <param name="level">The level.</param>
        public LogToMessageConverter(LogType level)
        {
            // Every message this converter produces carries this level until it is changed.
            this.LogLevel = level;
        }

        public override Message ConvertObjectToMessage(IModel channel, object packetToSend)
        {
            var message = base.ConvertObjectToMessage(channel, packetToSend);

            // The level is sent as its enum number, so reordering LogType changes what consumers
            // read. Add throws if the base message already has this header.
            message.Properties.Headers.Add(LogPropertiesStandards.LogLevelPropertyName, (int)LogLevel);
            // Routing by the sending program's name lets consumers bind per program.
            message.RoutingKey = UtilitiesHelper.GetMyProgramFullName();
            return message;
        }
    }
}
