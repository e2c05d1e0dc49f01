// Stand-in for the POS server: a websocket server on 127.0.0.1 whose text frames are base64 3DES (the app's Seguridad) of a JSON WebMessage.
using System.Net;
using System.Net.WebSockets;
using System.Text;
using CajaAdicional.Security;
using CajaAdicional.Socket;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PosServer
{
    public sealed partial class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly List<Conn> conns = new List<Conn>();
        static readonly JsonSerializerSettings Incoming = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public State State { get; }

        Server(State state)
        {
            State = state;
        }

        /// <summary>Loads the seed and listens on http://127.0.0.1:21021/ (any path), the app's port, for websocket clients.</summary>
        public static Server Start(string seedPath)
        {
            var server = new Server(State.Load(seedPath));
            server.listener.Prefixes.Add("http://127.0.0.1:21021/");
            server.listener.Start();
            _ = server.AcceptLoop();
            return server;
        }

        public void Stop()
        {
            lock (conns)
                foreach (var c in conns)
                    c.Ws.Abort();
            listener.Close();
        }

        /// <summary>Sends one frame to every connection, as the POS server pushes an event unasked.</summary>
        public Task Push(WebType type, object data) => PushFrame(Frame(type, data));

        /// <summary>Sends one text frame as it stands to every connection, such as a frame that holds no message.</summary>
        public Task PushFrame(string frame)
        {
            lock (conns) return Task.WhenAll(conns.Select(c => c.Send(frame)).ToArray());
        }

        async Task AcceptLoop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch { return; }
                _ = Serve(ctx);
            }
        }

        async Task Serve(HttpListenerContext ctx)
        {
            if (!ctx.Request.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = 400;
                ctx.Response.Close();
                return;
            }
            Conn c = null;
            try
            {
                c = new Conn((await ctx.AcceptWebSocketAsync(null)).WebSocket);
                lock (conns) conns.Add(c);
                var buf = new byte[16384];
                var msg = new MemoryStream();
                while (true)
                {
                    var r = await c.Ws.ReceiveAsync(buf, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        await c.Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        break;
                    }
                    msg.Write(buf, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    var text = Encoding.UTF8.GetString(msg.ToArray());
                    msg.SetLength(0);
                    await OnFrame(c, text);
                }
            }
            catch { } // abrupt disconnects end the connection quietly
            finally
            {
                if (c != null)
                {
                    lock (conns) conns.Remove(c);
                    c.Ws.Dispose();
                }
            }
        }

        /// <summary>Handles one message under the state lock, then sends its replies (to this socket) and broadcasts (to all) in order.</summary>
        async Task OnFrame(Conn c, string text)
        {
            var outgoing = new List<(bool All, string Frame)>();
            lock (State)
            {
                try
                {
                    var msg = JsonConvert.DeserializeObject<WebMessage>(Seguridad.Desencriptar(text), Incoming)
                        ?? throw new InvalidDataException("el mensaje no se pudo descifrar");
                    Handle(msg, outgoing);
                }
                catch (Exception e)
                {
                    outgoing.Clear();
                    outgoing.Add((false, Frame(WebType.Alert, new WebAlert { Title = "Error", Message = "No se pudo procesar la solicitud: " + e.Message })));
                }
            }
            foreach (var (all, frame) in outgoing)
            {
                if (!all)
                {
                    await c.Send(frame);
                    continue;
                }
                Conn[] targets;
                lock (conns) targets = conns.ToArray();
                foreach (var t in targets)
                {
                    if (t == c) await t.Send(frame);
                    else _ = t.Send(frame);
                }
            }
        }

        static string Frame(WebType type, object data) =>
            Seguridad.Encriptar(JsonConvert.SerializeObject(new WebMessage { Type = (int)type, Version = 0, Data = data, DeviceInfo = "" }));

        static T As<T>(object o) => o == null ? default : JToken.FromObject(o).ToObject<T>();

        sealed class Conn
        {
            public readonly WebSocket Ws;
            readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

            public Conn(WebSocket ws)
            {
                Ws = ws;
            }

            public async Task Send(string frame)
            {
                await gate.WaitAsync();
                try { await Ws.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None); }
                catch { } // a socket that went away simply misses the frame
                finally { gate.Release(); }
            }
        }
    }
}
