// Stand-in for Websockets (Websockets.Pcl): connections handed on to System.Net.WebSockets.ClientWebSocket.
// Open returns at once; connect and receive run in the background and raise the events from there.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Websockets
{
    public interface IWebSocketConnection
    {
        event Action OnOpened;
        event Action OnClosed;
        event Action<string> OnError;
        event Action<string> OnMessage;
        event Action<IWebSocketConnection> OnDispose;
        void Open(string url, string protocol = null, string authToken = null);
        void Send(string message);
    }

    public static class WebSocketFactory
    {
        static Func<IWebSocketConnection> create;

        // Called by the head's IWebsocketConnection.Link().
        public static void Init(Func<IWebSocketConnection> factory) => create = factory;

        public static IWebSocketConnection Create() => create != null ? create() : new WebSocketConnection();
    }

    public class WebSocketConnection : IWebSocketConnection
    {
        public event Action OnOpened;
        public event Action OnClosed;
        public event Action<string> OnError;
        public event Action<string> OnMessage;
#pragma warning disable CS0067 // nothing here disposes a connection
        public event Action<IWebSocketConnection> OnDispose;
#pragma warning restore CS0067

        ClientWebSocket socket;
        readonly SemaphoreSlim sending = new SemaphoreSlim(1);

        // Each Open starts a new socket; the protocol and token are not used by the app (it passes null).
        public void Open(string url, string protocol = null, string authToken = null)
        {
            var ws = new ClientWebSocket();
            socket = ws;
            Task.Run(() => Run(ws, url));
        }

        async Task Run(ClientWebSocket ws, string url)
        {
            try
            {
                await ws.ConnectAsync(new Uri(url), CancellationToken.None);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
                return;
            }
            OnOpened?.Invoke();
            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (true)
                {
                    var result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        var text = Encoding.UTF8.GetString(message.ToArray());
                        message.SetLength(0);
                        OnMessage?.Invoke(text);
                    }
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            OnClosed?.Invoke();
        }

        public void Send(string message)
        {
            var ws = socket;
            if (ws == null || ws.State != WebSocketState.Open)
                throw new InvalidOperationException("The websocket is not open.");
            sending.Wait();
            try
            {
                ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
            }
            finally
            {
                sending.Release();
            }
        }
    }
}
