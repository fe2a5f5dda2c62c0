/*
 * Reads the AMQPAdmin/AMQPObjectsDeclaration section from the executable's configuration and
 * passes the gateway library's RabbitAdmin a map from every connection name used by an exchange,
 * queue or binding to the one given connection. If the section is missing or of another type, the
 * as cast yields null and nothing is declared.
 */
namespace Sample.Configuration.AMQP.Admin
{
    using System.Configuration;
    using System.Linq;
    using IXSALIA.Infrastructure.Gateway.Config;
    using RabbitMQ.Client;

    /// <summary>
    /// Declares the AMQPAdmin objects on the GatewayManager's single connection.
    /// </summary>
    public static class RabbitAdmin
    {
        public static void InitializeExchanges(IConnection connection)
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            AMQPObjectsDeclarationSection objects = config.GetSection("AMQPAdmin/AMQPObjectsDeclaration") as AMQPObjectsDeclarationSection;
            if (objects == null)
                return;

            // Every connection name the declarations use stands for the one connection.
            var names = objects.ExchangeList.Cast<Exchange>().Select(item => item.Connection)
                .Concat(objects.QueueList.Cast<Queue>().Select(item => item.Connection))
                .Concat(objects.BindingList.Cast<Binding>().Select(item => item.Connection));
            // Distinct is needed because ToDictionary throws ArgumentException on a duplicate key.
            // For example, three declarations that all name "main" give one entry, "main", mapped
            // to connection.
            IXSALIA.Infrastructure.Gateway.Admin.RabbitAdmin.InitializeExchanges(names.Distinct().ToDictionary(name => name, name => connection));
        }
    }
}
