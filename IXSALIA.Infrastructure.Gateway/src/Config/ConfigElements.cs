/*
 * Base configuration types shared across the gateway's sections. NamedElement adds a required key,
 * Name, and ConnectionElement adds a reference to a connection by name. ElementCollection creates
 * elements of its type parameter and keys them by Name. Below these sit the concrete elements:
 * connection factories, publishers, and sync and async receivers. The async receiver extends the
 * sync one with a thread count.
 */
namespace IXSALIA.Infrastructure.Gateway.Config
{
    using System.Configuration;

    /// <summary>
    /// A configuration element found by its Name.
    /// </summary>
    public class NamedElement : ConfigurationElement
    {
        /// <summary>
        /// IsKey makes Name the key the collections below use to look elements up.
        /// </summary>
        [ConfigurationProperty("Name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["Name"]; }
        }
    }

    /// <summary>
    /// A named element that names the connection it uses.
    /// </summary>
    public class ConnectionElement : NamedElement
    {
        [ConfigurationProperty("Connection")]
        public string Connection
        {
            get { return (string)this["Connection"]; }
        }
    }

    /// <summary>
    /// A list of configuration elements, read by index or by Name.
    /// </summary>
    public class ElementCollection<T> : ConfigurationElementCollection where T : ConfigurationElement, new()
    {
        public T this[int index]
        {
            get { return (T)BaseGet(index); }
        }

        /// <summary>
        /// Hides the base string indexer. BaseGet returns null for a name that is not in the
        /// collection, so a missing name reads as null.
        /// </summary>
        public new T this[string name]
        {
            get { return (T)BaseGet(name); }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        /// <summary>
        /// Elements that are not NamedElement, such as Binding, are keyed by the element object
        /// itself, so each one counts as a separate entry.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            NamedElement named = element as NamedElement;
            return named != null ? named.Name : (object)element;
        }
    }

    public class ConnectionFactory : NamedElement
    {
        /// <summary>
        /// Server is required. UserName and Password are optional.
        /// </summary>
        [ConfigurationProperty("Server", IsRequired = true)]
        public string Server
        {
            get { return (string)this["Server"]; }
        }

        [ConfigurationProperty("UserName")]
        public string UserName
        {
            get { return (string)this["UserName"]; }
        }

        [ConfigurationProperty("Password")]
        public string Password
        {
            get { return (string)this["Password"]; }
        }
    }

    public class Publisher : ConnectionElement
    {
        [ConfigurationProperty("Exchange", IsRequired = true)]
        public string Exchange
        {
            get { return (string)this["Exchange"]; }
        }

        [ConfigurationProperty("Immediate")]
        public bool Immediate
        {
            get { return (bool)this["Immediate"]; }
        }

        [ConfigurationProperty("Mandatory")]
        public bool Mandatory
        {
            get { return (bool)this["Mandatory"]; }
        }
    }

    public class SyncReceiver : ConnectionElement
    {
        [ConfigurationProperty("Queue", IsRequired = true)]
        public string Queue
        {
            get { return (string)this["Queue"]; }
        }
    }

    public class AsyncReceiver : SyncReceiver
    {
        /// <summary>
        /// A receiver with no MaxThreads attribute uses one thread.
        /// </summary>
        [ConfigurationProperty("MaxThreads", DefaultValue = 1)]
        public int MaxThreads
        {
            get { return (int)this["MaxThreads"]; }
        }
    }

    public class ConnectionCollection : ElementCollection<ConnectionFactory> { }
    public class PublisherCollection : ElementCollection<Publisher> { }
    public class SyncReceiverCollection : ElementCollection<SyncReceiver> { }
    public class AsyncReceiverCollection : ElementCollection<AsyncReceiver> { }
}
