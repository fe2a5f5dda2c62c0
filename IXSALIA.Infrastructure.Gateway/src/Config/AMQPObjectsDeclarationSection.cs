/*
 * Configuration types for the broker objects the gateway declares: exchanges, queues, and bindings
 * that join a queue to an exchange. Each list is an ElementCollection. Exchanges and queues are
 * keyed by their Name, while a binding has no Name and is keyed as its own element object.
 * Exchange and Queue also name, through ConnectionElement, the connection they are declared on.
 */
namespace IXSALIA.Infrastructure.Gateway.Config
{
    using System.Configuration;

    /// <summary>
    /// Section holding the exchanges, queues and bindings to declare on the broker
    /// </summary>
    public class AMQPObjectsDeclarationSection : ConfigurationSection
    {
        [ConfigurationProperty("ExchangeList")]
        public ExchangeCollection ExchangeList
        {
            get { return (ExchangeCollection)this["ExchangeList"]; }
        }

        [ConfigurationProperty("QueueList")]
        public QueueCollection QueueList
        {
            get { return (QueueCollection)this["QueueList"]; }
        }

        [ConfigurationProperty("BindingList")]
        public BindingCollection BindingList
        {
            get { return (BindingCollection)this["BindingList"]; }
        }
    }

    public class Exchange : ConnectionElement
    {
        /// <summary>
        /// An exchange with no Type attribute is declared as a topic exchange.
        /// </summary>
        [ConfigurationProperty("Type", DefaultValue = ExchangeType.topic)]
        public ExchangeType Type
        {
            get { return (ExchangeType)this["Type"]; }
        }

        /// <summary>
        /// The boolean attributes here and below declare no default, so an absent attribute reads
        /// as false.
        /// </summary>
        [ConfigurationProperty("Durable")]
        public bool Durable
        {
            get { return (bool)this["Durable"]; }
        }

        [ConfigurationProperty("AutoDelete")]
        public bool AutoDelete
        {
            get { return (bool)this["AutoDelete"]; }
        }
    }

    public class Queue : ConnectionElement
    {
        [ConfigurationProperty("Durable")]
        public bool Durable
        {
            get { return (bool)this["Durable"]; }
        }

        [ConfigurationProperty("Exclusive")]
        public bool Exclusive
        {
            get { return (bool)this["Exclusive"]; }
        }

        [ConfigurationProperty("AutoDelete")]
        public bool AutoDelete
        {
            get { return (bool)this["AutoDelete"]; }
        }
    }

    /// <summary>
    /// Binds a queue to an exchange with a subscription (routing) key.
    /// </summary>
    public class Binding : ConfigurationElement
    {
        /// <summary>
        /// Optional, unlike Queue and Exchange below, which must be present.
        /// </summary>
        [ConfigurationProperty("Connection")]
        public string Connection
        {
            get { return (string)this["Connection"]; }
        }

        [ConfigurationProperty("Queue", IsRequired = true)]
        public string Queue
        {
            get { return (string)this["Queue"]; }
        }

        [ConfigurationProperty("Exchange", IsRequired = true)]
        public string Exchange
        {
            get { return (string)this["Exchange"]; }
        }

        /// <summary>
        /// An absent SuscriptionKey reads as an empty string.
        /// </summary>
        [ConfigurationProperty("SuscriptionKey", DefaultValue = "")]
        public string SuscriptionKey
        {
            get { return (string)this["SuscriptionKey"]; }
        }
    }

    /// <summary>
    /// These closed generic classes give the configuration system concrete collection types it can
    /// create when it reads each list.
    /// </summary>
    public class ExchangeCollection : ElementCollection<Exchange> { }
    public class QueueCollection : ElementCollection<Queue> { }
    public class BindingCollection : ElementCollection<Binding> { }
}
