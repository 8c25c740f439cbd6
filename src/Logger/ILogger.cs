/*
 * A sink for single text log lines, such as ConsoleLogger's console output.
 */
namespace VoiceAssistant.Server.Logger
{
    public interface ILogger
    {
        void Log (string log);
    }
}
