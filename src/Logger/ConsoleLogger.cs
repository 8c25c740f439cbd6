/*
 * An ILogger that writes each log line to standard output.
 */
using System;

namespace VoiceAssistant.Server.Logger
{
    public class ConsoleLogger : ILogger
    {
        public void Log(string log)
        {
            Console.WriteLine(log);
        }
    }
}
