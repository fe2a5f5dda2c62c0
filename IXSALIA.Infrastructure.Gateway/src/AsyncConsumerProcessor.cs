namespace IXSALIA.Infrastructure.Gateway
{
    using RabbitMQ.Client;
    using System.Collections.Generic;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Listens on one or more queues with a fixed number of workers, each owning its own channel,
    /// and passes every delivery to the supplied handler.
    /// </summary>
    public class AsyncConsumerProcessor : IAsyncConsumerProcessor
    {
        protected MessageConsumer _handler;        // The method that will deal with the consumption for messages that come in
        protected IConnection _connection;         // The connection to the Message Broker
        protected List<IModel> _channels;          // The various channels used
        protected List<Task> _tasks;               // The tasks or threads used to consume Messages asynchronously
        protected int _maxthreads;                 // The max number of threads used

        public string Queue { get; set; }          // The Queue to listen to.  Multiple queues are specified as a comma (,) delimited list
                                                   // ex.  AAA,BBB,CCC

        public AsyncConsumerProcessor(IConnection connection, int maxthreads, MessageConsumer handler, string queue)
        {
            // Validate that all of the objects are populated as required
            if (connection == null) throw new ApplicationException("The connection parameter is missing.  A connection is required to publish messages");
            if (handler == null) throw new ApplicationException("The handler is missing and is required to process messages received from the message bus");
            if (string.IsNullOrWhiteSpace(queue)) throw new ApplicationException("A valid queue name has to be specified");
            if (maxthreads <= 0) throw new ApplicationException("The asnynchronous listener has to have more than one thread to listen to");

            // The guard above already rejects zero or less, so this always keeps maxthreads as
            // passed.
            _maxthreads = maxthreads == 0 ? 1 : maxthreads;
            Queue = queue;
            _connection = connection;
            _handler = handler;
            _channels = new List<IModel>();
            _tasks = new List<Task>();

            // Run and assign the multiple threads to monitor the Queues for messages
            // and deal with the handling of that message.
            for (var i = 0; i < _maxthreads; i++)
            {
                // Each worker gets its own channel, so a single channel is never shared across
                // threads.
                var channel = _connection.CreateModel();
                _channels.Add(channel);
                // The channel is captured per iteration so each task consumes on the channel
                // created for it.
                _tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() => MessageProcessor.MessageReceiver(channel, Queue, _handler)));
            }
            // The constructor returns while the workers consume, so the caller can Stop them.
        }

        public void Stop()
        {
            // Closing a channel interrupts that worker's blocked Dequeue, which ends its loop.
            System.Threading.Tasks.Parallel.ForEach(_channels, channel =>
                {
                    channel.Close(2, "Basic Stop Request");
                    channel.Dispose();
                });
        }
    }
}
