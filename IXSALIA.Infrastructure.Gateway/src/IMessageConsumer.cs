/*
 * Interface form of the MessageConsumer delegate: the message, its channel and delivery header.
 */
namespace IXSALIA.Infrastructure.Gateway
{
    using RabbitMQ.Client;

    public interface IMessageConsumer
    {
        void ConsumeMessage(Message message, IModel channel, DeliveryHeader header);
    }
}
