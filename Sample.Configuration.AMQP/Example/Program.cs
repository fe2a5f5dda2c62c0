using System;
using System.Threading;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Infrastructure.Gateway.Converter;
using Sample.Configuration.AMQP.Gateway;

namespace Sample.Configuration.AMQP.Example
{
    /// <summary>
    /// Publishes two texts through the GatewayManager and receives them back, printing and acking each.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string[] texts = { "first sample text", "second sample text" };
            using (CountdownEvent received = new CountdownEvent(texts.Length))
            using (GatewayManager manager = new GatewayManager())
            {
                IPublisher publisher = manager.GetPublisher(new StringToMessageConverter().ConvertObjectToMessage);
                foreach (string text in texts)
                    publisher.Publish(text);

                // The receiver consumes on its own threads; disposing the manager closes its channel.
                manager.GetAsyncReceiver((message, channel, header) =>
                {
                    Console.WriteLine(MessageToStringConverter.Convert(message));
                    channel.BasicAck(header.DeliveryTag, false);
                    received.Signal();
                });
                received.Wait();
            }
        }
    }
}
