// Stands in for the WatsonWebsocket package, which can't be had here: a small working WebSocket
// server on .NET's own HttpListener, with only the members that VoiceAssistant.Server calls.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace WatsonWebsocket
{
    public class WatsonWsServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, WebSocket> clients = new ConcurrentDictionary<string, WebSocket>();

        public event EventHandler<ClientConnectedEventArgs> ClientConnected;
        public event EventHandler<ClientDisconnectedEventArgs> ClientDisconnected;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public WatsonWsServer(string ip, int port, bool ssl)
        {
            listener.Prefixes.Add($"{(ssl ? "https" : "http")}://{ip}:{port}/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(AcceptClients);
        }

        /// <summary>
        /// Sends the bytes as one text message. A client that is not connected gets nothing.
        /// </summary>
        public Task SendAsync(string ipPort, byte[] data)
        {
            if (!clients.TryGetValue(ipPort, out var socket))
                return Task.CompletedTask;

            return socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        private async Task AcceptClients()
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                if (context.Request.IsWebSocketRequest)
                {
                    _ = Task.Run(() => Serve(context));
                    continue;
                }

                context.Response.StatusCode = 400;
                context.Response.Close();
            }
        }

        private async Task Serve(HttpListenerContext context)
        {
            var ipPort = context.Request.RemoteEndPoint.ToString();
            var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            clients[ipPort] = socket;
            ClientConnected?.Invoke(this, new ClientConnectedEventArgs(ipPort));

            try
            {
                var buffer = new byte[4096];
                var message = new MemoryStream();
                while (true)
                {
                    var received = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (received.MessageType == WebSocketMessageType.Close)
                        break;

                    message.Write(buffer, 0, received.Count);
                    if (!received.EndOfMessage)
                        continue;

                    MessageReceived?.Invoke(this, new MessageReceivedEventArgs(ipPort, new ArraySegment<byte>(message.ToArray())));
                    message.SetLength(0);
                }
            }
            finally
            {
                clients.TryRemove(ipPort, out _);
                ClientDisconnected?.Invoke(this, new ClientDisconnectedEventArgs(ipPort));
            }

            // The close is answered once the client is gone, so a client whose close completed
            // is no longer known here.
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            socket.Dispose();
        }
    }

    public class ClientConnectedEventArgs : EventArgs
    {
        public ClientConnectedEventArgs(string ipPort)
        {
            IpPort = ipPort;
        }

        public string IpPort { get; }
    }

    public class ClientDisconnectedEventArgs : EventArgs
    {
        public ClientDisconnectedEventArgs(string ipPort)
        {
            IpPort = ipPort;
        }

        public string IpPort { get; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(string ipPort, ArraySegment<byte> data)
        {
            IpPort = ipPort;
            Data = data;
        }

        public string IpPort { get; }
        public ArraySegment<byte> Data { get; }
    }
}
