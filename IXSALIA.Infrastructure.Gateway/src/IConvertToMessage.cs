/*
 * Interface form of the ConvertToMessage delegate, with the same parameters and result.
 */
namespace IXSALIA.Infrastructure.Gateway
{
    using RabbitMQ.Client;

    public interface IConvertToMessage
    {
        Message ConvertObjectToMessage(IModel channel, object packetToSend);
    }
}
