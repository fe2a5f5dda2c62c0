/*
 * Starts an asynchronous receiver named "orderReceiver" that hands each delivered message to
 * MessageProcessor. The processor converts the message to a string and acknowledges it, or rejects
 * it for redelivery if conversion throws.
 */
using System;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Infrastructure.Gateway.Converter;

namespace SimpleAsyncReceiver
{
    class Program
    {
        static void Main(string[] args)
        {
            var processor = new MessageProcessor();
            using (var gatewayFactory = new GatewayFactory())
            {
                gatewayFactory.GetAsyncReceiver("orderReceiver",processor.ConsumeMessage);
                // The receiver consumes on its own threads until the program is ended.
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }

    class MessageProcessor:IMessageConsumer
    {
        /// <summary>
        /// Acknowledges or rejects only this delivery tag, since multiple is false; a reject passes
        /// requeue as true so the broker can redeliver the message.
        /// </summary>
        public void ConsumeMessage(Message message,RabbitMQ.Client.IModel channel,DeliveryHeader header)
        {
            try
            {
                string messageForConsole=MessageToStringConverter.Convert(message);
                //ack
                channel.BasicAck(header.DeliveryTag,false);
            }
            catch (Exception)
            {
                //err
                channel.BasicReject(header.DeliveryTag,true);
            }
        }
    }
}
