/*
 * Per-message callback; consumption isn't auto-acknowledged, so it gets the channel and delivery
 * tag.
 */
namespace IXSALIA.Infrastructure.Gateway
{
    using RabbitMQ.Client;

    public delegate void MessageConsumer(Message message, IModel channel, DeliveryHeader header);
}
