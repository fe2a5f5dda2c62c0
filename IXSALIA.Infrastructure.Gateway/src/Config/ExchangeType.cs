namespace IXSALIA.Infrastructure.Gateway.Config
{
    /// <summary>
    /// Represents the different type of exchanges used within message broker registry.
    /// </summary>
    public enum ExchangeType
    {
        /// <summary>
        /// Clients connect to the exchange and publish messages using a key.  The Client that is registered using this 
        /// key, using the exact same name, will receive the message.
        /// </summary>
        direct,

        /// <summary>
        /// Clients connect to the exchange and publish messages using a key.  The Clients that are registered using a 
        /// key similar to the one used for publishing the message will receive the message.  Registered keys can
        /// use wildcard semantics to identify what messages this subscription will accept like: #.User.*.  In this
        /// situation, the message will have to have 3 segments delimited by dots.  The third segment will not be verified.
        /// </summary>
        topic,

        /// <summary>
        /// Every queue bound to the exchange receives each message, and the routing key is ignored.
        /// </summary>
        fanout
    }
}
