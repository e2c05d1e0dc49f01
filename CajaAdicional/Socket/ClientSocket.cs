/*
 * Keeps one WebSocket connection to a POS server and exchanges encrypted JSON messages over it.
 * Each constructor takes the host from settings or from its argument, links the platform socket
 * support, builds the ws URL and subscribes to the connection's events, which keep IsConnected up
 * to date. Outgoing calls wrap a WebType code, the payload and the device id in a WebMessage,
 * serialize it and encrypt it with Seguridad. Incoming frames are decrypted, deserialized and
 * dispatched on the main thread to a Functions handler class picked by Type. CallBack holds one
 * pending reply handler at a time, invoked and cleared when a reply arrives.
 */
using System;
using System.Threading.Tasks;
using CajaAdicional.Security;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Websockets;
using Xamarin.Forms;

namespace CajaAdicional.Socket
{
    public class ClientSocket
    {
        IWebSocketConnection client;
        public bool IsConnected { get; private set; }
        /// <summary>
        /// Guards Connect so only one open attempt runs per 15-second window.
        /// </summary>
        bool isconnecting;
        string url;

        /// <summary>
        /// Only one reply handler can wait at a time. Each async SendMessage overwrites it, so an
        /// earlier caller whose reply has not yet come is never called through this property.
        /// </summary>
        public EventHandler<object> CallBack { get; set; }

        string host = "";
        int port = 21021;
        public ClientSocket()
        {
            host = Helpers.Settings.Address;
            // The platform link is made before Init asks WebSocketFactory for a connection.
            Config();
            Init();
        }

        public ClientSocket(string address)
        {
            host = address;
            Config();
            Init();
        }

        void Config()
        {
            DependencyService.Get<Interface.IWebsocketConnection>().Link();
        }

        void Init()
        {
            IsConnected = false;
            url = "ws://" + host + ":" + port + "/TeltelinPOS";
            client = WebSocketFactory.Create();

            client.OnMessage += Client_OnMessage;
            client.OnOpened += Client_OnOpened;
            client.OnClosed += Client_OnClosed;
            client.OnError += Client_OnError;
            client.OnDispose += Client_OnDispose;
        }

        private void Client_OnDispose(IWebSocketConnection obj)
        {
            Console.WriteLine("[OnDispose]: " + obj);
        }

        private void Client_OnError(string msg)
        {
            IsConnected = false;
            // Hides any loading dialog, so a busy indicator shown while waiting is not left on
            // screen after the error.
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            Console.WriteLine("[OnError]: " + msg);
        }

        private void Client_OnClosed()
        {
            IsConnected = false;
            Console.WriteLine("[OnClosed]");
        }

        private void Client_OnOpened()
        {
            // This is the only place IsConnected becomes true; Connect itself does not set it.
            IsConnected = true;
        }

