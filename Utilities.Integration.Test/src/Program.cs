/*
 * Writes an information test message through a logger named by LoggerName once a second until a
 * key press is waiting, then disposes the logger.
 */
using System;
using IXSALIA.Utilities.Logging;
using System.Threading;

namespace Utilities.Integration.Test
{
    class Program
    {
           private const string LoggerName = "logPublisher";
        static void Main(string[] args)
            {
                using (Logger logger = new Logger(LoggerName))
                {
                    // At least one message is written, even if a key is already waiting.
                    do
                    {
                        logger.Write("test message", LogType.Information);
                        Thread.Sleep(1000);
                    }
                    while(!Console.KeyAvailable);
                }
            }
        }
    }
