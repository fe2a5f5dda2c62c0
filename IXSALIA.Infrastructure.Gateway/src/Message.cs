namespace IXSALIA.Infrastructure.Gateway
{
    using RabbitMQ.Client;

    /// <summary>
    /// A message as it is published to, or delivered from, the message bus.
    /// </summary>
    public class Message
    {
        public IBasicProperties Properties { get; set; }
        public byte[] Body { get; set; }
        public string RoutingKey { get; set; }
    }

    /// <summary>
    /// Delivery details the consumer needs to acknowledge or reject a message.
    /// </summary>
    public class DeliveryHeader
    {
        public bool Redelivered { get; set; }
        public ulong DeliveryTag { get; set; }
    }
}
