using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace IXSALIA.Monitor.NotificationService
{
    /// <summary>
    /// 	Installer for the notification service
    /// </summary>
    [RunInstaller(true)]
    public class NotificationServiceInstaller : Installer
    {
        public NotificationServiceInstaller()
        {
            // Its ServiceName must stay equal to NotificationManagerService's.
            this.Installers.AddRange(new Installer[]
            {
                new ServiceProcessInstaller { Account = ServiceAccount.NetworkService },
                new ServiceInstaller { ServiceName = "NotificationManagerService", StartType = ServiceStartMode.Automatic }
            });
        }

        /// <summary>
        /// 	The service host starts the exe with the /service switch
        /// </summary>
        protected override void OnBeforeInstall(IDictionary savedState)
        {
            Context.Parameters["assemblypath"] = "\"" + Context.Parameters["assemblypath"] + "\" /service";
            base.OnBeforeInstall(savedState);
        }
    }
}
