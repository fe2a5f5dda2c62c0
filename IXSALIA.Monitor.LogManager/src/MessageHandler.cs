/*
 * Takes log messages from a RabbitMQ channel and writes each one to the file logger picked by its
 * routing key. The level comes from a message header. The constructor loads the log4net XML
 * configuration, and Dispose shuts log4net down.
 */
using System;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Infrastructure.Gateway.Converter;

namespace IXSALIA.Monitor.LogManager
{
    public class MessageHandler :IMessageConsumer, IDisposable
    {
        private bool disposed;

        public MessageHandler()
        {
            log4net.Config.XmlConfigurator.Configure();
             disposed=false;
        }
        ~MessageHandler()
        {
            Dispose(false);
        }
        public void ConsumeMessage(Message message,RabbitMQ.Client.IModel channel,DeliveryHeader header)
        {
            string logContent = MessageToStringConverter.Convert(message);
            IXSALIA.Utilities.Logging.LogType level = (IXSALIA.Utilities.Logging.LogType)message.Properties.Headers[IXSALIA.Utilities.Logging.Converter.LogPropertiesStandards.LogLevelPropertyName];  
            // An empty or blank routing key falls back to a fixed logger name.
            string loggerName=String.IsNullOrWhiteSpace(message.RoutingKey) ? "noNameLog" : message.RoutingKey;
            log4net.ILog logger = Logger.Get(loggerName);
            write(level, logContent, logger);
            // The ack is reached only if converting, reading the level and writing all succeed.
            // Passing false acknowledges this delivery alone.
            channel.BasicAck(header.DeliveryTag,false);
        }

        protected void write(IXSALIA.Utilities.Logging.LogType level,string message,log4net.ILog logger) {

            // A level that matches no case writes nothing, yet the message is still acknowledged.
            switch(level)
            {
                case IXSALIA.Utilities.Logging.LogType.DEBUG:
                    logger.Debug(message);
                    break;
                case IXSALIA.Utilities.Logging.LogType.ERROR:
                    logger.Error(message);
                    break;
                case IXSALIA.Utilities.Logging.LogType.FATAL:
                    logger.Fatal(message);
                    break;
                case IXSALIA.Utilities.Logging.LogType.INFO:
                    logger.Info(message);
                    break;
                case IXSALIA.Utilities.Logging.LogType.WARN:
                    logger.Warn(message);
                    break;
            }


        }


        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            // The finalizer leaves log4net running: it serves the whole process.
            if(disposing && !disposed)
                log4net.LogManager.Shutdown();
            disposed=true;
        }

        #endregion        
    }
}
