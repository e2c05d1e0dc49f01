// Stand-in for the POS server: its data (business, users, catalogue, tables, clients, notes), loaded from seed.json and kept in memory.
using CajaAdicional.Models;
using Newtonsoft.Json;

namespace PosServer
{
    /// <summary>
    /// Everything the server stores. Lock on the instance around every read-and-change.
    /// </summary>
    public sealed class State
    {
        public bool OnlyTableEmployer { get; set; }
        public Business Business { get; set; }
        public List<SeedUser> Users { get; set; } = new List<SeedUser>();
        public List<Places> Places { get; set; } = new List<Places>();
        public List<Tables> Tables { get; set; } = new List<Tables>();
        public List<Categorias> Categories { get; set; } = new List<Categorias>();
        public List<Inventario> Items { get; set; } = new List<Inventario>();
        public List<Clients> Clients { get; set; } = new List<Clients>();
        public List<Invoice> Invoices { get; set; } = new List<Invoice>();
        public List<Abonos> Abonos { get; set; } = new List<Abonos>();
        public List<TableOrders> TableOrders { get; set; } = new List<TableOrders>();

        /// <summary>Per DeviceInfo: the logged-in user and the place of its last GetTables.</summary>
        [JsonIgnore]
        public Dictionary<string, Session> Devices { get; } = new Dictionary<string, Session>();

        public static State Load(string path) => JsonConvert.DeserializeObject<State>(File.ReadAllText(path));
    }

    /// <summary>A user as the seed holds it: the app's Users plus the environment it works in (0 Clasic, 1 Restaurant, 2 Bar).</summary>
    public sealed class SeedUser
    {
        public int Environment { get; set; }
        public Users User { get; set; }
    }

    public sealed class Session
    {
        public SeedUser User { get; set; }
        public int PlaceID { get; set; }
    }
}
