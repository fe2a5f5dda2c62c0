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
            // The switches match case-insensitively anywhere in the arguments. With neither, the
            // controller runs in this process and Main returns when Start returns.
            if (args.Any(val => val.Equals("/install", StringComparison.OrdinalIgnoreCase))) UtilitiesHelper.Install(typeof(Program), true);
             else if (args.Any(val => val.Equals("/uninstall", StringComparison.OrdinalIgnoreCase))) UtilitiesHelper.Install(typeof(Program), false);
              else
                    {
                        Controller c = new Controller();
                        c.Start();
                    }
        }
    }
}
