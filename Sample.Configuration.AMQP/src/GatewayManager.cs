namespace Sample.Configuration.AMQP.Gateway {
    using System;
    using System.Configuration;
    using IXSALIA.Infrastructure.Gateway;
    using RabbitMQ.Client;
    using Sample.Configuration.AMQP.Admin;
    using Sample.Configuration.AMQP.Config;

    /// <summary>
    /// The GatewayManager is a top level object that holds the messaging configuration.  The manager creates the connection used by Publishers
    /// and MessageReceivers so it can be used for all hosted MessageReceivers as well as Publishers
    /// </summary>
    public class GatewayManager : IDisposable {

        /// <summary>
        /// RabbitMQ Connection used by Publishers and MessageReceiver's 
        /// </summary>
        protected IConnection        _connection;
        protected System.Configuration.Configuration config;
        protected bool               disposed;

        /// <summary>
        /// Constructor - opens the executable's configuration for use by the GatewayManager and creates the rabbit MQ connection
        /// </summary>
        public GatewayManager() {
            disposed = false;
            this.config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            this.Initialize();
        }

        /// <summary>
        /// Destructor - cleans up any unmanaged resources used by the Gateway Manager
        /// </summary>
        ~GatewayManager() {
            this.Dispose(false);
        }

        /// <summary>
        /// Initialize the Gateway Manager as well as the exchanges based on the configuration specified
        /// </summary>
        private void Initialize() {
            // The connection must exist before exchanges can be declared on it. A failure in
            // either step propagates out of the constructor.
            this._connection = CreateConnection();
            RabbitAdmin.InitializeExchanges(this._connection);
        }

        /// <summary>
        /// Returns a RabbitMQ connection configured by the .Net configuration settings
        /// </summary>
        /// <returns>RabbitMQ connection</returns>
        public  static IConnection CreateConnection() {
            // This static method opens its own copy of the executable's configuration rather than
            // the instance field. That lets it be called without a GatewayManager.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ConnectionSection connectionSettings = config.GetSection("AMQPConnection/ConnectionSettings") as ConnectionSection;
            if (connectionSettings == null)  {
                throw new ConfigurationErrorsException("The AMQPConnection/ConnectionSettings configuration section is missing from the configuration file");
            }

            Config.ConnectionFactory cf = connectionSettings.Connection;
            if (cf == null) {
                throw new ConfigurationErrorsException("The AMQPConnection/ConnectionSettings requires a Connection element to communicate with the RabbitMQ server");
            }
            var factory = new RabbitMQ.Client.ConnectionFactory {
                Endpoint = new AmqpTcpEndpoint(connectionSettings.Connection.Server),
                UserName = connectionSettings.Connection.UserName,
                Password = connectionSettings.Connection.Password
            };
            return factory.CreateConnection();
        }

        private ConnectionSection GetConfigSection() {
            // Each call re-reads the configuration opened at construction. A missing section only
            // fails when a publisher or receiver is requested.
            var connectionSettings = this.config.GetSection("AMQPConnection/ConnectionSettings") as ConnectionSection;
            if (connectionSettings == null) {
                throw new ConfigurationErrorsException("The AMQPConnection/ConnectionSettings configuration section is missing from the configuration file");
            }
            return connectionSettings;
        }

        public IPublisher GetPublisher(ConvertToMessage converter) {
            var connectionSettings = GetConfigSection();
            var pub = connectionSettings.Publisher;
            if (pub == null) {
                throw new ConfigurationErrorsException("The AMQPConnection/ConnectionSettings Publisher section is missing from the configuration file");
            }

            // Every publisher shares the manager's single connection, so disposing the manager
            // closes it for all of them.
            return new Publisher(this._connection, converter, pub.Exchange) {
                Immediate = pub.Immediate,
                Mandatory = pub.Mandatory
            };
        }

        /// <summary>
        /// Creates an AsyncConsumerProcessor with the given handler.  The thread count and queue are taken from the
        /// AsyncReceiver element of the AMQPConnection/ConnectionSettings configuration section.
        /// </summary>
        /// <param name="handler"></param>
        /// <returns></returns>
        public AsyncConsumerProcessor GetAsyncReceiver(MessageConsumer handler) {
            var connectionSettings = GetConfigSection();
            var receiver = connectionSettings.AsyncReceiver;
            if (receiver == null) {
                throw new ConfigurationErrorsException("The AMQPConnection/ConnectionSettings AsyncReciever section is missing from the configuration file");
            }
            // Receivers also share that connection. The thread count and queue name come only from
            // the AsyncReceiver element.
            return new AsyncConsumerProcessor(this._connection, receiver.MaxThreads, handler, receiver.Queue);
        }

        public void Dispose() {
            this.Dispose(true);
        }

        protected virtual void Dispose(Boolean bDisposing) {
            try {
                // On the finalizer path the connection is closed with reply code 1. The disposed
                // flag is not set here, because the object is already being collected.
                if (!bDisposing && !this.disposed && this._connection != null) {
                    this._connection.Close(1, "object destructor called");
                }

                // Explicit disposal closes with reply code 0 and sets disposed, so a repeated
                // Dispose call skips the close.
                if (bDisposing && !this.disposed && this._connection != null) {
                    this._connection.Close(0, "object disposed");
                    this.disposed = true;
                }
            } catch (RabbitMQ.Client.Exceptions.AlreadyClosedException) {
                // this is a possible situation and should be okay since we are just going to destroy it
            }
            // Both fields are cleared even when the close threw AlreadyClosedException. Later
            // Dispose calls then find a null connection and close nothing.
            this.config = null;
            this._connection = null;

            // get rid of the GC registration for this object so Finalize is not called twice unintentionally
            if (bDisposing) {
                GC.SuppressFinalize(this);
            }
        }
    }
}
