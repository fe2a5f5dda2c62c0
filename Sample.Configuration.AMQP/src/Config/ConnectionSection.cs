namespace Sample.Configuration.AMQP.Config
{
    using System.Configuration;
    using IXSALIA.Infrastructure.Gateway.Config;

    /// <summary>
    /// Section holding the single Connection, Publisher and AsyncReceiver of the GatewayManager.
    /// An element that is not in the file reads as null.
    /// </summary>
    public class ConnectionSection : ConfigurationSection
    {
        [ConfigurationProperty("Connection")]
        public ConnectionFactory Connection
        {
            get { return Present((ConnectionFactory)this["Connection"]); }
        }

        [ConfigurationProperty("Publisher")]
        public Publisher Publisher
        {
            get { return Present((Publisher)this["Publisher"]); }
        }

        [ConfigurationProperty("AsyncReceiver")]
        public AsyncReceiver AsyncReceiver
        {
            get { return Present((AsyncReceiver)this["AsyncReceiver"]); }
        }

        private static T Present<T>(T element) where T : ConfigurationElement
        {
            return element.ElementInformation.IsPresent ? element : null;
        }
    }

    /// <summary>
    /// The Connection element: Name, Server, UserName and Password.
    /// </summary>
    public class ConnectionFactory : IXSALIA.Infrastructure.Gateway.Config.ConnectionFactory
    {
    }
}
