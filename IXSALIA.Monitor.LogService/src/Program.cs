using System;
using System.Linq;
using System.Threading;
using IXSALIA.Utilities.Common;
using IXSALIA.Utilities.Service.Controller;

namespace IXSALIA.Monitor.LogService
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The switches match case-insensitively anywhere in the arguments. /service hands the
            // LogManagerService to the service host. With none, the controller runs in this
            // process until it is ended.
            if (args.Any(val => val.Equals("/install", StringComparison.OrdinalIgnoreCase))) UtilitiesHelper.Install(typeof(Program), true);
             else if (args.Any(val => val.Equals("/uninstall", StringComparison.OrdinalIgnoreCase))) UtilitiesHelper.Install(typeof(Program), false);
             else if (args.Any(val => val.Equals("/service", StringComparison.OrdinalIgnoreCase))) System.ServiceProcess.ServiceBase.Run(new LogManagerService());
              else
                    {
                        Controller c = new Controller();
                        c.Start();
                        Thread.Sleep(Timeout.Infinite);
                    }
        }
    }
}
