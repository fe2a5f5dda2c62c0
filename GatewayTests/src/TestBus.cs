using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using RabbitMQ.Client;

namespace GatewayTests
{
    /// <summary>
    /// Test helpers: the local broker, seen from outside the code under test, and the built programs.
    /// </summary>
    public static class TestBus
    {
        public static IConnection Connect()
        {
            return new ConnectionFactory { HostName = "localhost", UserName = "guest", Password = "guest" }.CreateConnection();
        }

        public static uint Count(string queue)
        {
            return Declared(queue).MessageCount;
        }

        public static uint Consumers(string queue)
        {
            return Declared(queue).ConsumerCount;
        }

        private static QueueDeclareOk Declared(string queue)
        {
            using (IConnection connection = Connect())
            using (IModel channel = connection.CreateModel())
                return channel.QueueDeclarePassive(queue);
        }

        /// <summary>Takes and acks every message waiting on the queue.</summary>
        public static List<BasicGetResult> Drain(string queue)
        {
            var results = new List<BasicGetResult>();
            using (IConnection connection = Connect())
            using (IModel channel = connection.CreateModel())
            {
                BasicGetResult result;
                while ((result = channel.BasicGet(queue, true)) != null)
                    results.Add(result);
            }
            return results;
        }

        public static void Publish(string exchange, string routingKey, string text, Action<IBasicProperties> setProperties = null)
        {
            using (IConnection connection = Connect())
            using (IModel channel = connection.CreateModel())
            {
                IBasicProperties properties = channel.CreateBasicProperties();
                properties.ContentType = "text/plain";
                properties.ContentEncoding = "utf-8";
                setProperties?.Invoke(properties);
                channel.BasicPublish(exchange, routingKey, false, properties, Encoding.UTF8.GetBytes(text));
            }
        }

        public static string Text(BasicGetResult result)
        {
            return Encoding.UTF8.GetString(result.Body);
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; Thread.Sleep(200))
                if (condition()) return true;
            return condition();
        }

        /// <summary>The repository's root, four levels above this test's bin/Config/Framework folder.</summary>
        public static string Root
        {
            get { return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..")); }
        }

        /// <summary>The built program, in the same configuration as this test.</summary>
        public static string Program(string folder, string exe)
        {
            string build = AppDomain.CurrentDomain.BaseDirectory;
            return Path.Combine(Root, folder, build.Substring(build.LastIndexOf("/bin/") + 1), exe);
        }

        /// <summary>
        /// Starts a built program from its project folder, with its own configuration and a
        /// standard input that never has a key; a service runs under mono-service.
        /// </summary>
        public static Process Start(string folder, string exe, string arguments = "", bool service = false)
        {
            string program = Program(folder, exe);
            string lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            var info = new ProcessStartInfo(service ? "mono-service" : "mono", (service ? "--no-daemon -l:" + lockFile + " " : "") + program + " " + arguments)
            {
                WorkingDirectory = Path.Combine(Root, folder),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        /// <summary>Runs a program to its end and gives back what it printed.</summary>
        public static string Run(string folder, string exe)
        {
            using (Process process = Start(folder, exe))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>Runs a program until the condition holds, or for the wait's limit, and stops it.</summary>
        public static bool RunUntil(string folder, string exe, Func<bool> condition)
        {
            Process process = Start(folder, exe);
            try
            {
                return WaitFor(condition);
            }
            finally
            {
                Stop(process);
            }
        }

        /// <summary>Pauses, continues and stops a program run under mono-service; true if it then ends.</summary>
        public static bool PauseContinueAndStop(Process service)
        {
            foreach (string signal in new[] { "USR1", "USR2", "TERM" })
                Signal(service, signal);
            return service.WaitForExit(20000);
        }

        public static void Signal(Process service, string signal)
        {
            Process.Start("kill", "-" + signal + " " + service.Id).WaitForExit();
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }
}
