// Stand-in for the POS server: one handler per message the client sends, each computing its reply from the stored state.
using CajaAdicional.Models;
using CajaAdicional.Socket;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PosServer
{
    public sealed partial class Server
    {
        /// <summary>Items per GetInventary / GetMoreInventary page.</summary>
        public const int PageSize = 20;

        void Handle(WebMessage msg, List<(bool All, string Frame)> outgoing)
        {
            var s = State;
            var dev = msg.DeviceInfo ?? "";
            var data = msg.Data == null ? null : JToken.FromObject(msg.Data); // objects arrive as JToken, bare values as CLR values
            bool none = data == null || data.Type == JTokenType.Null;
            T D<T>() => none ? throw new InvalidDataException("faltan los datos") : data.ToObject<T>();
            string Text() => none ? "" : data.ToObject<string>() ?? "";
            void Reply(WebType t, object d) => outgoing.Add((false, Frame(t, d)));
            void Alert(string message) => Reply(WebType.Alert, new WebAlert { Title = "Aviso", Message = message });
            void BroadcastTables(int place) => outgoing.Add((true, Frame(WebType.TableUpdate, TablesOf(place))));

            switch ((WebType)msg.Type)
            {
                case WebType.Login:
                {
                    var code = D<WebPOSLogin>().Code;
                    var u = s.Users.FirstOrDefault(x => !string.IsNullOrEmpty(code) && x.User.Code == code);
                    if (u == null) { Alert("Código incorrecto."); break; }
                    Device(dev).User = u;
                    var user = JObject.FromObject(u.User);
                    user.Remove("Password");
                    Reply(WebType.LoginOK, new WebData { Data = { u.Environment, user, s.Places, s.OnlyTableEmployer } });
                    break;
                }
                case WebType.Logout:
                    s.Devices.Remove(dev);
                    Reply(WebType.Logout, "");
                    break;
                case WebType.GetCategories:
                    Reply(WebType.GetCategories, s.Categories);
                    break;
                case WebType.GetInventary:
                    Reply(WebType.GetInventary, Page(D<Categorias>().Id, 0));
                    break;
                case WebType.GetMoreInventary:
                {
                    var w = D<WebData>();
                    Reply(WebType.GetMoreInventary, Page(As<Categorias>(w.Data[0]).Id, As<int>(w.Data[1])));
                    break;
                }
                case WebType.SetItemToSell:
                {
                    var tapped = As<Inventario>(D<WebData>().Data[1]);
                    var item = s.Items.FirstOrDefault(i => i.Id == tapped.Id);
                    if (item == null) { Alert("El artículo no existe."); break; }
                    Reply(WebType.SetItemToSell, item);
                    break;
                }
                case WebType.GetItemScanner:
                {
                    var code = As<string>(D<WebData>().Data[1])?.Trim();
                    var item = s.Items.FirstOrDefault(i => !string.IsNullOrEmpty(code) && (i.Codigo == code || i.SKU == code));
                    if (item == null) Alert($"Artículo con código {code} no encontrado.");
                    else Reply(WebType.GetItemScanner, item);
                    break;
                }
                case WebType.GetTables:
                {
                    var place = D<int>();
                    Device(dev).PlaceID = place;
                    Reply(WebType.GetTables, TablesOf(place));
                    break;
                }
                case WebType.GetTable:
                {
                    var t = Table(As<int>(D<WebData>().Data[0]));
                    if (t == null) Alert("La mesa no existe.");
                    else Reply(WebType.GetTable, t);
                    break;
                }
                case WebType.GetTableOrder:
                {
                    var t = Table(D<Tables>().ID);
                    if (t == null) { Alert("La mesa no existe."); break; }
                    Reply(WebType.GetTableOrder, new WebTableData
                    {
                        Client = s.Clients.FirstOrDefault(c => c.ID == t.ClientID),
                        Anotacion = t.Anotation ?? "",
                        Items = string.IsNullOrEmpty(t.Items) ? "[]" : t.Items
                    });
                    break;
                }
                case WebType.TableUpdate:
                {
                    var n = D<Tables>();
                    var t = Table(n.ID);
                    if (t == null) { Alert("La mesa no existe."); break; }
                    n.PlaceID = t.PlaceID;
                    n.Items ??= "";
                    s.Tables[s.Tables.IndexOf(t)] = n;
                    BroadcastTables(n.PlaceID);
                    break;
                }
                case WebType.TableKDA:
                {
                    var t = Table(D<Tables>().ID);
                    if (t == null) { Alert("La mesa no existe."); break; }
                    var lines = Lines(t.Items);
                    if (lines.Count > 0)
                    {
                        foreach (var l in lines) l.isKDA = l.isPrint = true;
                        t.Items = JsonConvert.SerializeObject(lines);
                    }
                    if (t.Status == 1) t.Status = 2;
                    BroadcastTables(t.PlaceID);
                    break;
                }
                case WebType.PrintTable:
                {
                    if (none) break; // counter mode sends no table
                    var t = Table(D<Tables>().ID);
                    var lines = Lines(t?.Items);
                    if (t == null || t.Status == 0 || lines.Count == 0) { Alert("La mesa está libre, no hay nota que imprimir."); break; }
                    WeighedUnits(lines);
                    var total = lines.Sum(l => l.Price);
                    var tax = lines.Where(l => l.TypeImpuesto == 0 && l.Iva > 0).Sum(l => Math.Round(l.Price / (1 + l.Iva / 100m) * l.Iva / 100m, 2));
                    var added = lines.Where(l => l.TypeImpuesto == 1 && l.Iva > 0).Sum(l => l.Iva / 100m * l.Price); // as the sale screen's TaxAgregado
                    var now = DateTime.Now;
                    var client = s.Clients.FirstOrDefault(c => c.ID == t.ClientID) ?? DefaultClient();
                    var inv = new Invoice
                    {
                        InvoiceCode = "M" + t.ID, Date = now, Fecha = now.ToString("yyyy-MM-dd"), Time = now.ToString("HH:mm:ss"),
                        Employee = t.Employee ?? "", Client = client.Name, Description = t.Anotation ?? "", Paid = 0,
                        Total = total + added, Impuesto = tax + added, SubTotal = total - tax, Items = JsonConvert.SerializeObject(lines), Moneys = "[]"
                    };
                    Reply(WebType.Print, new WebPOSPrint { Invoice = inv, Client = client, Business = s.Business, Historial = null, Abonos = new List<Abonos>() });
                    break;
                }
                case WebType.CreateTable:
                {
                    var n = D<Tables>();
                    if (string.IsNullOrWhiteSpace(n.Name)) { Alert("El nombre de la mesa es requerido."); break; }
                    n.ID = Next(s.Tables.Select(x => x.ID));
                    n.PlaceID = Device(dev).PlaceID;
                    n.Name = n.Name.Trim();
                    n.Items ??= "";
                    n.Anotation ??= "";
                    n.Employee ??= "";
                    s.Tables.Add(n);
                    Reply(WebType.CreateTable, n); // fires and clears the dialog's callback first
                    Reply(WebType.GetTables, TablesOf(n.PlaceID));
                    BroadcastTables(n.PlaceID);
                    break;
                }
                case WebType.CreateSell:
                {
                    var sell = D<WebPOSSell>();
                    var lines = Lines(sell.Items?.ToString());
                    if (lines.Count == 0) { Alert("No hay artículos en la venta."); break; }
                    var employee = As<Users>(sell.Employee);
                    var moneys = As<List<MoneyItem>>(sell.Moneys) ?? new List<MoneyItem>();
                    WeighedUnits(lines);
                    foreach (var l in lines.Where(l => l.Inventariar)) TakeStock(l);
                    bool paid = sell.isPayed == 1;
                    var now = DateTime.Now;
                    var inv = new Invoice
                    {
                        ID = Next(s.Invoices.Select(x => x.ID)), UserID = employee?.ID ?? 0,
                        InvoiceCode = (s.Business.StartNotes + s.Invoices.Count).ToString("0000000"),
                        Description = sell.Anotacion ?? "", Fecha = now.ToString("yyyy-MM-dd"), Date = now, Time = now.ToString("HH:mm:ss"),
                        SubTotal = sell.SubTotal, Total = sell.Total, Impuesto = sell.Impuesto, Employee = employee?.Name ?? "",
                        Paid = paid ? 1 : 0, Payed = sell.Recibido, Change = paid ? sell.Cambio : 0,
                        PayType = moneys.Count > 0 ? (int)moneys[0].Type : 0,
                        Items = JsonConvert.SerializeObject(lines), Moneys = JsonConvert.SerializeObject(moneys),
                        Client = As<Clients>(sell.Client)?.Name ?? DefaultClient().Name
                    };
                    s.Invoices.Add(inv);
                    if (!paid && moneys.Count > 0)
                    {
                        foreach (var m in moneys)
                            s.Abonos.Add(new Abonos { ID = Next(s.Abonos.Select(x => x.ID)), InvoiceID = inv.ID, Date = now, Type = (int)m.Type, Total = m.Total - m.Change });
                        Settle(inv);
                    }
                    Reply(WebType.CreateSellOK, inv);
                    var table = Table(As<Tables>(sell.Table)?.ID ?? 0);
                    if (table != null)
                    {
                        table.Items = "";
                        table.Status = 0;
                        table.UserID = 0;
                        table.ClientID = 0;
                        table.Employee = "";
                        table.Anotation = "";
                        table.IsTimer = false;
                        table.Total = 0;
                        BroadcastTables(table.PlaceID);
                    }
                    break;
                }
                case WebType.CreateOrden:
                {
                    var orden = D<WebPOSOrden>();
                    var row = new TableOrders
                    {
                        id = Next(s.TableOrders.Select(x => x.id)), TableID = As<Tables>(orden.Table)?.ID ?? 0,
                        Items = orden.Items?.ToString() ?? "[]", Payed = false, Total = orden.Total
                    };
                    s.TableOrders.Add(row);
                    Reply(WebType.CreateOrdenOK, row);
                    break;
                }
                case WebType.GetFilterClient:
                {
                    var q = Text();
                    Reply(WebType.GetFilterClient, s.Clients.Where(c => Has(q, c.Name, c.RazonSocial, c.RFC, c.ClientID)).ToList());
                    break;
                }
                case WebType.SetNewClient:
                {
                    var c = D<Clients>();
                    if (string.IsNullOrWhiteSpace(c.Name)) { Alert("El nombre del cliente es requerido."); break; }
                    c.ID = Math.Max(2, Next(s.Clients.Select(x => x.ID)));
                    s.Clients.Add(c);
                    Reply(WebType.SetNewClient, c);
                    break;
                }
                case WebType.SetUpdateClient:
                {
                    var c = D<Clients>();
                    var i = s.Clients.FindIndex(x => x.ID == c.ID);
                    if (i < 0) { Alert("El cliente no existe."); break; }
                    s.Clients[i] = c;
                    Reply(WebType.SetUpdateClient, c);
                    break;
                }
                case WebType.GetNotesPending:
                    Reply(WebType.GetNotesPending, new WebData { Data = { Pending("") } });
                    break;
                case WebType.SearchNote:
                    Reply(WebType.GetNotesPending, new WebData { Data = { Pending(Text()) } });
                    break;
                case WebType.GetNoteAbonos:
                {
                    var inv = Note(D<Invoice>().ID);
                    if (inv == null) { Alert("La nota no existe."); break; }
                    Reply(WebType.GetNoteAbonos, AbonosOf(inv.ID));
                    break;
                }
                case WebType.SetNoteAbono:
                {
                    var rows = D<List<Abonos>>();
                    var inv = rows.Count > 0 ? Note(rows[0].InvoiceID) : null;
                    if (inv == null) { Alert("La nota no existe."); break; }
                    foreach (var a in rows.Where(a => a.ID == 0))
                    {
                        a.ID = Next(s.Abonos.Select(x => x.ID));
                        a.InvoiceID = inv.ID;
                        if (a.Date == default) a.Date = DateTime.Now;
                        s.Abonos.Add(a);
                    }
                    Settle(inv);
                    Reply(WebType.GetNoteAbonos, AbonosOf(inv.ID));
                    break;
                }
                case WebType.DeleteNoteAbono:
                {
                    var a = D<Abonos>();
                    if (a.ID != 0) s.Abonos.RemoveAll(x => x.ID == a.ID);
                    var inv = Note(a.InvoiceID);
                    if (inv == null) { Alert("La nota no existe."); break; }
                    inv.Payed = AbonosOf(inv.ID).Sum(x => x.Total);
                    Reply(WebType.GetNoteAbonos, AbonosOf(inv.ID));
                    break;
                }
                case WebType.Print:
                {
                    var code = Text();
                    var inv = s.Invoices.FirstOrDefault(i => i.InvoiceCode == code);
                    if (inv == null) { Alert($"La nota {code} no existe."); break; }
                    Reply(WebType.Print, new WebPOSPrint
                    {
                        Invoice = inv, Client = s.Clients.FirstOrDefault(c => c.Name == inv.Client) ?? DefaultClient(),
                        Business = s.Business, Historial = null, Abonos = AbonosOf(inv.ID)
                    });
                    break;
                }
                default:
                    Alert($"Mensaje no soportado: {msg.Type}.");
                    break;
            }
        }

        Session Device(string dev)
        {
            if (!State.Devices.TryGetValue(dev, out var session))
                State.Devices[dev] = session = new Session { PlaceID = State.Places.FirstOrDefault()?.ID ?? 0 };
            return session;
        }

        List<Inventario> Page(int category, int from) => State.Items.Where(i => i.Category == category).Skip(from).Take(PageSize).ToList();

        List<Tables> TablesOf(int place) => State.Tables.Where(t => t.PlaceID == place).ToList();

        Tables Table(int id) => State.Tables.FirstOrDefault(t => t.ID == id);

        Invoice Note(int id) => State.Invoices.FirstOrDefault(i => i.ID == id);

        List<Abonos> AbonosOf(int invoice) => State.Abonos.Where(a => a.InvoiceID == invoice).ToList();

        Clients DefaultClient() => State.Clients.First(c => c.ID == 1);

        /// <summary>Notes still owing money (Paid 0 and abonos below Total), filtered by code, client or annotation.</summary>
        List<Invoice> Pending(string q) => State.Invoices
            .Where(i => i.Paid == 0 && AbonosOf(i.ID).Sum(a => a.Total) < i.Total && (q == "" || Has(q, i.InvoiceCode, i.Client, i.Description)))
            .ToList();

        /// <summary>Payed follows the abonos; once they cover the Total the note is paid.</summary>
        void Settle(Invoice inv)
        {
            inv.Payed = AbonosOf(inv.ID).Sum(a => a.Total);
            if (inv.Payed >= inv.Total) inv.Paid = 1;
        }

        /// <summary>Takes a sold line off the stock of its catalogue item, or of the group variant with that Id.</summary>
        void TakeStock(Inventario line)
        {
            var item = State.Items.FirstOrDefault(i => i.Id == line.Id);
            if (item != null)
            {
                if (item.Inventariar) item.Units -= line.Units;
                return;
            }
            foreach (var group in State.Items.Where(i => i.TypeUnit == 3))
            {
                var variants = Lines(group.Items);
                var v = variants.FirstOrDefault(x => x.Id == line.Id);
                if (v == null) continue;
                if (v.Inventariar) v.Units -= line.Units;
                group.Items = JsonConvert.SerializeObject(variants);
                return;
            }
        }

        /// <summary>The printer prices Kilos and Litros lines from UnitPeso (grams or ml).</summary>
        static void WeighedUnits(List<Inventario> lines)
        {
            foreach (var l in lines.Where(l => l.TypeUnit == 1 || l.TypeUnit == 2))
                l.UnitPeso = l.Units * 1000;
        }

        static List<Inventario> Lines(string json) =>
            string.IsNullOrEmpty(json) ? new List<Inventario>() : JsonConvert.DeserializeObject<List<Inventario>>(json) ?? new List<Inventario>();

        static int Next(IEnumerable<int> ids) => ids.DefaultIfEmpty(0).Max() + 1;

        static bool Has(string q, params string[] fields) => fields.Any(f => f != null && f.Contains(q, StringComparison.OrdinalIgnoreCase));
    }
}
