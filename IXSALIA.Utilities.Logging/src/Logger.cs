using System;
using System.Configuration;

using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Utilities.Logging.Converter;

namespace IXSALIA.Utilities.Logging
{
    public class Logger : ILog, IDisposable
    {
        private IGatewayFactory _gf;
        private string _publisherName;
        private bool disposed;
        public readonly string LOG_KEY_NAME = "logPublisherName";

        /// <summary>
        /// A default constructor that reads the .NET configuration file for the the name of the logPublisher.
        /// </summary>
        public Logger()
        {
            // A missing key yields null, which is rejected below along with an empty value.
            _publisherName = ConfigurationManager.AppSettings[LOG_KEY_NAME];
            if (!String.IsNullOrEmpty(_publisherName))
                Initialize();
            else
                throw new ApplicationException(
                    String.Format("The logging utility needs to know the endpoint name to send logs to, please enter it in either the app config with key '{0}' or pass the name in the constructor.",
                    LOG_KEY_NAME));
        }
        /// <summary>
        /// Takes an existing gateway object; the publisher's name comes from the configuration file.
        /// </summary>
        /// <param name="gateway"></param>
        public Logger(IGatewayFactory gateway)
        {
            _gf = gateway;
            _publisherName = ConfigurationManager.AppSettings[LOG_KEY_NAME];
        }
        ~Logger()
        {
            Dispose(false);
        }
        /// <summary>
        /// Creates the logging utility using the specified publsher name.
        /// </summary>
        /// <param name="publisherName"></param>
        public Logger(string publisherName)
        {
            _publisherName = publisherName;
            Initialize();
        }
        public void Initialize()
        {
            _gf = new GatewayFactory();
        }
        public void Write(string message, LogType level)
        {
            LogToMessageConverter lc = new LogToMessageConverter(level);
            // Each entry is published through a converter built for its own level.
            IPublisher publisher = _gf.GetPublisher(_publisherName, new IXSALIA.Infrastructure.Gateway.ConvertToMessage(lc.ConvertObjectToMessage));
            publisher.Publish(message);
        }
        #region IDispose&courtesy methods
        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose the finalizer no longer runs.
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // The gateway is disposed only on an explicit Dispose call and at most once; the
            // finalizer path only drops the reference.
            if (disposing && !disposed)
            {
                // get completely rid of gateway.
                _gf.Dispose();
            }
            disposed = true;
            _gf = null;
        }
        #endregion
    }
}
