/*
 * Writes each recognized phrase to the console with a "[Listener]" prefix, using a new
 * ConsoleLogger per call. It completes synchronously.
 */
using System.Threading.Tasks;
using VoiceAssistant.Server.Logger;

namespace VoiceAssistant.Server.SpeechToText
{
    public class LoggerSpeechToTextListener : ISpeechToTextListener
    {
        public Task PhraseRecognized(string text)
        {
            var log = $"[Listener] {text}";
            var logger = new ConsoleLogger();
            
            logger.Log(log);

            return Task.CompletedTask;
        }
    }
}
