/*
 * Registers the log service with the Windows service installer by adding a process installer that
 * runs under the NetworkService account and a service installer named LogManagerService that
 * starts automatically. Just before installation the executable path is rewritten, so the
 * installed service launches the exe with a /service switch.
 */
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace IXSALIA.Monitor.LogService
{
    /// <summary>
    /// 	Installer for the log manager service
    /// </summary>
    [RunInstaller(true)]
    public class ExperLoggerInstaller : Installer
    {
        private ServiceProcessInstaller LogServiceProcessInstaller;
        private ServiceInstaller LogServiceInstaller;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 	CTOR
        /// </summary>
        public ExperLoggerInstaller () : base()
        {
            InitializeComponent();
        }

        private void LogServiceProcessInstaller_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {

        }
        /// <summary>
        /// 	The service host starts the exe with the /service switch
        /// </summary>
        protected override void OnBeforeInstall(System.Collections.IDictionary savedState)
        {
            // The path is quoted so that a path with spaces stays one argument. For example,
            // C:\Apps\Log Svc\svc.exe becomes "C:\Apps\Log Svc\svc.exe" /service. It is set before
            // the base call, so the service installer registers the altered command line.
            Context.Parameters["assemblypath"] = "\"" + Context.Parameters["assemblypath"] + "\" /service";
            base.OnBeforeInstall(savedState);
        }

        protected override void Dispose( bool disposing )
        {
            // Only the designer container is released here. The child installers are held in
            // Installers.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// 	initializes the components
        /// </summary>
        private void InitializeComponent()
        {
            this.LogServiceProcessInstaller = new ServiceProcessInstaller();
            this.LogServiceInstaller = new ServiceInstaller();

            this.LogServiceProcessInstaller.Account = ServiceAccount.NetworkService;
            this.LogServiceProcessInstaller.Password = null;
            this.LogServiceProcessInstaller.Username = null;
            this.LogServiceProcessInstaller.AfterInstall += new InstallEventHandler(LogServiceProcessInstaller_AfterInstall);

            this.LogServiceInstaller.ServiceName = "LogManagerService";
            this.LogServiceInstaller.StartType = ServiceStartMode.Automatic;

            this.Installers.AddRange(new Installer[] { this.LogServiceProcessInstaller, this.LogServiceInstaller});

        }
    }
}
