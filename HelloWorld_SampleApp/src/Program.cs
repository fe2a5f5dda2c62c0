/*
 * Sets up a logger, a notifier and an exception manager, then publishes "Hello world" through a
 * gateway publisher once per second until a key is pressed. Each iteration throws a FakeException
 * after publishing, which is handled as a warning so the loop continues. Any other exception is
 * handled as fatal and ends the program.
 */
using System;
using IXSALIA.Infrastructure.Gateway;
using IXSALIA.Infrastructure.Gateway.Converter;
using IXSALIA.Utilities;
using IXSALIA.Utilities.Logging;
using IXSALIA.Utilities.Notifications;
using IXSALIA.Utilities.Common;
using System.Reflection;
using System.Threading;
using RabbitMQ.Client;

namespace HelloWorld_SampleApp
{
	class Program
	{
		static ExceptionManager em;
		static ILog logger;
		static INotify notifier;

		/// <summary>
		/// If construction fails, the program name is printed and the exception rethrown, so Main
		/// stops before em is used.
		/// </summary>
		static void Initialize()
		{
			try{
				logger = new IXSALIA.Utilities.Logging.Logger("logPublisher");
				notifier = new IXSALIA.Utilities.Notifications.Notifier("notificationPublisher");
				em = new ExceptionManager(logger, notifier);
			}
			catch(Exception){
				Console.WriteLine(string.Format("Program {0} failed to initialize, exception thrown:", UtilitiesHelper.GetMyProgramFullName()));
				throw;
			}
		}

		static void Main(string[] args)
		{
			Initialize();

			int id = 0;
			try
			{
				using (GatewayFactory gatewayFactory = new GatewayFactory())
				{
					MyConverter myConv = new MyConverter();
					//using the gateway via IPublisher

					IPublisher orderPublisher = gatewayFactory.GetPublisher("orderPublisher", myConv.ConvertObjectToMessage);
					while (!Console.KeyAvailable)
					{
						try
						{
							orderPublisher.Publish("Hello world");
							logger.Write(string.Format("published message {0}", id++), LogType.Debug);
							Thread.Sleep(1000);
							// Logging runs before this throw, so id still advances once per
							// publish.
							throw new FakeException("testing exception management");
						}
						catch (FakeException ex)
						{
							em.ManageException(ex, LogType.Warning);
						}
					}
				}
			}
			catch (Exception ex)
			{
				em.ManageException(ex, LogType.FatalError);
				return;
			}
		}
	}

	class MyConverter : StringToMessageConverter
    {
        public override Message ConvertObjectToMessage(IModel channel, object packetToSend)
        {
            Message message = base.ConvertObjectToMessage(channel, packetToSend);
            // The routing key is the full name of the assembly whose code invoked this method.
            message.RoutingKey = Assembly.GetCallingAssembly().FullName;
            return message;
        }
    }
}
