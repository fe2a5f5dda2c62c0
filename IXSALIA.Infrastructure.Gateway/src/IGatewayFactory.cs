/*
 * Hands out receivers and publishers by name, each wired to the caller's handler or converter.
 */
namespace IXSALIA.Infrastructure.Gateway
{
    using System;

    public interface IGatewayFactory : IDisposable
    {
        IAsyncConsumerProcessor GetAsyncReceiver(string ReceiverName, MessageConsumer handler);
        IPublisher GetPublisher(string PublisherName, ConvertToMessage converter);
    }
}
