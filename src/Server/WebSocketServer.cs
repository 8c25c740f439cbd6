/*
 * Wraps WatsonWsServer and keeps a list of connected clients matched by IpPort. Connect,
 * disconnect and message events go to the listeners in registration order. For each message it
 * reads the root "Name", finds the client and awaits each listener in turn. Send serializes an
 * object to UTF-8 JSON and hands it to Watson. A listener added after a client connects does not
 * receive that client's ClientConnected.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using WatsonWebsocket;

namespace VoiceAssistant.Server.Server
{
    public class WebSocketServer<TBag>
    {
        private readonly WatsonWsServer watsonWebSocket;
        /// <summary>
        /// Kept in connect order; Coordinator relies on index 0 being the oldest client.
        /// </summary>
        private readonly List<WebSocketClient<TBag>> clients = new List<WebSocketClient<TBag>>();
        private readonly List<IWebSocketServerListener<TBag>> listeners = new List<IWebSocketServerListener<TBag>>();

        internal IReadOnlyList<WebSocketClient<TBag>> Clients => clients;

        public WebSocketServer(string ip, int port)
        {
            watsonWebSocket = new WatsonWsServer(ip, port, false);
            watsonWebSocket.ClientConnected += OnClientConnected;
            watsonWebSocket.ClientDisconnected += OnClientDisconnected;
            watsonWebSocket.MessageReceived += OnMessageReceived;
        }

        public Task Start()
        {
            watsonWebSocket.Start();
            return Task.CompletedTask;
        }
        
        public Task Send (WebSocketClient<TBag> client, object data)
        {
            var json = JSON.Serialize(data);
            // The returned task is already complete, so awaiting Send does not wait for delivery.
            watsonWebSocket.SendAsync(client.IpPort, json);
            return Task.CompletedTask;
        }

        public void AddListener (IWebSocketServerListener<TBag> listener)
        {
            listeners.Add(listener);
        }

        private void OnClientConnected(object sender, ClientConnectedEventArgs e)
        {
            var assistantClient = new WebSocketClient<TBag>(e);
            clients.Add(assistantClient);

            foreach (var listener in listeners)
            {
                listener.ClientConnected(assistantClient);
            }
        }

        private void OnClientDisconnected(object sender, ClientDisconnectedEventArgs e)
        {
            // A disconnect from an IpPort not in the list is ignored, and listeners are not told.
            var assistantClient = clients.Find(c => c.IpPort == e.IpPort);
            if (assistantClient == null)
                return;

            clients.Remove(assistantClient);

            foreach (var listener in listeners)
            {
                listener.ClientDisconnected(assistantClient);
            }
        }

        private async void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            var data = e.Data.Array;
            // This is null when the data is not a JSON object with a string "Name", but listeners
            // are still called with it.
            var messageName = JSON.ReadRootProperty(data, "Name");

            // Find returns null when no tracked client has this IpPort.
            var assistantClient = clients.Find(c => c.IpPort == e.IpPort);

            foreach (var listener in listeners)
            {
                // The handler is async void, so Watson does not wait for these listener calls.
                await listener.MessageReceived(assistantClient, messageName, data);
            }
        }
    }
}
