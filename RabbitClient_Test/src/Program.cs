/*
 * Empties the "logQueue" queue by polling it one message at a time and acknowledging each message,
 * then prints the average milliseconds spent per message. One connection and one channel, opened
 * with fixed credentials, serve the whole run and are closed at the end.
 */
using RabbitMQ.Client;
using RabbitMQ.Client.MessagePatterns;
using RabbitMQ.Client.Events;
using System;
using System.Diagnostics;

namespace RabbitClient_Test
{
    class Program
    {
        static void Main(string[] args)
        {
            ConnectionFactory factory = new ConnectionFactory();
            factory.UserName = "guest";
            factory.Password = "guest";
            // The BrokerHost app setting names the broker; without it the original host is used.
            factory.Endpoint = new AmqpTcpEndpoint(System.Configuration.ConfigurationManager.AppSettings["BrokerHost"] ?? "broker.example");
            
            IConnection connection = factory.CreateConnection();
            IModel channel = connection.CreateModel();
            int count = 0;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            BasicGetResult getResult = null;
            // With manual acknowledgement, BasicGet returns null once the queue is empty, which
            // ends the loop, so messages that arrive while it runs are also drained.
            while ((getResult = channel.BasicGet("logQueue", false)) != null)
            {
                channel.BasicAck(getResult.DeliveryTag, false);
                Console.WriteLine(string.Format("acknowledged message {0}", getResult.DeliveryTag));
                count++;
            }
            // The time includes console output. Zero messages gives 0 rather than a division by
            // zero; 500 ms over 4 messages gives 125.
            decimal avgMessageTime = count > 0 ? Convert.ToDecimal(sw.ElapsedMilliseconds) / Convert.ToDecimal(count) : 0m;
            Console.WriteLine(string.Format("It took an average of {0} milli seconds to process {1} messages", avgMessageTime, count));
            channel.Close();
            connection.Close();


        }
    }
}
