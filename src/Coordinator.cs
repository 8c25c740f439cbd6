/*
 * Connects the WebSocket server to the speech recognizer. A newly connected client gets an empty
 * Bag and is asked for its commands. Its SetCommandsMessage reply is stored in that Bag and
 * rebuilds the recognizer's grammar. Each recognized phrase goes back out as a
 * CommandRecognizedMessage.
 */
using System.Threading.Tasks;
using System.Text.Json;
using VoiceAssistant.Server.Server;
using VoiceAssistant.Server.SpeechToText;
using VoiceAssistant.Server.Messages;
using System;
using VoiceAssistant.Server.Logger;

namespace VoiceAssistant.Server
{
    /// <summary>
    /// Per-client state that the server keeps on WebSocketClient.Bag. Commands holds the last list
    /// the client sent.
    /// </summary>
    public class Bag
    {
        public string[] Commands {get;set;}
    }

    public class Coordinator : IWebSocketServerListener<Bag>, ISpeechToTextListener
    {
        private readonly WebSocketServer<Bag> server;
        private readonly SpeechToTextService speechToText;

        /// <summary>
        /// Only the first connected client gets recognized phrases, so the server is needed to
        /// reach its client list. A client's commands become the recognizer's grammar.
        /// </summary>
        public Coordinator(WebSocketServer<Bag> server, SpeechToTextService speechToText)
        {
            this.server = server;
            this.speechToText = speechToText;
        }

        public void ClientConnected(WebSocketClient<Bag> client)
        {
            // The Bag is created before the request goes out, so MessageReceived has somewhere to
            // store the reply's commands.
            client.Bag = new Bag();
            server.Send(client, new CommandsNeededMessage());
        }

        public void ClientDisconnected(WebSocketClient<Bag> client)
        {
            // do nothing
        }

        public async Task MessageReceived(WebSocketClient<Bag> client, string messageName, byte[] message)
        {
            switch (messageName)
            {
                // messageName is the root "Name" property of the JSON. A null or unknown name
                // falls to default and is ignored.
                case nameof(SetCommandsMessage):

                    var setMessage = JSON.Deserialize<SetCommandsMessage>(message);
                    client.Bag.Commands = setMessage.Commands;
                    // Commands from whichever client sent last replace the grammar for everyone,
                    // because the previous grammar is unloaded.
                    speechToText.ReloadPhrases(setMessage.Commands);
                    break;

                default:
                    return;
            }
        }

        public async Task PhraseRecognized(string phrase)
        {
            if (server.Clients.Count == 0)
                return;

            // The server appends clients on connect and removes them on disconnect, so index 0 is
            // the oldest client still connected.
            var client = server.Clients[0];
            var message = new CommandRecognizedMessage()
            {
                Command = phrase
            };
            await server.Send(client, message);
        }
    }
}
