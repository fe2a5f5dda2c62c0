namespace IXSALIA.Infrastructure.Gateway
{
    using RabbitMQ.Client;

    /// <summary>
    /// Publishes objects to an exchange, turning each into a Message with the given converter.
    /// </summary>
    public class Publisher : IPublisher
    {
        protected IConnection _connection;         // The connection to the Message Broker
        protected ConvertToMessage _converter;     // Turns the published object into a Message

        public Publisher(IConnection connection, ConvertToMessage converter, string exchange)
        {
            _connection = connection;
            _converter = converter;
            Exchange = exchange;
        }

        public string Exchange { get; protected set; }
        public bool Mandatory { get; set; }
        public bool Immediate { get; set; }

        public void Publish(object ObjectToPublish)
        {
            // Each publish uses a channel of its own, so a publisher can be shared between threads.
            using (IModel channel = _connection.CreateModel())
            {
                Message message = _converter(channel, ObjectToPublish);
                channel.BasicPublish(Exchange, message.RoutingKey, Mandatory, message.Properties, message.Body);
            }
        }
    }
}
