using System;
using System.Configuration.Install;
using System.Linq;
using IXSALIA.Utilities.Common;

namespace IXSALIA.Monitor.NotificationService
{
    static class Program
    {
        /// <summary>
        /// The /install and /uninstall switches are matched case-insensitively; with no matching
        /// switch the controller is built and started in-process.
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
            else
            {
                Controller service = new Controller();
                service.Start();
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
