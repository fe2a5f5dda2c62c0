namespace IXSALIA.Infrastructure.Gateway.Admin
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Threading.Tasks;
    using Config;
    using RabbitMQ.Client;

    /// <summary>
    /// Administrative class for AMQP, fot the moment only supports declaring Queues and Exchanges
    /// </summary>
    public class RabbitAdmin
    {
        /// <summary>
        /// Initializes the variois AMQP protocol objects from the configuration file
        /// </summary>
        /// <param name="Connections">list of connections, use to ensure the exchange names are valid</param>
        internal static void InitializeExchanges(Dictionary<string, IConnection> Connections)
        {
            // initial vars
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            // The whole admin section is optional; when it is absent, no exchanges, queues or
            // bindings are declared.
            AMQPObjectsDeclarationSection exchanges = config.GetSection("AMQPAdmin/AMQPObjectsDeclaration") as AMQPObjectsDeclarationSection;

            if (exchanges != null)
            {
                // Order matters: a binding needs both its exchange and its queue, and each
                // Parallel.For returns only after all its iterations finish, so exchanges and
                // queues exist before any binding is made.
                CreateExchanges(Connections, exchanges.ExchangeList);
                CreateQueues(Connections, exchanges.QueueList);
                CreateBindings(Connections, exchanges.BindingList);
            }
        }

        /// <summary>
        /// Create a list of bindigns
        /// </summary>
        /// <param name="Connections">Collection of connections</param>
        /// <param name="list">list of bindings exchange</param>
        private static void CreateBindings(Dictionary<string, IConnection> Connections, BindingCollection list)
        {
            Parallel.For(0, list.Count, i =>
            {
                Binding item = list[i];
                // Each item gets its own short-lived channel, so channels are never shared between
                // threads; an unknown Connection name throws KeyNotFoundException.
                using (IModel conChannel = Connections[item.Connection].CreateModel())
                {
                    conChannel.QueueBind(item.Queue, item.Exchange, item.SuscriptionKey);
                }
            });
        }

        /// <summary>
        /// Create a list of queues
        /// </summary>
        /// <param name="Connections">Collection of connections</param>
        /// <param name="list">list of  queues</param>
        private static void CreateQueues(Dictionary<string, IConnection> Connections, QueueCollection list)
        {
            Parallel.For(0, list.Count, i =>
            {
                Queue item = list[i];
                using (IModel conChannel = Connections[item.Connection].CreateModel())
                {
                    // Redeclaring an existing queue with the same flags does nothing; different
                    // flags make the broker close the channel with an error.
                    conChannel.QueueDeclare(item.Name, item.Durable, item.Exclusive, item.AutoDelete, null);
                }
            });
        }

        /// <summary>
        /// Create a list of exchagnes
        /// </summary>
        /// <param name="Connections">Collection of connections</param>
        /// <param name="list">list of exchange elements</param>
        private static void CreateExchanges(Dictionary<string, IConnection> Connections, ExchangeCollection list)
        {
            Parallel.For(0, list.Count, i =>
            {
                Exchange item = list[i];
                using (IModel conChannel = Connections[item.Connection].CreateModel())
                {
                    // The broker receives the exchange type as the ToString text of item.Type.
                    conChannel.ExchangeDeclare(item.Name, item.Type.ToString(), item.Durable, item.AutoDelete, null);
                }
            });
        }
    }
}
