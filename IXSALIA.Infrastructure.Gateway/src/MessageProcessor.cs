namespace IXSALIA.Infrastructure.Gateway
{
    using RabbitMQ.Client;
    using RabbitMQ.Client.Events;
    using RabbitMQ.Client.Exceptions;
    using System;

    public static class MessageProcessor
    {
        public static void MessageReceiver(IModel channel, string queue, MessageConsumer handler)
        {
            // One consumer buffers deliveries from every listed queue, so all of them feed the
            // same loop.
            var activeConsumer = new QueueingBasicConsumer(channel);
            var consumerTag = string.Empty;

            // The queue is a comma-delimited list of queue names to register against
            var listOfQueues = queue.Split(new[] { ',' });

            foreach (var myqueue in listOfQueues)
            {
                // Auto-acknowledge is off, so the handler must acknowledge each delivery on the
                // channel it receives. Names are trimmed, so "AAA, BBB" registers AAA and BBB.
                consumerTag = channel.BasicConsume(myqueue.Trim(), false, activeConsumer);
            }

            // Runs until the channel is interrupted, and Dequeue blocks while no message is
            // waiting.
            while (true)
            {
                try
                {
                    // Monitor for messages
                    var eventArguments = activeConsumer.Queue.Dequeue() as BasicDeliverEventArgs;

                    // Transform the result back into a caller specific object
                    var message = new Message()
                    {
                        Properties = eventArguments.BasicProperties,
                        Body = eventArguments.Body,
                        RoutingKey = eventArguments.RoutingKey
                    };

                    var header = new DeliveryHeader()
                    {
                        Redelivered = eventArguments.Redelivered,
                        DeliveryTag = eventArguments.DeliveryTag
                    };

                    // The handler runs on this worker thread, so the next message is taken only
                    // after it returns.
                    handler(message, channel, header);
                }
                catch (OperationInterruptedException)
                {
                    // We were doing a Dequeue method call when we lost the channel.  That"s fine, just stop the thread.
                    break;
                }
                catch (System.IO.EndOfStreamException)
                {
                    // A closed channel ends the Dequeue this way too.
                    break;
                }
            }
        }
    }

}
