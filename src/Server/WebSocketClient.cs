/*
 * Wraps one Watson connection. IpPort is the identity used for lookups and sends, and Bag holds
 * typed per-client state set by listeners.
 */
using WatsonWebsocket;

namespace VoiceAssistant.Server.Server
{
    public class WebSocketClient<TBag>
    {
        private readonly ClientConnectedEventArgs connectionInfo;

        public WebSocketClient(ClientConnectedEventArgs connectionInfo)
        {
            this.connectionInfo = connectionInfo;
        }

        public string IpPort => connectionInfo.IpPort;
        public TBag Bag { get; set; }
    }
}