        private void Client_OnMessage(string data)
        {
            try
            {
                // Empty frames are skipped. Decryption and parsing errors are swallowed by the
                // catch below, so a bad frame is dropped without reaching any handler.
                if (!string.IsNullOrEmpty(data))
                {
                    data = Seguridad.Desencriptar(data);
                    WebMessage msg = JsonConvert.DeserializeObject<WebMessage>(data);
                    // A frame that does not decrypt to a message gives null, and is dropped here.
                    if (msg != null)
                        OnReceived(msg);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fire-and-forget: Open is started and isconnecting stays set for 15 seconds. A call at 0
        /// s opens, a call at 10 s is ignored, and one at 16 s opens again. Success shows up later
        /// through OnOpened, not when this method returns.
        /// </summary>
        public async void Connect()
        {
            try
            {
                if (isconnecting == false)
                {
                    isconnecting = true;
                    client.Open(url);
                    await Task.Delay(TimeSpan.FromSeconds(15));
                    isconnecting = false;
                }

            }
            catch (Exception)
            {
                IsConnected = false;
            }
        }

        /// <summary>
        /// Sends without touching CallBack. A two-argument call binds to this overload rather than
        /// the async one, because C# prefers the candidate that needs no default argument.
        /// </summary>
        public void SendMessage(WebType type, object data)
        {

            try
            {
                string json = JsonConvert.SerializeObject(new WebMessage() { Type = (int)type, Data = data, DeviceInfo = CrossDeviceInfo.Current.Id });
                json = Seguridad.Encriptar(json);
                client.Send(json);
            }
            catch (Exception)
            {
                // A send failure is taken as a lost connection.
                IsConnected = false;
            }
        }

        public async Task SendMessage(WebType type, object data, EventHandler<object> callback = null)
        {
            try
            {
                string json = JsonConvert.SerializeObject(new WebMessage() { Type = (int)type, Data = data, DeviceInfo = CrossDeviceInfo.Current.Id });
                // Stored before Send, so a reply that arrives quickly already finds the handler.
                CallBack = callback;
                json = Seguridad.Encriptar(json);
                client.Send(json);
                await Task.Delay(10);
            }
            catch (Exception)
            {
                if (callback != null)
                {
                    // On failure the caller's handler is called at once with two nulls, the same
                    // shape the default dispatch branch uses, so a waiting caller is released.
                    callback(null, null);
                }
                await Task.Delay(10);
                callback = null;
            }
        }

        void OnReceived(WebMessage msg)
        {
            // Marshalled to the main thread because most handlers update pages or show dialogs.
            // The int Type is cast to WebType, so any code without a named case falls to default.
            Device.BeginInvokeOnMainThread(() =>
            {
                switch ((WebType)msg.Type)
                {
                    // Each case constructs a handler whose constructor does all the work; the
                    // object itself is discarded.
                    case WebType.LoginOK:
                        new Functions.onWebLoginOK(msg);
                        break;
                    case WebType.Logout:
                        new Functions.onLogout(msg);
                        break;
                    case WebType.Alert:
                        new Functions.onAlert(msg);
                        break;
                    case WebType.GetCategories:
                        new Functions.onGetCategories(msg);
                        break;
                    case WebType.GetInventary:
                        new Functions.onGetInventary(msg);
                        break;
                    case WebType.GetMoreInventary:
                        new Functions.onGetMoreInventary(msg);
                        break;
                    case WebType.GetTables:
                        new Functions.onGetTables(msg);
                        break;
                    case WebType.GetTableOrder:
                        new Functions.onGetTableOrder(msg);
                        break;
                    case WebType.CreateSellOK:
                        new Functions.onCreateSellOK(msg);
                        break;
                    case WebType.CreateOrdenOK:
                        new Functions.onCreateOrdenOK(msg);
                        break;
                    case WebType.GetItemScanner:
                        new Functions.onGetItemScanner(msg);
                        break;
                    case WebType.GetFilterClient:
                        new Functions.onGetFilterClient(msg);
                        break;
                    case WebType.SetNewClient:
                        new Functions.onSetNewClient(msg);
                        break;
                    case WebType.SetUpdateClient:
                        new Functions.onSetUpdateClient(msg);
                        break;

                    case WebType.TableUpdate:
                        new Functions.onTableUpdate(msg);
                        break;
                    case WebType.Print:
                        new Functions.onPrint(msg);
                        break;
                    case WebType.GetNotesPending:
                        new Functions.onGetNotesPending(msg);
                        break;
                    case WebType.GetNoteAbonos:
                        new Functions.onGetNoteAbonos(msg);
                        break;

                    case WebType.GetTable:
                        new Functions.onGetTable(msg);
                        break;
                    case WebType.SetItemToSell:
                        new Functions.onItemToSell(msg);
                        break;
                    // TokenInvalid and Login are ignored and leave any pending CallBack in place.
                    case WebType.TokenInvalid:
                        break;
                    case WebType.Login:
                        break;
                    default:
                        // Any other type, including unknown codes, releases the pending CallBack
                        // with two nulls and clears it.
                        if (CallBack != null)
                        {
                            CallBack(null, null);
                            CallBack = null;
                        }
                        break;
                }
            });
        }
    }

    /// <summary>
    /// Envelope used in both directions; SendMessage leaves Version at 0. On receipt, Data holds a
    /// JSON token, which handlers turn back into text with ToString and parse into the model they
    /// expect.
    /// </summary>
    public class WebMessage
    {
        public int Type { get; set; }
        public decimal Version { get; set; }
        public object Data { get; set; }
        public string DeviceInfo { get; set; }
    }

    public class WebPOSLogin
    {
        public string Code { get; set; }
    }

    public class WebUser
    {
        public string name { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// Positional payload: handlers read Data by index, so element order is part of the message
    /// format.
    /// </summary>
    public class WebData
    {
        public System.Collections.Generic.List<object> Data { get; set; }

        public WebData()
        {
            Data = new System.Collections.Generic.List<object>();
        }
    }

    public class WebAlert
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    public class WebPOSOrden
    {
        public object Table { get; set; }
        public object Client { get; set; }
        public object Employee { get; set; }
        public string Anotacion { get; set; }
        public object Items { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Impuesto { get; set; }
        public decimal Total { get; set; }
    }

    public class WebPOSSell
    {
        public int isPayed { get; set; }
        public object Items { get; set; }
        public string Anotacion { get; set; }
        public object Employee { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public decimal Impuesto { get; set; }
        public decimal Recibido { get; set; }
        public decimal Cambio { get; set; }
        public object Moneys { get; set; }
        public object Client { get; set; }
        public object Table { get; set; }
    }

    /// <summary>
    /// Each member holds nested JSON that onPrint parses separately; onPrint does not read
    /// Historial.
    /// </summary>
    public class WebPOSPrint
    {
        public object Invoice { get; set; }
        public object Client { get; set; }
        public object Business { get; set; }
        public object Historial { get; set; }
        public object Abonos { get; set; }
    }

    /// <summary>
    /// onGetTableOrder parses Client and Items separately, and either may be absent.
    /// </summary>
    public class WebTableData
    {
        public object Client { get; set; }
        public string Anotacion { get; set; }
        public object Items { get; set; }
    }
}
