namespace IXSALIA.Infrastructure.Gateway.Config
{
    /// <summary>
    /// Section holding the Connection configurations
    /// </summary>
    public class ConnectionSection : System.Configuration.ConfigurationSection
    {
        /// <summary>
        /// Gets the connection configuration list.
        /// </summary>
        [System.Configuration.ConfigurationProperty("ConnectionList", IsRequired = true)]
        public ConnectionCollection ConnectionList
        {
            get
            {
                // Required: the configuration system rejects a section without a ConnectionList
                // element, though an empty list still loads and GatewayFactory rejects it.
                return (ConnectionCollection)this["ConnectionList"];
            }
        }

        /// <summary>
        /// Gets the publisher configuration list.
        /// </summary>
        [System.Configuration.ConfigurationProperty("PublisherList", IsRequired = false)]
        public PublisherCollection PublisherList
        {
            get
            {
                // Optional list; GatewayFactory treats a name missing from it as a configuration
                // error.
                return (PublisherCollection)this["PublisherList"];
            }
        }

        /// <summary>
        /// Gets the sync receiver configuration list.
        /// </summary>
        [System.Configuration.ConfigurationProperty("SyncReceiverList", IsRequired = false)]
        public SyncReceiverCollection SyncReceiverList
        {
            get
            {
                return (SyncReceiverCollection)this["SyncReceiverList"];
            }
        }

        /// <summary>
        /// Gets the async receiver configuration list.
        /// </summary>
        [System.Configuration.ConfigurationProperty("AsyncReceiverList", IsRequired = false)]
        public AsyncReceiverCollection AsyncReceiverList
        {
            get
            {
                return (AsyncReceiverCollection)this["AsyncReceiverList"];
            }
        }
    }
}
