/*
 * Signature for turning an outgoing object into a Message, given the channel.
 */
namespace IXSALIA.Infrastructure.Gateway
{
    using RabbitMQ.Client;

    public delegate Message ConvertToMessage(IModel channel, object packetToSend);
}
