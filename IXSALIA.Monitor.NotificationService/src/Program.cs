using System;
using System.Configuration.Install;
using System.Linq;
using IXSALIA.Utilities.Common;

namespace IXSALIA.Monitor.NotificationService
{
    static class Program
    {
        /// <summary>
        /// The /install, /uninstall and /service switches are matched case-insensitively; /service
        /// hands the NotificationManagerService to the service host. With no matching switch the
        /// controller is built and started in-process, which runs until it is ended.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Any(val => val.Equals("/install", StringComparison.OrdinalIgnoreCase)))
            {
                UtilitiesHelper.Install(typeof (Program), true);
            }
            else if (args.Any(val => val.Equals("/uninstall", StringComparison.OrdinalIgnoreCase)))
            {
                UtilitiesHelper.Install(typeof (Program), false);
            }
            else if (args.Any(val => val.Equals("/service", StringComparison.OrdinalIgnoreCase)))
            {
                System.ServiceProcess.ServiceBase.Run(new NotificationManagerService());
            }
            else
            {
                Controller service = new Controller();
                service.Start();
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Passing only the assembly path makes InstallHelper install that assembly's installers,
        /// since no /u switch is given.
        /// </summary>
        public static void Run(Type type)
        {
            string[] commandLine = new[] {type.Assembly.Location};
            ManagedInstallerClass.InstallHelper(commandLine);
        }
    }
}
