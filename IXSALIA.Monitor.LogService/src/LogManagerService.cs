using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using IXSALIA.Monitor.LogService.States;

namespace IXSALIA.Monitor.LogService
{
    /// <summary>
    /// 	Service Entry Point for the central log manager
    /// </summary>
    public class LogManagerService : ServiceBase
    {
        protected readonly Controller c;
        protected readonly Thread serviceThread;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 	CTOR
        /// </summary>
        public LogManagerService()
        {
            components = null;
            c = new Controller ();
            InitializeComponent();
            // The controller's Start runs on its own thread so OnStart returns without waiting for
            // it.
            this.serviceThread = new System.Threading.Thread(c.Start);
        }

        /// <summary>
        /// 	Starts up the service
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // A Thread can be started only once, so a thread that is still running gets the
            // controller's Start called directly instead.
            if (serviceThread.ThreadState == ThreadState.Running)
                c.Start();
            else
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

        /// <summary>
        /// 	Cleanup the resources
        /// </summary>
        /// <param name = "disposing">
        /// 	If set true, managed resources will be disposed off on clean up
        /// </param>
        protected override void Dispose( bool disposing )
        {
            // Only the container is released here; the controller is not disposed by this method.
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// 	Configures the Service
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "LogManagerService";
            this.CanPauseAndContinue = true;
        }
    }
}
