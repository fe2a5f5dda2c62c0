using RabbitMQ.Client;

namespace IXSALIA.Infrastructure.Gateway
{
    public interface IPublisher
    {
        /// <summary>
        /// Routing of the published message depends on this exchange's type.
        /// </summary>
        string Exchange { get; }         // The Exchange to publish the message to
        bool Mandatory { get; }          // When True, this specifies that a message is to be returned if the message is not published to a queue
        bool Immediate { get; }          // When True, this specifies that a message is to be returned if the message is not published to a listener (consumer) of the queue

        /// <summary>
        /// The object is converted to a message before it is sent.
        /// </summary>
        void Publish(object ObjectToPublish);        // This method publishes an object to the exchange and routing key
    }
}
