using VoiceAssistant.Server.Server;
using VoiceAssistant.Server.Logger;
using VoiceAssistant.Server.SpeechToText;
using System;

namespace VoiceAssistant.Server
{
    public class Program
    {
        public static void Main()
        {
            var loggerSpeechListener = new LoggerSpeechToTextListener();
            var webSocketServer = new WebSocketServer<Bag>("127.0.0.1", 4275);
            var speechToText = new SpeechToTextService();
            var coordinator = new Coordinator(webSocketServer, speechToText);

            webSocketServer.AddListener(coordinator);

            // Listeners are awaited in registration order, so each phrase is logged before the
            // coordinator forwards it.
            speechToText.AddListener(loggerSpeechListener);
            speechToText.AddListener(coordinator);

            webSocketServer.Start();

            speechToText.Start();

            Console.ReadLine();
        }
    }
}
