using System.ServiceProcess;
using System.Threading;

namespace IXSALIA.Monitor.NotificationService
{
    /// <summary>
    /// 	Service Entry Point for the notification service
    /// </summary>
    public class NotificationManagerService : ServiceBase
    {
        protected readonly Controller c;
        protected readonly Thread serviceThread;

        public NotificationManagerService()
        {
            c = new Controller();
            this.ServiceName = "NotificationManagerService";
            this.CanPauseAndContinue = true;
            // The controller's Start blocks while it recovers, so it runs on its own thread.
            this.serviceThread = new Thread(c.Start);
        }

        protected override void OnStart(string[] args)
        {
            serviceThread.Start();
        }

        protected override void OnStop()
        {
            c.Stop();
        }

        protected override void OnPause()
        {
            c.Pause();
        }

        protected override void OnContinue()
        {
            c.Continue();
        }
    }
}
