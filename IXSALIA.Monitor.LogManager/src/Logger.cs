/*
 * Builds log4net loggers, one per name, each writing to its own size-rolled file under a root
 * folder read once from the app settings. The static constructor resolves that root. Get looks up
 * the named logger and, while it has no appender of the same name, swaps in a rolling file
 * appender. The dotted segments of the name become nested folders and the last segment becomes the
 * file name.
 */
using System;
using System.Linq;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Core;
using System.IO;
using System.Configuration;

namespace IXSALIA.Monitor.LogManager
{
     public static class Logger
     {
        private const string LOG_PATTERN="%d [%t] %-5p %m%n";
        private const string ConfigDriveKey = "LogRootPath";
        private static string logRoot;

        static Logger()
        {
            // A missing setting throws here, so the first use of Logger fails with a
            // TypeInitializationException.
            logRoot=GetLogRoot();            
            // Flags the default repository as configured, since appenders are attached here by
            // code.
            log4net.LogManager.GetRepository().Configured = true;
        }

        private static string GetLogRoot()
        {
            var logPath = ConfigurationManager.AppSettings[ConfigDriveKey];
            if (logPath == null)
                throw new ConfigurationErrorsException(String.Format("Configuration key: {0} is expected"
                                                                    ,ConfigDriveKey));
            // TrimEnd removes every trailing backslash, e.g. "C:\logs\\" becomes "C:\logs".
            return logPath.EndsWith("\\") ? logPath.TrimEnd('\\') : logPath;
        }

        private static void CreateDir(string name)
        {
            Directory.CreateDirectory(name);        }
         
        private static string ConvertToPath(string name)
        {
            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentException("A valid name has to be supplied to the logging application"); 

            string [] splitted = name.Split('.');
            // A name without dots, such as "noNameLog", goes to root\InCorrectNamespaceDump.
            if (splitted.Length == 1)//this should never happen because we imposed a namespacing pattern. 
                return logRoot + "\\" + "InCorrectNamespaceDump";
            StringBuilder sb = new StringBuilder(logRoot);
            // The last segment is skipped because it names the file, e.g. "A.B.C" under "C:\logs"
            // gives folder "C:\logs\A\B".
            for (int i = 0;  i < splitted.Length - 1; i++)
            {
                sb.Append("\\");
                sb.Append(splitted[i]);
            }
            return sb.ToString();        
        }

        private static log4net.Appender.IAppender  CreateAppender(string repositoryName)
        {
            /*Layout*/
            log4net.Layout.PatternLayout layout= new PatternLayout();
            layout.ConversionPattern = LOG_PATTERN;
            // ActivateOptions applies the pattern, so it must come after ConversionPattern is set.
            layout.ActivateOptions();
           /*path*/
            string dir = ConvertToPath(repositoryName);
            CreateDir(dir);
           
            StringBuilder sb = new StringBuilder(dir);
            // With no dot, LastIndexOf returns -1, so the whole name becomes the file name.
            sb.Append("\\"); sb.Append(repositoryName.Substring(repositoryName.LastIndexOf('.')+1));sb.Append(".log");
            string path = sb.ToString();
            
             RollingFileAppender appender = new RollingFileAppender();
             appender.Name = repositoryName;
             appender.Layout = layout;
             appender.AppendToFile = true;
             // The file rolls at 100KB and keeps four backups, and the active file keeps its fixed
             // name.
             appender.RollingStyle = RollingFileAppender.RollingMode.Size;
             appender.MaxSizeRollBackups = 4;
             appender.MaximumFileSize = "100KB";
             appender.StaticLogFileName = true;
             appender.File = path;
             appender.ActivateOptions();
             return appender;
        }

        public static ILog Get(string name)
        {
            ILog logger = log4net.LogManager.GetLogger(name) ;
            log4net.Repository.Hierarchy.Logger hierarchyLogger = (log4net.Repository.Hierarchy.Logger)logger.Logger;
            // The appender is named after the logger, so only the first call for a name builds
            // one. Any other appenders on that logger are removed first.
            if (hierarchyLogger.GetAppender(name) == null) {
                hierarchyLogger.RemoveAllAppenders();
                hierarchyLogger.AddAppender(CreateAppender(name));
                hierarchyLogger.Level = Level.All;
            }
            return logger;
        }    
    
     }
}
