namespace IXSALIA.Infrastructure.Gateway
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Configuration;
    using System.Threading.Tasks;
    using Admin;
    using Config;
    using RabbitMQ.Client;
    using RabbitMQ.Client.Exceptions;

    /// <summary>
    /// Factory utility used to surface Publisher and Receiver instances
    /// </summary>
    public class GatewayFactory : IGatewayFactory, IDisposable
    {
        #region members
        /// <summary>
        /// List of IConnection objects
        /// </summary>
        protected Dictionary<string, IConnection> _connections;

        /// <summary>
        /// Configuration of the application
        /// </summary>
        protected Configuration config;

        /// <summary>
        /// Variable to know if the current instance have been disposed
        /// </summary>
        protected bool disposed;
        #endregion members

        /// <summary>
        /// Constructor of the GatewayFactory, used to initialize all members using the config file
        /// </summary>
        public GatewayFactory()
        {
            // Construction opens every configured connection and declares the broker objects, so
            // it throws if the section is missing or a server cannot be reached.
            disposed = false;
            config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            this.Initialize();
        }

        /// <summary>
        /// GatewayFactory destructor to realease any unmanaged recouce used by instance
        /// </summary>
        ~GatewayFactory()
        {
            this.Dispose(false);
        }

        #region methods

        /// <summary>
        /// Initialize instance members
        /// </summary>
        private void Initialize()
        {
            // The dictionary must exist before the parallel loop, which also locks on it.
            _connections = new Dictionary<string, IConnection>();
            this.InitializeConnections();
            // Declarations look connections up by name, so they run only after every connection
            // has been added.
            RabbitAdmin.InitializeExchanges(_connections);            
        }

        /// <summary>
        /// Initialize the object using the app.config configuration file
        /// </summary>
        /// <exception cref = "ConfigurationErrorsException">When theie is no SectionGroup called AMQPConnection in the config File</exception>
        public void InitializeConnections()
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            ConnectionSection connections = config.GetSection("AMQPConnection/ConnectionSettings") as ConnectionSection;

            if (connections == null)
            {
                throw new ConfigurationErrorsException("The AMQPConnection/ConnectionSettings configuration section is missing from the configuration file");
            }

            // An empty ConnectionList is rejected because no publisher or receiver could be given
            // a connection.
            if (connections.ConnectionList.Count == 0)
            {
                throw new ConfigurationErrorsException("The AMQPConnection/ConnectionSettings requires a Connection element to communicate with the RabbitMQ server");
            }

            // An exception in any iteration comes out of Parallel.For wrapped in an
            // AggregateException.
            Parallel.For(0, connections.ConnectionList.Count, i =>
            {
                Config.ConnectionFactory item = connections.ConnectionList[i];
                RabbitMQ.Client.ConnectionFactory connectionFactory = new RabbitMQ.Client.ConnectionFactory
                {
                    Endpoint = new AmqpTcpEndpoint(item.Server), 
                    UserName = item.UserName,
                    Password = item.Password
                };

                // Dictionary is not thread-safe, so adds from the parallel iterations are
                // serialized here.
                lock (_connections)
                {
                    // CreateConnection runs while the lock is held, so connections are opened one
                    // after another; a repeated Name makes Add throw.
                    _connections.Add(item.Name, connectionFactory.CreateConnection());
                }
            });
        }

        /// <summary>
        /// Read the app.config and get the AMQPConnection section group
        /// </summary>
        /// <returns>ConnectionSection object</returns>
        /// <exception cref = "ConfigurationErrorsException">When the section is not found</exception>
        private ConnectionSection GetConfigSection()
        {
            ConnectionSection connections = config.GetSection("AMQPConnection/ConnectionSettings") as ConnectionSection;

            if (connections == null)
            {
                throw new ConfigurationErrorsException("The AMQPConnection/ConnectionSettings configuration section is missing from the configuration file");
            }

            return connections;
        }

        /// <summary>
        /// Create a instance of an impormentation of the IPublisher interface using the app.config
        /// </summary>
        /// <param name="PublisherName">Publisher name</param>
        /// <param name="converter">converter</param>
        /// <returns>Publisher instance</returns>
        /// <exception cref = "ConfigurationErrorsException">When the publisher is not found in the app.config file</exception>
        public IPublisher GetPublisher(string PublisherName, ConvertToMessage converter)
        {
            ConnectionSection connections = this.GetConfigSection();
            Config.Publisher item = connections.PublisherList[PublisherName];

            if (item == null)
            {
                throw new ConfigurationErrorsException("The AMQPConnection/ConnectionSettings Publisher section is missing from the configuration file");
            }

            // The publisher uses the factory's shared connection, so disposing the factory closes
            // it under the publisher.
            return new Publisher(this.GetConnection(item.Connection), converter, item.Exchange)
            {
                Immediate = item.Immediate,
                Mandatory = item.Mandatory
            };
        }

        /// <summary>
        /// Create a instance of an impormentation of the IAsyncConsumerProcessor interface using the app.config
        /// </summary>
        /// <param name="ReceiverName">The name of the async receiver in the app.config file</param>
        /// <param name="handler">Delegate method used to process each message send by the ProcessorConsumer</param>
        /// <returns>Async consumer processor instance</returns>
        /// <exception cref = "ConfigurationErrorsException">When the receiver is not found in the app.config file</exception>
        public IAsyncConsumerProcessor GetAsyncReceiver(string ReceiverName, MessageConsumer handler)
        {
            ConnectionSection connections = this.GetConfigSection();
            AsyncReceiver item = connections.AsyncReceiverList[ReceiverName];

            if (item == null)
            {
                throw new ConfigurationErrorsException(string.Format("The AMQPConnection/ConnectionSettings AsyncReciever {0} is missing from the configuration file", ReceiverName));
            }

            // The receiver also shares the named connection held by this factory.
            return new AsyncConsumerProcessor(this.GetConnection(item.Connection), item.MaxThreads, handler, item.Queue);
        }

        /// <summary>
        /// Checks if the particular connection exist in the id collection of connections
        /// </summary>
        /// <param name="name">name of a valid connection</param>
        /// <returns>IConnection object</returns>
        private IConnection GetConnection(string name)
        {
            IConnection value;
            // TryGetValue leaves value null for an unknown name, which the check below turns into
            // a configuration error.
            _connections.TryGetValue(name, out value);

            if (value == null)
            {
                throw new ConfigurationErrorsException(string.Format("A connection with the name {0} does not exist in the configuration file", name));
            }

            return value;
        }
        #endregion methods

        #region destructor

        /// <summary>
        /// Disposes the object and releases the members used by it
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Close any open connection and release the configuration components
        /// </summary>
        /// <param name="disposing">If were called from dispose</param>
        protected virtual void Dispose(bool disposing)
        {            
            try
            {
                // Finalizer path: connections are closed but disposed is not set.
                if (!disposing && !this.disposed)
                {
                    Parallel.ForEach(this._connections, item => { item.Value.Close(1, "object destructor called"); });
                }

                // Explicit Dispose closes the connections once; a later call skips the close
                // because disposed is set.
                if (disposing && !this.disposed)
                {
                    Parallel.ForEach(this._connections, item => { item.Value.Close(1, "object destructor called"); });

                    this.disposed = true;
                }
            }
            catch (AggregateException e) when (e.InnerExceptions.All(inner => inner is AlreadyClosedException))
            {
                // Already closed: Parallel.ForEach hands the close failures on wrapped.
            }
            
            // Members are cleared on every call, so the factory cannot hand out publishers or
            // receivers after disposal.
            this.config = null;
            this._connections = null;

            if (disposing)
            {
                // The connections are already closed, so the finalizer has nothing left to do.
                GC.SuppressFinalize(this);
            }
        }
        #endregion destructor
    }
}
