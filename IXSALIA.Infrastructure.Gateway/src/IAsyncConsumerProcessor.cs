/*
 * Contract for a consumer listening on named queues that can be stopped.
 */
namespace IXSALIA.Infrastructure.Gateway
{
    public interface IAsyncConsumerProcessor
    {
        string Queue { get; set; }

        void Stop();
    }
}
