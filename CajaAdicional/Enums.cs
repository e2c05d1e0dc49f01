namespace CajaAdicional
{
    /// <summary>
    /// Working mode sent by the server at login: Clasic is the counter sale, Restaurant and Bar
    /// work on tables.
    /// </summary>
    public enum TypeEnvironment
    {
        Clasic = 0,
        Restaurant = 1,
        Bar = 2
    }

    public enum PayType
    {
        Money = 0,
        CreditCard = 1
    }

    /// <summary>
    /// Inventario.TypeUnit values as the converters and the printer read them.
    /// </summary>
    public enum TypeUnits
    {
        Default = 0,
        Kilos = 1,
        Litros = 2,
        Grupo = 3,
        Metros = 4,
        Combo = 5,
        ComboBox = 5
    }

    /// <summary>
    /// The same TypeUnit values as the sale screen reads them: g, container and unidades2 are
    /// the weighed units (Kilos, Litros, Metros).
    /// </summary>
    public enum ItemType
    {
        unidades = 0,
        g = 1,
        container = 2,
        unidades2 = 4,
        combo = 5
    }

    public enum ComboOption
    {
        Unica = 0,
        Multiple = 1
    }

    public enum PlatformOS
    {
        Android,
        IOS
    }
}

namespace CajaAdicional.Socket
{
    /// <summary>
    /// Message types of the websocket protocol, sent as their int value in WebMessage.Type.
    /// </summary>
    public enum WebType
    {
        Login, LoginOK, Logout, Alert, TokenInvalid,
        GetCategories, GetInventary, GetMoreInventary, SetItemToSell, GetItemScanner,
        GetTables, GetTable, GetTableOrder, TableUpdate, TableKDA, PrintTable, CreateTable,
        CreateSell, CreateSellOK, CreateOrden, CreateOrdenOK,
        GetFilterClient, SetNewClient, SetUpdateClient,
        GetNotesPending, SearchNote, GetNoteAbonos, SetNoteAbono, DeleteNoteAbono, Print
    }
}

namespace CajaAdicional.Bluetooth
{
    /// <summary>
    /// ESC/POS justification values (ESC a n).
    /// </summary>
    public enum TEXTALIGNMENT
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    /// <summary>
    /// ESC/POS barcode systems (GS k m).
    /// </summary>
    public enum BARCODE
    {
        CODE128 = 73
    }
}
