/*
 * A point-of-sale sale screen built entirely in code: a cart list, a catalog panel that switches
 * between categories and items, and a footer with the client, the total and the Ordenar/Cobrar
 * buttons. Catalog and item requests go to the server through Globals.client.SendMessage, and the
 * lists are refilled through the public Reload/MoreItems methods, which replace the bound
 * collections. ItemToSell prices an item for the current client, sends groups, combos and weighed
 * items to popups, merges repeated unit lines and recomputes CurrentTotal through Total. When
 * built for a table, the cart is read from the table's JSON and written back by onSaveTable before
 * being sent to the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CajaAdicional.Dictionary;
using CajaAdicional.Models;
using CajaAdicional.Popups;
using CajaAdicional.Socket;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    public partial class MainPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Set in the constructor and again in OnAppearing, so it points at the MainPage instance
        /// most recently built or shown.
        /// </summary>
        public static MainPage MainSell { get; private set; }
        #region Propiedades

        /// <summary>
        /// These three fields back bound collections that the Reload methods replace outright,
        /// which is why the matching ListView ItemsSource is reassigned each time as well.
        /// </summary>
        private ObservableCollection<Categorias> _catItems = null;
        private ObservableCollection<Inventario> _items = null;
        private ObservableCollection<Inventario> _sellItems = null;
        private string _employed = null;
        private string _currentNote = null;
        private string _anotacion = null;
        /// <summary>
        /// True while the item panel is shown in place of the category list; ReloadItems sets it,
        /// and ReloadCategory and onItemBack clear it.
        /// </summary>
        private bool isOpenItems = false;
        private decimal _total;
        /// <summary>
        /// Total subtracts this as a plain amount, while TaxWithDescuento reads it as a percentage
        /// of the tax.
        /// </summary>
        private decimal Descuento = 0;
        /// <summary>
        /// Paging guard: LoadItems sets it when it schedules a request and the timer callback
        /// clears it, so onItemsAppearing does not queue a second request meanwhile.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// The last tapped category; LoadItems sends it again to page further items of the same
        /// category.
        /// </summary>
        private Categorias categorie;

        /// <summary>
        /// Each command is created on first read and cached in its field below, so every binding
        /// gets the same instance; the toolbar items in InitializeComponent bind to these by
        /// property name.
        /// </summary>
        public Command onScanItemCommand => _onScanItemCommand ?? (_onScanItemCommand = new Command(async () => await onScan()));
        public Command onPrintCommand => _onPrintCommand ?? (_onPrintCommand = new Command(async () => await onPrint()));
        public Command onPendientesCommand => _onPendientesCommand ?? (_onPendientesCommand = new Command(async () => await onPendientes()));
        public Command onReloadCommand => _onReloadCommand ?? (_onReloadCommand = new Command(async () => await onReload()));
        public Command onMenu2Command => _onMenu2Command ?? (_onMenu2Command = new Command(async () => await onMenu2()));
        public Command onPrinterCommand => _onPrinterCommand ?? (_onPrinterCommand = new Command(async () => await onPrinter()));
        public Command onCleanSellCommand => _onCleanSellCommand ?? (_onCleanSellCommand = new Command(async () => await onCleanSell()));
        public Command onExitCommand => _onExitCommand ?? (_onExitCommand = new Command(async () => await onExit()));
        private Command _onScanItemCommand;
        private Command _onPrintCommand;
        private Command _onPendientesCommand;
        private Command _onReloadCommand;
        private Command _onMenu2Command;
        private Command _onPrinterCommand;
        private Command _onCleanSellCommand;
        private Command _onExitCommand;

        /// <summary>
        /// Shown in the footer with the currency format; reassigned from Total() after each cart
        /// change.
        /// </summary>
        public decimal CurrentTotal
        {
            get { return this._total; }

            set
            {
                this._total = value;
                OnPropertyChanged("CurrentTotal");
            }
        }

        /// <summary>
        /// Bound to the employee name label in the header strip.
        /// </summary>
        public string Employed
        {
            get { return this._employed; }
            set
            {
                this._employed = value;
                OnPropertyChanged("Employed");
            }
        }

        /// <summary>
        /// Bound to the right-hand label of the header strip.
        /// </summary>
        public string CurrentNote
        {
            get { return this._currentNote; }

            set
            {
                this._currentNote = value;
                OnPropertyChanged("CurrentNote");
            }
        }

        /// <summary>
        /// The sale note: read from the table, edited through NotePage, written back to the table
        /// on save, passed to SelectPayPage and cleared by ClearVenta.
        /// </summary>
        public string Anotacion
        {
            get { return this._anotacion; }
            set
            {
                this._anotacion = value;
                OnPropertyChanged("Anotacion");
            }
        }

        private Clients _client = null;

        /// <summary>
        /// The sale's customer: ItemToSell picks the price column from its TypePrice, it is sent
        /// with item and scan requests, and the catalog price binding in LoadArticleTemplate
        /// watches it.
        /// </summary>
        public Clients Client
        {
            get { return _client; }

            set
            {
                _client = value;
                OnPropertyChanged("Client");
            }
        }

        public ObservableCollection<Categorias> CatItems
        {
            get { return _catItems; }
            set
            {
                _catItems = value;
                OnPropertyChanged("CatItems");
            }
        }

        public ObservableCollection<Inventario> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public ObservableCollection<Inventario> SellItems
        {
            get { return _sellItems; }
            set
            {
                _sellItems = value;
                OnPropertyChanged("SellItems");
            }
        }

        /// <summary>
        /// Height of the Ordenar button row; the constructor collapses it to 0 when the page is not
        /// editing a table.
        /// </summary>
        private GridLength _orderRowHeight = new GridLength(5, GridUnitType.Star);

        public GridLength OrderRowHeight
        {
            get
            {
                return _orderRowHeight;
            }
            set
            {
                _orderRowHeight = value;
                OnPropertyChanged("OrderRowHeight");
            }
        }

        /// <summary>
        /// Height of the Cobrar button row; collapsed to 0 for non-admin users working on a table.
        /// </summary>
        private GridLength _chargeRowHeight = new GridLength(5, GridUnitType.Star);

        public GridLength ChargeRowHeight
        {
            get
            {
                return _chargeRowHeight;
            }
            set
            {
                _chargeRowHeight = value;
                OnPropertyChanged("ChargeRowHeight");
            }
        }

        #endregion Propiedades

        private string PromoCode = string.Empty;
        private string PromoInvoiceID = string.Empty;
        /// <summary>
        /// The table being edited; null for a plain counter sale, and many methods branch on it.
        /// </summary>
        private Tables table = null;

        public MainPage(Tables item = null)
        {
            // Runs first because it creates the Categorias, Articulos, Carrito and ItemsContent
            // controls that the rest of the constructor uses.
            InitializeComponent();
            MainSell = this;
            table = item;

            // The collections exist before any request is sent, so a reply arriving through the
            // Reload or MoreItems methods has something to work on.
            CatItems = new ObservableCollection<Categorias>();
            Items = new ObservableCollection<Inventario>();
            SellItems = new ObservableCollection<Inventario>();

            Client = Globals.ClientDefault();

            Employed = Globals.user.Name;
            CurrentTotal = 0;

            if (table != null)
            {
                // At a table a non-admin can still order, but the charge button row is hidden.
                if (!Globals.IsAdmin(Globals.user))
                {
                    ChargeRowHeight = new GridLength(0, GridUnitType.Absolute);
                }

                Title = table.Name;
                Anotacion = table.Anotation;

                // table.Items holds the cart as JSON written by onSaveTable; it is read back into
                // SellItems and the total recomputed, while an empty string leaves the cart empty.
                if (!string.IsNullOrEmpty(table.Items))
                {
                    var items = new ObservableCollection<Inventario>(JsonConvert.DeserializeObject<List<Inventario>>(table.Items));

                    if (items != null)
                    {
                        SellItems = items;
                        CurrentTotal = Total();
                    }
                }
                // Asks the server for this table's current order.
                Globals.client.SendMessage(WebType.GetTableOrder, table);
            }
            else
            {
                // Without a table there is nothing to save an order into, so only the Cobrar
                // button remains visible.
                OrderRowHeight = new GridLength(0, GridUnitType.Absolute);
            }

            Categorias.ItemsSource = CatItems;
            Articulos.ItemsSource = Items;
            Carrito.ItemsSource = SellItems;
            // Categories are requested once the lists are bound.
            Globals.client.SendMessage(WebType.GetCategories, null);

            // Every binding set up in InitializeComponent uses a property path (Employed,
            // Client.Name, CurrentTotal, the row heights, the commands), and they all resolve
            // against this page from here on.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-registers this instance, since another MainPage may have been built while this
            // one was covered (onSaveTable pushes a new one in the Clasic environment).
            MainSell = this;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Replaces the categories, shows the category list and hides the item panel.
        /// </summary>
        public void ReloadCategory(List<Categorias> items)
        {
            CatItems = new ObservableCollection<Categorias>(items);
            Categorias.ItemsSource = CatItems;
            Categorias.IsVisible = true;
            ItemsContent.IsVisible = false;
            isOpenItems = false;
        }

        /// <summary>
        /// Replaces the catalog items, then after a 100 ms delay swaps the category list for the
        /// item panel.
        /// </summary>
        public async void ReloadItems(List<Inventario> items)
        {
            Items = new ObservableCollection<Inventario>(items);
            Articulos.ItemsSource = Items;
            await Task.Delay(100);
            Categorias.IsVisible = false;
            ItemsContent.IsVisible = true;
            isOpenItems = true;
        }

        /// <summary>
        /// Appends a page of items, skipping any whose Id is already listed: with Ids 1 and 2 shown
        /// and 2 and 3 received, only 3 is added.
        /// </summary>
        public void MoreItems(List<Inventario> items)
        {
            foreach (var item in items)
            {
                var _item = Items.Where(x => x.Id == item.Id).FirstOrDefault();

                if (_item == null)
                {
                    Items.Add(item);
                }
            }
        }

        /// <summary>
        /// The total is taken from Total(), with its tax and discount logic, as elsewhere.
        /// </summary>
        public async void ReloadSellItems(List<Inventario> items)
        {
            // The old collection is emptied before a new one takes its place, and Carrito is
            // rebound because it still holds the previous instance.
            SellItems.Clear();

            SellItems = new ObservableCollection<Inventario>(items);

            Carrito.ItemsSource = SellItems;

            // Calculating
            CurrentTotal = Total();
        }

        #region Eventos

        /// <summary>
        /// Only Categorias taps are acted on; the category is kept for paging and its inventory
        /// requested from the server.
        /// </summary>
        private void onCategoryCommand(object sender, ItemTappedEventArgs e)
        {
            categorie = e.Item as Categorias;

            if (categorie != null)
            {
                Globals.client.SendMessage(WebType.GetInventary, categorie);
            }
        }

        private async void onItemBack(object sender, EventArgs e)
        {
            ItemsContent.IsVisible = false;
            Categorias.IsVisible = true;
            isOpenItems = false;
            await Task.Delay(10);
        }

        /// <summary>
        /// The tap does not add to the cart here; it sends the client and the tapped item together
        /// as a SetItemToSell request.
        /// </summary>
        private async void onItemCommand(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is Inventario item)
            {
                var data = new WebData();

                data.Data.Add(Client);
                data.Data.Add(item);

                Globals.client.SendMessage(WebType.SetItemToSell, data);
            }
        }

        /// <summary>
        /// Pushes the client form; AddClient_Callback replaces Client only when a Clients object
        /// comes back.
        /// </summary>
        private async Task onUserAdd()
        {
            var page = new ClientInfoPage();
            page.CallBack = new EventHandler<object>(AddClient_Callback);
            await Navigation.PushAsync(page);
        }

        private void AddClient_Callback(object sender, object e)
        {
            if (e is Clients client)
            {
                Client = client;
            }
        }

        /// <summary>
        /// Opens the search popup; onclientSearchBack applies the same Clients check before
        /// replacing Client.
        /// </summary>
        private async Task onUserSearch()
        {
            var page = new ClientSearchPage();
            page.CallBack = new EventHandler<object>(onclientSearchBack);
            await PopupNavigation.Instance.PushAsync(page);
        }

        private void onclientSearchBack(object sender, object e)
        {
            if (e is Clients client)
            {
                Client = client;
            }
        }

        /// <summary>
        /// After confirmation the sale goes back to the default client.
        /// </summary>
        private async Task onUserDelete()
        {
            bool answer = await Application.Current.MainPage.DisplayAlert("Confirmación", "¿Está seguro que desea quitar este cliente de la venta?", "Si", "No");
            if (answer)
            {
                Client = Globals.ClientDefault();
            }
        }

        /// <summary>
        /// units defaults to 1 and to_sell skips both the client price choice and the popup
        /// routing.
        /// </summary>
        public async Task ItemToSell(Inventario item, decimal units = 1, bool to_sell = false)
        {
            // Works on a copy so the catalog entry in Items keeps its own values; the copy becomes
            // the cart line.
            var _item = new Inventario();
            _item.Copy(item);

            // Zero or negative units are coerced to 1.
            if (units <= 0)
            {
                units = 1;
            }

            _item.Units = units;

            // Verificacion de tipo de cliente para obtener su precio
            if (!to_sell)
            {
                // Only a registered client (ID > 0) changes Real_Price: TypePrice 0 takes Price, 1
                // takes Price2, 2 takes Price3 and any other value takes Price. Example: TypePrice
                // 1 with Price2 = 0 falls back to Price below.
                if (Client.ID > 0)
                {
                    switch (Client.TypePrice)
                    {
                        case 0:
                            _item.Real_Price = _item.Price;
                            break;

                        case 1:
                            _item.Real_Price = _item.Price2;
                            break;

                        case 2:
                            _item.Real_Price = _item.Price3;
                            break;

                        default:
                            _item.Real_Price = _item.Price;
                            break;
                    }

                    // A zero in the chosen column means that price is not set, so the base Price
                    // is used.
                    if (_item.Real_Price == 0)
                    {
                        _item.Real_Price = _item.Price;
                    }
                }
            }

            // Price on the copy is replaced by GetPrice() and recomputed again whenever units are
            // merged; SubTotal sums Price per line without multiplying by Units.
            _item.Price = _item.GetPrice();

            await Task.Delay(10);
            // Verificacion de tipo de articulo por gramo o unidad
            // GRUPO O COMBO SELECCIÓN
            if (!to_sell)
            {
                // Groups, combos that list Items and non-dynamic weighed, container or unidades2
                // items are handed, already priced, to a popup, and the method returns without
                // touching the cart.
                if (_item.TypeUnit == (int)TypeUnits.Grupo)
                {
                    var page = new ItemGroupSelectPage(_item);
                    await PopupNavigation.Instance.PushAsync(page);
                    return;
                }
                else if (_item.TypeUnit == (int)ItemType.combo && !string.IsNullOrEmpty(_item.Items))
                {
                    var page = new ItemComboSelectPage(_item);
                    await PopupNavigation.Instance.PushAsync(page);
                    return;
                }
                // VENTAS CON BÁSCULAS
                else if ((_item.TypeUnit == (int)ItemType.g && !_item.Dinamico) ||
                    _item.TypeUnit == (int)ItemType.container && !_item.Dinamico ||
                    _item.TypeUnit == (int)ItemType.unidades2 && !_item.Dinamico)
                {
                    // Scale sales: the weight or amount is entered in BasculaDialogPage rather
                    // than here.
                    var page = new BasculaDialogPage(_item);
                    await PopupNavigation.Instance.PushAsync(page);
                    return;
                }
            }

            // Only unidades lines are merged with an existing line; every other type is appended
            // as a new line further down.
            if (_item.TypeUnit == (int)ItemType.unidades)
            {
                // Stocked items are added only when the available count from GetRealCurrentCount
                // is positive and at least the requested units; otherwise "Artículo agotado" is
                // shown and nothing changes.
                if (_item.Inventariar)
                {
                    var limit = Extentions.GetRealCurrentCount(SellItems, item, _item, true);

                    if (limit >= units && limit > 0)
                    {
                        // The catalog entry's shown stock drops by the units taken: 10 shown, 3
                        // added, 7 shown. onDelete gives them back when the line is removed.
                        var itemFind = Items.Where(x => x.Id > 0 && x.Id == _item.Id && x.ChildID == _item.ChildID && x.Inventariar && !x.isPrint).FirstOrDefault();
                        if (itemFind != null)
                        {
                            itemFind.Units -= _item.Units;
                        }

                        // Si se agregará uno ya existente, se recupera sus unidades
                        if (SellItems.Count > 0)
                        {
                            // An unsent stocked line for the same Id and ChildID is folded in: 2
                            // units already in the cart plus 1 gives a single line of 3, priced
                            // again, and the old line is removed.
                            var i = SellItems.Where(x => x.Id > 0 && x.Id == _item.Id && x.ChildID == _item.ChildID && x.Inventariar && !x.isPrint).FirstOrDefault();
                            if (i != null)
                            {
                                // Se actualiza unidades
                                _item.Units += i.Units;
                                _item.Price = _item.GetPrice();
                                SellItems.Remove(i);
                            }
                        }

                        // The merged or new line goes to the end, numbered one past the remaining
                        // count.
                        _item.order_id = SellItems.Count + 1;
                        SellItems.Add(_item);
                        Carrito.ItemsSource = SellItems;
                        await Task.Delay(10);
                        CurrentTotal = Total();
                    }
                    else
                    {
                        MesssageView.window.MessageShow("Artículo agotado", Xamarin.Forms.Color.FromHex("#fa3a39"));
                    }
                }
                else
                {
                    if (SellItems.Count > 0)
                    {
                        // Unstocked items skip the stock check and merge only with unstocked,
                        // unsent lines of the same Id and ChildID.
                        var i = SellItems.Where(x => x.Id == _item.Id && x.ChildID == _item.ChildID && !x.Inventariar && !x.isPrint).FirstOrDefault();
                        if (i != null)
                        {
                            // Se actualiza unidades
                            _item.Units += i.Units;
                            _item.Price = _item.GetPrice();
                            SellItems.Remove(i);
                        }
                    }

                    _item.order_id = SellItems.Count + 1;
                    SellItems.Add(_item);
                    Carrito.ItemsSource = SellItems;
                    await Task.Delay(10);
                    CurrentTotal = Total();
                }
            }
            else
            {
                // Lines of other unit types are appended as they are, with no merging and no
                // order_id.
                SellItems.Add(_item);
                await Task.Delay(10);
                CurrentTotal = Total();
            }
        }

        /// <summary>
        /// SubTotal plus both taxes minus Descuento; any exception gives 0. Example: one line Price
        /// 116 with included Iva 16 gives SubTotal 100 + 16 + 0 = 116; a line Price 100 with added
        /// Iva 16 gives 100 + 0 + 16 = 116.
        /// </summary>
        public decimal Total()
        {
            decimal total = new decimal();

            try
            {
                total = (SubTotal() + (TaxIncluido() + TaxAgregado())) - Descuento;
            }
            catch
            {
                return 0;
            }

            return total;
        }

        /// <summary>
        /// Adds the Price of each line over a snapshot of the cart, then removes the included tax,
        /// so the result is net of tax; any exception gives 0.
        /// </summary>
        public decimal SubTotal()
        {
            decimal subtotal = new decimal();

            try
            {
                foreach (var item in SellItems.ToList())
                {
                    subtotal += item.Price;
                }

                subtotal -= TaxIncluido();
            }
            catch (Exception)
            {
                return 0;
            }

            return subtotal;
        }

        public decimal TaxIncluido()
        {
            decimal tax = new decimal();

            try
            {
                // Only TypeImpuesto 0 lines with a positive Iva count; each line's tax is rounded
                // to two decimals before it is added, and any exception gives 0.
                foreach (var item in SellItems)
                {
                    // INCLUIDO = 0
                    if (item.TypeImpuesto == 0)
                    {
                        if (item.Iva > 0)
                        {
                            // The rate is built as text, read with a decimal point on every device
                            // culture. A one-digit Iva gets a leading zero: Iva 8 gives 1.08 and
                            // 0.08, Iva 16 gives 1.16 and 0.16. Example: Price 116 with Iva 16
                            // gives 116 / 1.16 × 0.16 = 16.00.
                            if (item.Iva.ToString().Length == 1)
                            {
                                tax += Math.Round((item.Price / Convert.ToDecimal("1.0" + item.Iva, CultureInfo.InvariantCulture)) * Convert.ToDecimal("0.0" + item.Iva, CultureInfo.InvariantCulture), 2);
                            }
                            else
                            {
                                tax += Math.Round((item.Price / Convert.ToDecimal("1." + item.Iva, CultureInfo.InvariantCulture)) * Convert.ToDecimal("0." + item.Iva, CultureInfo.InvariantCulture), 2);
                            }
                        }
                    }
                }
            }
            catch
            {
                return 0;
            }
            return tax;
        }

        public decimal TaxAgregado()
        {
            decimal tax = new decimal();

            try
            {
                // Tax charged on top of the price, for TypeImpuesto 1 lines: Iva / 100 × Price,
                // unrounded. Example: Price 50, Iva 16 gives 8. Any exception gives 0.
                foreach (var item in SellItems)
                {
                    // AGREGADO = 1
                    if (item.TypeImpuesto == 1)
                    {
                        // Se verifica el inm de impuesto
                        if (item.Iva > 0)
                        {
                            tax += (item.Iva / 100m) * item.Price;
                        }
                    }
                }
            }
            catch
            {
                return 0;
            }
            return tax;
        }

        /// <summary>
        /// Calcula el descuento si este aplica
        /// </summary>
        /// <returns></returns>
        public decimal TaxWithDescuento()
        {
            try
            {
                // With Descuento 10 and tax 16, the result is 16 − 16 / 100 × 10 = 14.4; with
                // Descuento 0 the tax is returned as it is. onSell passes this value to
                // SelectPayPage.
                decimal _tax = TaxIncluido() + TaxAgregado();
                // Se verifica si tiene descuento
                if (Descuento > 0)
                {
                    _tax -= _tax / 100 * Descuento;
                    return _tax;
                }
                return _tax;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 0;
            }
        }

        #endregion Eventos

        #region Menu

        /// <summary>
        /// Context action on a cart row; the MenuItem's BindingContext is the cart line. Once the
        /// table has a nonzero Status, only admins may delete.
        /// </summary>
        private void onDelete(object sender, EventArgs e)
        {
            var item = (sender as MenuItem).BindingContext as Inventario;
            if (item != null)
            {
                if (table != null && table.Status != 0)
                {
                    if (!Globals.IsAdmin(Globals.user))
                    {
                        DisplayAlert("Restringido", "Tu usuario no tiene permisos paras eliminar articulos.", "OK");
                        return;
                    }
                }

                // Remove returns false for a line no longer in the cart, and then nothing else
                // happens.
                if (SellItems.Remove(item))
                {
                    CurrentTotal = Total();
                    decimal units = item.Units;

                    // The listed catalog entry with the same Id gets back the units that its cart
                    // line took off its shown stock (a stocked unit line not yet sent).
                    var _item = Items.Where(x => x.Id == item.Id).FirstOrDefault();
                    if (_item != null && _item.Inventariar && item.TypeUnit == (int)ItemType.unidades && !item.isPrint)
                    {
                        _item.Units += units;
                    }
                }
            }
        }

        /// <summary>
        /// Sent (isPrint) lines cannot be edited. Combos open ItemMenuDialog and other lines
        /// ItemOptionsDialog, and each one opens only while that dialog's Instance is null.
        /// </summary>
        private async void onCarritoCommand(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is Inventario item)
            {
                if (item.isPrint)
                {
                    await DisplayAlert("Restringido", "Los articulos comandeados no se pueden modificar.", "OK");
                    return;
                }

                if (item.TypeUnit == (int)ItemType.combo)
                {
                    if (ItemMenuDialog.Instance is null)
                    {
                        var page = new ItemMenuDialog();
                        page.item = item;
                        await PopupNavigation.Instance.PushAsync(page);
                    }
                }
                else
                {
                    if (ItemOptionsDialog.Instance is null)
                    {
                        var page = new ItemOptionsDialog();
                        page.item = item;
                        await PopupNavigation.Instance.PushAsync(page);
                    }
                }
            }
        }

        public void onBackItemAnotation(object sender, object e)
        {
        }

        #endregion Menu

        /// <summary>
        /// Keeps repeated Ordenar taps from starting a second save while one is running.
        /// </summary>
        private bool isOrdering = false;

        private async void onSave(object sender, EventArgs e)
        {
            if (!isOrdering)
            {
                isOrdering = true;
                await onSaveTable();
                isOrdering = false;
            }
        }

        /// <summary>
        /// Does nothing without a table. An empty cart resets the table to its free state: status
        /// 0, no user, no timer, no note.
        /// </summary>
        private async Task onSaveTable()
        {
            if (table != null)
            {
                if (SellItems.Count == 0)
                {
                    table.Items = string.Empty;
                    table.IsTimer = false;
                    table.Time = DateTime.Now;
                    table.Status = 0;
                    table.UserID = 0;
                    table.Employee = string.Empty;
                    table.Anotation = string.Empty;
                }
                else
                {
                    // The cart is stored as JSON, the same form the constructor reads back. Time
                    // and Status are stamped only when the table was free, so later orders keep
                    // the opening time.
                    table.Items = JsonConvert.SerializeObject(SellItems);
                    table.UserID = Globals.user.ID;
                    table.IsTimer = true;

                    if (table.Status == 0)
                    {
                        table.Time = DateTime.Now;
                        table.Status = 1;
                    }
                    // The total is recomputed just before it is stored on the table.
                    CurrentTotal = Total();
                    table.Employee = Globals.user.Name;
                    table.Anotation = Anotacion;
                    table.Total = CurrentTotal;
                }

                // Both the table update and the TableKDA message are sent before navigating: the
                // Clasic environment pushes a fresh MainPage, every other one the table list.
                Globals.client.SendMessage(WebType.TableUpdate, table);
                Globals.client.SendMessage(WebType.TableKDA, table);
                // Mando envocar la ventana principal sin la referencia de TablesPage
                switch (Globals.Environment)
                {
                    case TypeEnvironment.Clasic:
                        await Navigation.PushAsync(new MainPage());
                        break;

                    default:
                        await Navigation.PushAsync(new TablesView());
                        break;
                }
            }
        }

        /// <summary>
        /// After confirmation the table is saved, and 100 ms later PrintTable is sent for it.
        /// </summary>
        private async Task onPrint()
        {
            bool answer = await DisplayAlert("Confirmar", "¿Esta seguro que desea imprimir la nota de esta mesa?", "SI", "NO");
            if (answer)
            {
                onSaveTable();
                await Task.Delay(100);
                Globals.client.SendMessage(WebType.PrintTable, table);
            }
        }

        private async Task onPendientes()
        {
            var page = new NotesPendingsPage();
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Opens the note popup with the current note, only while no NotePage instance is open;
        /// onNoteBack keeps any non-null result as the note text.
        /// </summary>
        private async Task onNote()
        {
            if (NotePage.Instance is null)
            {
                var page = new NotePage(Anotacion);
                page.CallBack = new EventHandler<object>(onNoteBack);

                await PopupNavigation.Instance.PushAsync(page);
            }
        }

        private void onNoteBack(object sender, object e)
        {
            if (e != null)
            {
                Anotacion = e.ToString();
            }
        }

        /// <summary>
        /// Requests the categories again from the server.
        /// </summary>
        private async Task onReload()
        {
            Globals.client.SendMessage(WebType.GetCategories, null);
        }

        private async Task onMenu2()
        {
        }

        private async Task onPrinter()
        {
            // Vista de impresoras
            await Navigation.PushAsync(new PrintersPage());
        }

        /// <summary>
        /// Admins only, then confirmation, then ClearVenta.
        /// </summary>
        private async Task onCleanSell()
        {
            if (!Globals.IsAdmin(Globals.user))
            {
                await DisplayAlert("Restringido", "Tu usuario no tiene permisos para limpiar la mesa.", "OK");
                return;
            }

            bool answer = await DisplayAlert("Limpiar Venta", "Esta acción removerá los artículos, anotaciones y cliente agregado de la venta actual, ¿Está seguro que desea limpiar esta venta?", "Si", "No");
            if (answer)
            {
                ClearVenta();
            }
        }

        /// <summary>
        /// The Clasic environment, and any environment not listed, logs out through the server;
        /// Restaurant and Bar return to the table list instead.
        /// </summary>
        private async Task onExit()
        {
            bool answer = await Application.Current.MainPage.DisplayAlert("Confirmación", "¿Desea salir de la venta?", "Si", "No");
            if (!answer)
            {
                return;
            }

            switch (Globals.Environment)
            {
                case TypeEnvironment.Clasic:
                    Globals.client.SendMessage(WebType.Logout, null);
                    break;

                case TypeEnvironment.Restaurant:
                case TypeEnvironment.Bar:
                    await Navigation.PushAsync(new TablesView());
                    break;

                default:
                    Globals.client.SendMessage(WebType.Logout, null);
                    break;
            }
        }

        /// <summary>
        /// An empty cart is refused. Otherwise a snapshot of the cart goes to SelectPayPage with
        /// the client, table, total, subtotal, discounted tax and note.
        /// </summary>
        private async void onSell(object sender, EventArgs e)
        {
            if (SellItems.Count == 0)
            {
                await Application.Current.MainPage.DisplayAlert("Carrito", "No hay artículos agregados a la venta.", "Aceptar");
                return;
            }

            await Navigation.PushAsync(new SelectPayPage(SellItems.ToList(), Client, table, CurrentTotal, 0, SubTotal(), TaxWithDescuento(), Anotacion));
        }

        /// <summary>
        /// Like UserDelete, UserSearch and UserAdd, it scales the tapped button to 1.25 and back
        /// (100 ms each) before running its action.
        /// </summary>
        private async void Note(object sender, EventArgs e)
        {
            if (sender is Xamarin.Forms.PancakeView.PancakeView ctrl)
            {
                // the animation
                await ctrl.ScaleTo(1.25, 100);
                await ctrl.ScaleTo(1, 100);
            }

            await onNote();
        }

        private async void UserDelete(object sender, EventArgs e)
        {
            if (sender is Xamarin.Forms.PancakeView.PancakeView ctrl)
            {
                // the animation
                await ctrl.ScaleTo(1.25, 100);
                await ctrl.ScaleTo(1, 100);
            }

            await onUserDelete();
        }

        private async void UserSearch(object sender, EventArgs e)
        {
            if (sender is Xamarin.Forms.PancakeView.PancakeView ctrl)
            {
                // the animation
                await ctrl.ScaleTo(1.25, 100);
                await ctrl.ScaleTo(1, 100);
            }

            await onUserSearch();
        }

        /// <summary>
        /// The scanner opens modally, and Scanner_Return sends the scanned code with the current
        /// client as a GetItemScanner request.
        /// </summary>
        private async Task onScan()
        {
            var scanPage = new ScannerPage();
            scanPage.ResultReturn = new EventHandler<string>(Scanner_Return);

            await Navigation.PushModalAsync(scanPage);
        }

        private async void Scanner_Return(object sender, string e)
        {
            var data = new WebData();

            data.Data.Add(Client);
            data.Data.Add(e);

            Globals.client.SendMessage(WebType.GetItemScanner, data);
        }

        private async void UserAdd(object sender, System.EventArgs e)
        {
            if (sender is PancakeView ctrl)
            {
                await ctrl.ScaleTo(1.25, 100);
                await ctrl.ScaleTo(1.0, 100);
            }

            await onUserAdd();
        }

        /// <summary>
        /// Infinite scroll: when the last catalog row comes into view and no request is pending,
        /// the next page is requested.
        /// </summary>
        private void onItemsAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (isLoading || Items.Count == 0) return;

            if (e.Item == Items[Items.Count - 1])
            {
                LoadItems();
            }
        }

        /// <summary>
        /// Sets the guard, then after two seconds sends GetMoreInventary with the category and the
        /// current item count as the offset. The timer callback returns false, so it runs once and
        /// clears the guard.
        /// </summary>
        async Task LoadItems() 
        {
            isLoading = true;

            Device.StartTimer(TimeSpan.FromSeconds(2), () => 
            {
                WebData data = new WebData();
                data.Data.Add(categorie);
                data.Data.Add(Items.Count);
                Globals.client.SendMessage(WebType.GetMoreInventary, data);

                isLoading = false;

                return false;
            });
        }

        /// <summary>
        /// Resets client, cart, total and note in memory only; the table is not saved here.
        /// </summary>
        public void ClearVenta()
        {
            Client = Globals.ClientDefault();
            SellItems.Clear();
            CurrentTotal = Total();
            Anotacion = string.Empty;
        }

        /// <summary>
        /// Recomputes CurrentTotal from the cart as it stands; neither argument is read.
        /// </summary>
        public void onBackItemUnits(object sender, object e)
        {
            CurrentTotal = Total();
        }

        /// <summary>
        /// Finds the cart line by reference; when found, it takes e's Items and Price and sets
        /// Real_Price to that price. The total is recomputed either way.
        /// </summary>
        public void onBackItemVariable(object sender, Inventario e)
        {
            var item = SellItems.Where(x => x == e)?.FirstOrDefault();
            if (item != null)
            {
                item.Items = e.Items;
                item.Price = e.Price;
                item.Real_Price = item.Price;
            }
            CurrentTotal = Total();
        }

        /// <summary>
        /// Builds the whole page in code: font and converter resources first, since the cell
        /// templates look them up, then the toolbar, the header strip, a middle grid with the cart
        /// in column 0 and, in column 1, the category list and item panel sharing one cell with
        /// only one visible, and finally the footer with the actions, client, total and the two
        /// button rows bound to the row-height properties. Main is set to this page at the end.
        /// </summary>
        void InitializeComponent()
        {
            var boldFont = CreateFont("SFProDisplay-Bold.ttf#SF Pro Display", "/Assets/SFProDisplay-Bold.ttf#SF Pro Display", "SFProDisplay-Bold");
            var mediumFont = CreateFont("SFProDisplay-Medium.ttf#SF Pro Display", "/Assets/SFProDisplay-Medium.ttf#SF Pro Display", "SFProDisplay-Medium");
            var regularFont = CreateFont("SFProDisplay-Regular.ttf#SF Pro Display", "/Assets/SFProDisplay-Regular.ttf#SF Pro Display", "SFProDisplay-Regular");
            var semiboldFont = CreateFont("SFProDisplay-Semibold.ttf#SF Pro Display", "/Assets/SFProDisplay-Semibold.ttf#SF Pro Display", "SFProDisplay-Semibold");
            var lightFont = CreateFont("SFProDisplay-Light.ttf#SF Pro Display", "/Assets/SFProDisplay-Light.ttf#SF Pro Display", "SFProDisplay-Light");
            var ultralightFont = CreateFont("SFProDisplay-Ultralight.ttf#SF Pro Display", "/Assets/SFProDisplay-Ultralight.ttf#SF Pro Display", "SFProDisplay-Ultralight");

            Resources = new ResourceDictionary
            {
                { "BoldFont", boldFont },
                { "MediumFont", mediumFont },
                { "RegularFont", regularFont },
                { "SemiboldFont", semiboldFont },
                { "LightFont", lightFont },
                { "UltralightFont", ultralightFont },
                { "ColorHexConvert", new ColorHexConvert() },
                { "ArticleUnitsConvert", new ArticleUnitsConvert() },
                { "ArticleSellUnitsConvert", new ArticleSellUnitsConvert() },
                { "ItemPriceConvert", new ItemPriceConvert() },
                { "ComboToVisibleConvert", new ComboToVisibleConvert() },
                { "ComboToItemsConvert", new ComboToItemsConvert() },
                { "ItemPrintBorderColorToConvert", new ItemPrintBorderColorToConvert() },
                { "SellItemPriceConvert", new SellItemPriceConvert() }
            };

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Title = "Nueva Venta";
            NavigationPage.SetHasBackButton(this, false);

            var printItem = new ToolbarItem { Icon = "images/toolbar/toolbar_printer.png", Priority = 0, Order = ToolbarItemOrder.Primary };
            printItem.SetBinding(MenuItem.CommandProperty, "onPrintCommand");
            ToolbarItems.Add(printItem);

            var scanItem = new ToolbarItem { Icon = "images/toolbar/toolbar_camera.png", Priority = 0, Order = ToolbarItemOrder.Primary };
            scanItem.SetBinding(MenuItem.CommandProperty, "onScanItemCommand");
            ToolbarItems.Add(scanItem);

            var reloadItem = new ToolbarItem { Text = "Recargar", Priority = 0, Order = ToolbarItemOrder.Secondary };
            reloadItem.SetBinding(MenuItem.CommandProperty, "onReloadCommand");
            ToolbarItems.Add(reloadItem);

            var printersItem = new ToolbarItem { Text = "Impresoras", Priority = 0, Order = ToolbarItemOrder.Secondary };
            printersItem.SetBinding(MenuItem.CommandProperty, "onPrinterCommand");
            ToolbarItems.Add(printersItem);

            var pendingItem = new ToolbarItem { Text = "Pendientes", Priority = 0, Order = ToolbarItemOrder.Secondary };
            pendingItem.SetBinding(MenuItem.CommandProperty, "onPendientesCommand");
            ToolbarItems.Add(pendingItem);

            var cleanItem = new ToolbarItem { Text = "Limpiar Venta", Priority = 0, Order = ToolbarItemOrder.Secondary };
            cleanItem.SetBinding(MenuItem.CommandProperty, "onCleanSellCommand");
            ToolbarItems.Add(cleanItem);

            var exitItem = new ToolbarItem { Text = "Salir", Priority = 5, Order = ToolbarItemOrder.Secondary };
            exitItem.SetBinding(MenuItem.CommandProperty, "onExitCommand");
            ToolbarItems.Add(exitItem);

            var mainGrid = new Grid { BackgroundColor = Color.FromHex("#F2F1F6"), RowSpacing = 0, ColumnSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            mainGrid.Children.Add(new MesssageView());

            var employeeGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0, BackgroundColor = Colors.Main2, HeightRequest = 20 };
            employeeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            employeeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            employeeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var employeeCaption = new Label
            {
                Margin = new Thickness(5, 0, 0, 0),
                Text = "Empleado:",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontFamily = mediumFont,
                FontSize = 14,
                TextColor = Color.White
            };
            employeeGrid.Children.Add(employeeCaption, 0, 0);

            var employeeName = new Label
            {
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = mediumFont,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                FontSize = 14
            };
            employeeName.SetBinding(Label.TextProperty, "Employed");
            employeeGrid.Children.Add(employeeName, 1, 0);

            var noteLabel = new Label
            {
                Margin = new Thickness(0, 0, 5, 0),
                FontFamily = semiboldFont,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                FontSize = 14
            };
            noteLabel.SetBinding(Label.TextProperty, "CurrentNote");
            employeeGrid.Children.Add(noteLabel, 2, 0);

            mainGrid.Children.Add(employeeGrid, 0, 1);

            var contentGrid = new Grid { Margin = new Thickness(0, 1, 0, 1), RowSpacing = 0, ColumnSpacing = 0 };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            var catalogGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            catalogGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            Categorias = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.FromHex("#F2F1F6"),
                IsGroupingEnabled = false,
                RowHeight = 60,
                IsPullToRefreshEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = CreateCategoriaTemplate()
            };
            Categorias.ItemTapped += onCategoryCommand;
            catalogGrid.Children.Add(Categorias, 0, 0);

            ItemsContent = new Grid
            {
                IsVisible = false,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            ItemsContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            ItemsContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var backButton = new Button
            {
                Margin = new Thickness(2),
                CornerRadius = 5,
                Text = "Regresar",
                HeightRequest = 42,
                FontSize = 16,
                FontFamily = semiboldFont,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#FF3B30"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            backButton.Clicked += onItemBack;
            ItemsContent.Children.Add(backButton, 0, 0);

            Articulos = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.FromHex("#F2F1F6"),
                IsGroupingEnabled = false,
                RowHeight = 60,
                IsPullToRefreshEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(LoadArticleTemplate)
            };
            Articulos.ItemAppearing += onItemsAppearing;
            Articulos.ItemTapped += onItemCommand;
            ItemsContent.Children.Add(Articulos, 0, 1);

            catalogGrid.Children.Add(ItemsContent, 0, 0);
            contentGrid.Children.Add(catalogGrid, 1, 0);

            var cartGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            cartGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var cartFrame = new PancakeView
            {
                Margin = new Thickness(2),
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 8
            };

            Carrito = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.Transparent,
                IsGroupingEnabled = false,
                IsPullToRefreshEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.FromHex("#CCCBD0"),
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(CreateItemCell)
            };
            Carrito.ItemTapped += onCarritoCommand;
            cartFrame.Content = Carrito;

            cartGrid.Children.Add(cartFrame, 0, 0);
            contentGrid.Children.Add(cartGrid, 0, 0);

            mainGrid.Children.Add(contentGrid, 0, 2);

            var footerGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(0), Padding = new Thickness(0) };
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

            var summaryGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(0), Padding = new Thickness(0) };
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var actionsFrame = new PancakeView
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                CornerRadius = 5
            };

            var actionsGrid = new Grid { Padding = new Thickness(0), BackgroundColor = Color.White };
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            actionsGrid.Children.Add(CreateActionButton("svg/svg_user_add.svg", UserAdd), 0, 0);
            actionsGrid.Children.Add(CreateActionButton("svg/svg_user_search.svg", UserSearch), 1, 0);
            actionsGrid.Children.Add(CreateActionButton("svg/svg_user_del.svg", UserDelete), 2, 0);
            actionsGrid.Children.Add(CreateActionButton("svg/svg_note.svg", Note), 3, 0);

            actionsFrame.Content = actionsGrid;
            summaryGrid.Children.Add(actionsFrame, 0, 0);

            var clientFrame = new PancakeView
            {
                Margin = new Thickness(1),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                CornerRadius = 5
            };

            var clientGrid = new Grid { BackgroundColor = Color.White, HeightRequest = 32 };
            clientGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var clientLabel = new Label
            {
                Margin = new Thickness(5, 0, 0, 0),
                TextColor = Color.Black,
                FontSize = 14,
                FontFamily = regularFont,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            clientLabel.SetBinding(Label.TextProperty, "Client.Name");
            clientGrid.Children.Add(clientLabel, 0, 0);

            clientFrame.Content = clientGrid;
            summaryGrid.Children.Add(clientFrame, 0, 1);

            var totalFrame = new PancakeView
            {
                IsClippedToBounds = true,
                Margin = new Thickness(2),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                CornerRadius = 5
            };

            var totalContainer = new Grid { BackgroundColor = Color.White, HeightRequest = 32 };

            var totalGrid = new Grid();
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var totalCaption = new Label
            {
                Margin = new Thickness(10, 0, 5, 0),
                Text = "Total",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = boldFont,
                FontSize = 16
            };
            totalGrid.Children.Add(totalCaption, 0, 0);

            var totalValue = new Label
            {
                Margin = new Thickness(0, 0, 5, 0),
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = boldFont,
                FontSize = 18
            };
            totalValue.SetBinding(Label.TextProperty, "CurrentTotal", stringFormat: "{0:C}");
            totalGrid.Children.Add(totalValue, 1, 0);

            totalContainer.Children.Add(totalGrid);
            totalFrame.Content = totalContainer;
            summaryGrid.Children.Add(totalFrame, 0, 2);

            footerGrid.Children.Add(summaryGrid, 0, 0);

            var buttonsGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0, Margin = new Thickness(0) };
            var orderRow = new RowDefinition();
            orderRow.SetBinding(RowDefinition.HeightProperty, "OrderRowHeight");
            buttonsGrid.RowDefinitions.Add(orderRow);
            var chargeRow = new RowDefinition();
            chargeRow.SetBinding(RowDefinition.HeightProperty, "ChargeRowHeight");
            buttonsGrid.RowDefinitions.Add(chargeRow);

            var orderButton = new Button
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                CornerRadius = 5,
                Text = "Ordenar",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#21B584"),
                FontFamily = semiboldFont,
                FontSize = 16,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            orderButton.Clicked += onSave;
            buttonsGrid.Children.Add(orderButton, 0, 0);

            var chargeButton = new Button
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                CornerRadius = 5,
                Text = "Cobrar",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#383838"),
                FontFamily = semiboldFont,
                FontSize = 16,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            chargeButton.Clicked += onSell;
            buttonsGrid.Children.Add(chargeButton, 0, 1);

            footerGrid.Children.Add(buttonsGrid, 1, 0);

            mainGrid.Children.Add(footerGrid, 0, 3);

            Main = this;
            Content = mainGrid;
        }

        /// <summary>
        /// Android gets the asset file#family form, UWP the /Assets path form and iOS the font
        /// name.
        /// </summary>
        static OnPlatform<string> CreateFont(string android, string uwp, string ios)
        {
            var font = new OnPlatform<string>();
            font.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = android });
            font.Platforms.Add(new On { Platform = new List<string> { Device.UWP }, Value = uwp });
            font.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = ios });
            return font;
        }

        /// <summary>
        /// A 48-point round dark button with a 32-point SVG icon; the tapped handler is attached
        /// through a TapGestureRecognizer on the PancakeView.
        /// </summary>
        static PancakeView CreateActionButton(string icon, EventHandler tapped)
        {
            var button = new PancakeView
            {
                BackgroundColor = Color.FromHex("#383838"),
                Margin = new Thickness(5),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 48,
                WidthRequest = 48,
                CornerRadius = 24,
                Shadow = new DropShadow { Color = Color.Black, Offset = new Point(0.5, 0.5) },
                Border = new Border { Color = Color.FromHex("#262626"), Thickness = 1 },
                Content = new SvgCachedImage
                {
                    Source = icon,
                    Margin = new Thickness(2),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 32,
                    WidthRequest = 32
                }
            };

            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            button.GestureRecognizers.Add(tap);

            return button;
        }

        /// <summary>
        /// The factory runs once per created cell, so FindResource is looked up each time a
        /// category row is built.
        /// </summary>
        private DataTemplate CreateCategoriaTemplate()
        {
            return new DataTemplate(() =>
            {
                var nombre = new Label
                {
                    TextColor = Color.White,
                    FontFamily = (OnPlatform<string>)FindResource("SemiboldFont"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 16
                };
                nombre.SetBinding(Label.TextProperty, "Name");

                var contenido = new Grid
                {
                    Margin = 0,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center
                };
                contenido.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                contenido.Children.Add(nombre);

                var fondo = new PancakeView
                {
                    Margin = 2,
                    Padding = 0,
                    HeightRequest = 45,
                    CornerRadius = 8,
                    Content = contenido
                };
                // The category's Color value goes through ColorHexConvert to become the card
                // background.
                fondo.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Color", converter: (IValueConverter)FindResource("ColorHexConvert")));

                return new ViewCell { View = fondo };
            });
        }

        private ViewCell CreateItemCell()
        {
            var cell = new ViewCell();

            var deleteItem = new MenuItem
            {
                Text = "Eliminar",
                IsDestructive = true
            };
            // Deleting from the context menu runs onDelete with this cell's cart line as the
            // MenuItem's BindingContext.
            deleteItem.Clicked += onDelete;
            cell.ContextActions.Add(deleteItem);

            var border = new Border { Thickness = 1 };
            // The border colour follows isPrint, so sent lines look different from unsent ones.
            border.SetBinding(Border.ColorProperty, new Binding("isPrint", converter: (IValueConverter)FindResource("ItemPrintBorderColorToConvert")));

            var card = new PancakeView
            {
                Margin = new Thickness(2),
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                MinimumHeightRequest = 55,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = new CornerRadius(0),
                Border = border
            };

            var mainGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var promoMark = new PancakeView
            {
                WidthRequest = 5,
                CornerRadius = new CornerRadius(0, 5, 5, 0),
                Background = new SolidColorBrush(Color.Orange)
            };
            Grid.SetColumn(promoMark, 0);
            // A thin orange strip on the left, shown only for lines whose isPromo is true.
            promoMark.SetBinding(VisualElement.IsVisibleProperty, new Binding("isPromo"));
            mainGrid.Children.Add(promoMark);

            var contentGrid = new Grid();
            Grid.SetColumn(contentGrid, 1);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var descriptionGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Grid.SetRow(descriptionGrid, 0);
            Grid.SetColumn(descriptionGrid, 0);
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var descriptionLabel = new Label
            {
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = 14,
                TextColor = Color.Black,
                FontFamily = (OnPlatform<string>)FindResource("RegularFont"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(descriptionLabel, 0);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            descriptionGrid.Children.Add(descriptionLabel);

            var comboLabel = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.CharacterWrap,
                FontSize = 14
            };
            Grid.SetRow(comboLabel, 1);
            // The combo line's visibility and text both come from the line's Items through their
            // converters.
            comboLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Items", converter: (IValueConverter)FindResource("ComboToVisibleConvert")));
            comboLabel.SetBinding(Label.TextProperty, new Binding("Items", converter: (IValueConverter)FindResource("ComboToItemsConvert")));
            descriptionGrid.Children.Add(comboLabel);

            contentGrid.Children.Add(descriptionGrid);

            var amountGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Grid.SetRow(amountGrid, 1);
            Grid.SetColumn(amountGrid, 0);
            amountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            amountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var txtcUnits = new Label
            {
                StyleId = "TxtcUnits",
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontFamily = (OnPlatform<string>)FindResource("SemiboldFont"),
                LineBreakMode = LineBreakMode.NoWrap
            };
            Grid.SetRow(txtcUnits, 0);
            Grid.SetColumn(txtcUnits, 0);
            // The units converter gets the label itself as its parameter.
            txtcUnits.SetBinding(Label.TextProperty, new Binding("Units", converter: (IValueConverter)FindResource("ArticleSellUnitsConvert"), converterParameter: txtcUnits));
            amountGrid.Children.Add(txtcUnits);

            var priceLabel = new Label
            {
                Margin = new Thickness(0, 0, 5, 0),
                TextColor = Color.FromHex("#FF3B30"),
                FontSize = 14,
                FontFamily = (OnPlatform<string>)FindResource("SemiboldFont"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(priceLabel, 0);
            Grid.SetColumn(priceLabel, 1);
            priceLabel.SetBinding(Label.TextProperty, new Binding("Price", stringFormat: "{0:C}"));
            amountGrid.Children.Add(priceLabel);

            contentGrid.Children.Add(amountGrid);
            mainGrid.Children.Add(contentGrid);

            card.Content = mainGrid;
            cell.View = card;
            return cell;
        }

        /// <summary>
        /// Looks in the page's resources first and then the application's; a missing key gives
        /// null, which the callers cast as a font or converter.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// All assigned in InitializeComponent.
        /// </summary>
        private ListView Categorias, Articulos, Carrito;
        private Grid ItemsContent;
        private MainPage Main;

        /// <summary>
        /// The catalogue row: description above, units and the client's price below.
        /// </summary>
        private ViewCell LoadArticleTemplate()
        {
            var grid = new Grid { Padding = new Thickness(0), Margin = new Thickness(0), VerticalOptions = LayoutOptions.FillAndExpand, RowSpacing = 0, ColumnSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var descriptionLabel = new Label
            {
                FontSize = 14,
                Margin = new Thickness(5, 0, 0, 0),
                LineBreakMode = LineBreakMode.WordWrap,
                FontFamily = (OnPlatform<string>)FindResource("RegularFont"),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center
            };
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            // The description spans both columns of the first row.
            grid.Children.Add(descriptionLabel, 0, 2, 0, 1);

            var unitsLabel = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                LineBreakMode = LineBreakMode.NoWrap,
                FontFamily = (OnPlatform<string>)FindResource("SemiboldFont"),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 15
            };
            unitsLabel.SetBinding(Label.TextProperty, new Binding("Units", converter: (IValueConverter)FindResource("ArticleUnitsConvert"), converterParameter: unitsLabel));
            grid.Children.Add(unitsLabel, 0, 1);

            var priceLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 0),
                TextColor = Color.FromHex("#FF3B30"),
                FontFamily = (OnPlatform<string>)FindResource("SemiboldFont"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 14
            };
            // The shown price comes from the page's Client (bound with this page as source) plus
            // the three prices and TypeUnit, so the catalog prices update when Client raises its
            // change.
            priceLabel.SetBinding(Label.TextProperty, new MultiBinding
            {
                Converter = (IMultiValueConverter)FindResource("SellItemPriceConvert"),
                Bindings = { new Binding("Client", source: this), new Binding("Price"), new Binding("Price2"), new Binding("Price3"), new Binding("TypeUnit") }
            });
            grid.Children.Add(priceLabel, 1, 1);

            var card = new PancakeView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(2),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 54,
                BackgroundColor = Color.White,
                CornerRadius = new CornerRadius(0),
                Content = grid
            };
            return new ViewCell { View = card };
        }
    }
}
