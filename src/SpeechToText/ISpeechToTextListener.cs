/*
 * Receives the text of each phrase the recognizer matched against the grammar.
 */
using System.Threading.Tasks;

namespace VoiceAssistant.Server.SpeechToText
{
    public interface ISpeechToTextListener
    {
        Task PhraseRecognized(string phrase);
    }
}
