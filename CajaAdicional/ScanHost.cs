/*
 * Probes one address for a websocket listener. The constructor links the platform websocket
 * service, builds the URL on port 21021 and subscribes to the client's events, then TryConnect
 * opens the connection. A successful open passes the host string to CallBack, and open, close,
 * error and client disposal all end by setting Disposed.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Net.Http;

namespace CajaAdicional
{
    public class ScanHost : IDisposable
    {
        private int port = 21021;
        private string host;
        private string url = "";
        public EventHandler<object> CallBack;

        protected bool Disposed { get; private set; }

        private Websockets.IWebSocketConnection client;

        public ScanHost(string address, bool resolveNames = false)
        {
            host = address;
            // Config runs before Init so the platform service is linked before WebSocketFactory
            // creates the client.
            Config();
            Init();
        }

        void Config()
        {
            DependencyService.Get<Interface.IWebsocketConnection>().Link();
        }
        void Init()
        {
            url = $"ws://{host}:{port}/TeltelinPOS";

            client = Websockets.WebSocketFactory.Create();

            client.OnOpened += Client_OnOpened;
            client.OnClosed += Client_OnClosed;
            client.OnError += Client_OnError;
            client.OnDispose += Client_OnDispose;
        }

        public async Task TryConnect()
        {
            try
            {
                // Exceptions from Open are discarded, so the call itself reports nothing and only
                // CallBack signals success.
                client.Open(url, null, null);
            }
            catch (Exception) { }
        }

        void Client_OnDispose(Websockets.IWebSocketConnection obj)
        {
            Dispose();
        }

        void Client_OnError(String obj)
        {
            Dispose();
        }

        void Client_OnClosed()
        {
            Dispose();
        }

        void Client_OnOpened()
        {
            if (CallBack != null)
                CallBack(null, host);

            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
        }
    }
}
