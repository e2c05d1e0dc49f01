/*
 * Collects one or more cash and card payments against a sale total and sends the sale, or an order
 * for a table, through Globals.client. The keypad builds the amount as text in Numbers. The accept
 * and pending tiles parse that text and pass it to AddMoney, which keeps at most one entry per
 * payment method in Items, and GetRecidido sums those entries into Recibido. CreateSell packs the
 * sale items as JSON with Items, the totals and the change, and shows a loading dialog.
 * onCreateSellOK hides that dialog on the reply and opens SellOkPage with the invoice. The page is
 * its own binding context and builds its view in InitializeComponent, which must run before the
 * constructors touch barEfectivo, labelEfectivo or Data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CajaAdicional.Dictionary;
using CajaAdicional.Models;
using CajaAdicional.Socket;
using Newtonsoft.Json;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPayPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Each bound property raises OnPropertyChanged with its own name. Because BindingContext
        /// is the page itself, the header label bound to CurrentTotal and the keypad display bound
        /// to Numbers refresh on every set.
        /// </summary>
        decimal _total;
        public decimal CurrentTotal
        {
            get { return _total; }
            set
            {
                _total = value;
                OnPropertyChanged("CurrentTotal");
            }
        }

        /// <summary>
        /// Sum of every payment entry as computed by GetRecidido, overpayment included, so it can
        /// exceed CurrentTotal; a total of 100 paid with 110 in cash leaves 110 here.
        /// </summary>
        decimal _recibido;
        public decimal Recibido
        {
            get { return _recibido; }
            set
            {
                _recibido = value;
                OnPropertyChanged("Recibido");
            }
        }

        /// <summary>
        /// Set only in CreateSell, just before the sale is sent, so it stays 0 while payments are
        /// being entered.
        /// </summary>
        decimal _cambio;
        public decimal Cambio
        {
            get { return _cambio; }
            set
            {
                _cambio = value;
                OnPropertyChanged("Cambio");
            }
        }

        int invoiceID = 0;
        int invoiceCode = 0;
        
        bool InvoiceCreate = false;

        string _numbers;
        public string Numbers
        {
            get { return _numbers; }
            set
            {
                _numbers = value;
                OnPropertyChanged("Numbers");
            }
        }

        string _caption;
        public string Caption
        {
            get
            {
                return _caption;
            }
            set {
                _caption = value;
                OnPropertyChanged("Caption");
            }
        }

        /// <summary>
        /// Payment entries shown by the Data list. AddMoney merges them by PayType, and the row's
        /// delete action removes them; their Totals are the source of Recibido.
        /// </summary>
        private ObservableCollection<MoneyItem> Items = new ObservableCollection<MoneyItem>();
        /// <summary>
        /// Passed in by the constructor and serialized to JSON on each sale or order sent; never
        /// changed here.
        /// </summary>
        private List<Inventario> SellItems = new List<Inventario>();

        private Command _onDeleteCommand;
        /// <summary>
        /// Each command is created on first read and then reused. The keypad action tiles bind to
        /// these properties by their exact names, so renaming a property breaks its tile.
        /// </summary>
        public Command onDeleteCommand => _onDeleteCommand ?? (_onDeleteCommand = new Command(async () => await onDelete()));

        private Command _onPendingCommand;
        public Command onPendingCommand => _onPendingCommand ?? (_onPendingCommand = new Command(async () => await onPending()));

        private Command _onAcceptCommand;
        public Command onAcceptCommand => _onAcceptCommand ?? (_onAcceptCommand = new Command(async () => await onAccept()));

        Clients _client;
        public Clients Client { get { return _client; } set { _client = value; OnPropertyChanged("Client"); } }

        Tables _table;
        public Tables Table { get { return _table; } set { _table = value; OnPropertyChanged("Table"); } }

        string _anotacion;
        public string Anotacion { get { return _anotacion; } set { _anotacion = value; OnPropertyChanged("Anotacion"); } }

        decimal _descuento;
        public decimal Descuento { get { return _descuento; } set { _descuento = value; OnPropertyChanged("Descuento"); } }

        decimal _promocion;
        public decimal Promocion
        {
            get { return _promocion; }
            set { _promocion = value; OnPropertyChanged("Promocion"); }
        }

        decimal _subTotal;
        public decimal SubTotal
        {
            get { return _subTotal; }
            set { _subTotal = value; OnPropertyChanged("SubTotal"); }
        }

        /// <summary>
        /// CurrentTotal minus Recibido, negative when overpaid. AddMoney reads it to compute
        /// change, so it must hold the value from before the new payment.
        /// </summary>
        decimal _faltante;
        public decimal Faltante
        {
            get { return _faltante; }
            set { _faltante = value; OnPropertyChanged("Faltante"); }
        }

        string PromoCode = string.Empty;
        string PromoInvoiceID = string.Empty;

        decimal _taxWithDescuento;
        public decimal TaxWithDescuento { get { return _taxWithDescuento; } set { _taxWithDescuento = value; OnPropertyChanged("TaxWithDescuento"); } }
        /// <summary>
        /// Method chosen with the two bars; onPending and onAccept use it to pick the PayType of
        /// the typed amount.
        /// </summary>
        PayType SelectPayed = PayType.Money;

        /// <summary>
        /// client must not be null, because Title reads its Name. Numbers starts null, which every
        /// keypad handler accepts.
        /// </summary>
        public SelectPayPage(List<Inventario> sellItems, Clients client, Tables table, decimal total, decimal promocion, decimal subTotal, decimal taxWithDescuento,string anotacion)
        {
            InitializeComponent();
            Caption = "EFECTIVO";
            Title = client.Name;
            SellItems = sellItems;
            Client = client;
            Table = table;
            CurrentTotal = total;
            Promocion = promocion;
            SubTotal = subTotal;
            TaxWithDescuento = taxWithDescuento;
            Anotacion = anotacion;
            Data.ItemsSource = Items;

            // Shows cash as selected to match the initial Money value of SelectPayed; these views
            // exist only after InitializeComponent.
            barEfectivo.BackgroundColor = Color.FromHex("#007AFE");
            barTarjeta.BackgroundColor = Color.White;

            labelEfectivo.TextColor = Color.White;
            labelTarjeta.TextColor = Color.Black;
            BindingContext = this;
        }

        /// <summary>
        /// Without a table, pending saves an unpaid sale (isPayed 0) with whatever payments exist;
        /// with a table, it sends an order instead.
        /// </summary>
        void onPendiente(object sender, EventArgs e)
        {
            if (Table == null)
            {
                CreateSell(0);
            }
            else
            {
                CreateOrden();
            }
        }

        /// <summary>
        /// Carries the same sale data as CreateSell but no payment entries or change;
        /// onCreateOrdenOK hides the loading dialog when the server replies.
        /// </summary>
        async void CreateOrden()
        {
            WebPOSOrden ws = new WebPOSOrden();
            ws.Table = Table;
            ws.Client = Client;
            ws.Employee = Globals.user;
            ws.Items = JsonConvert.SerializeObject(SellItems);
            ws.Anotacion = Anotacion;
            ws.Impuesto = TaxWithDescuento;
            ws.Total = CurrentTotal;
            ws.SubTotal = SubTotal;
            ws.Impuesto = TaxWithDescuento;

            UserDialogs.Instance.ShowLoading("Enviando Orden...");
            await Globals.client.SendMessage(WebType.CreateOrden, ws, onCreateOrdenOK);
        }

        /// <summary>
        /// Hides the loading dialog for any reply, but navigates only when the reply is a
        /// TableOrders.
        /// </summary>
        async void onCreateOrdenOK(object sender, object e)
        {
            TableOrders orden = e as TableOrders;
            UserDialogs.Instance.HideLoading();
            if (orden != null)
            {
                await Navigation.PushAsync(new OrdenOkPage(orden));
            }
        }

        /// <summary>
        /// Only switches the method for later amounts; entries already in Items keep their type.
        /// </summary>
        private async void onEfectivo(object sender, EventArgs e)
        {
            Caption = "EFECTIVO";
            SelectPayed = PayType.Money;

            barEfectivo.BackgroundColor = Color.FromHex("#007AFE");
            barTarjeta.BackgroundColor = Color.White;

            labelEfectivo.TextColor = Color.White;
            labelTarjeta.TextColor = Color.Black;
        }

        /// <summary>
        /// sender is unboxed as an int flag, and a non-int sender throws InvalidCastException. Zero
        /// means pending: a positive amount is added, then the sale is sent unpaid. Nonzero means
        /// accept: the sale is sent paid only once Recibido reaches CurrentTotal.
        /// </summary>
        void onEfectivoResult(object sender, decimal cantidad)
        {
            if (!Convert.ToBoolean((int)(sender)))
            {
                if (cantidad > 0)
                {
                    AddMoney(cantidad, PayType.Money);
                    Recibido = GetRecidido();
                    Faltante = CurrentTotal - Recibido;
                }
                CreateSell(0);
            }
            else
            {
                if (cantidad > 0)
                {
                    AddMoney(cantidad, PayType.Money);
                    Recibido = GetRecidido();
                    Faltante = CurrentTotal - Recibido;
                    if (Recibido >= CurrentTotal)
                    {
                        CreateSell(1);
                    }
                }

            }
        }

        /// <summary>
        /// Faltante is refreshed from the current Recibido first, so it describes the debt before
        /// this payment.
        /// </summary>
        private void AddMoney(decimal cantidad, PayType type = PayType.Money)
        {
            Faltante = CurrentTotal - Recibido;
            decimal previo = 0; ;
            MoneyItem item = new MoneyItem();
            item.Type = type;
            item.Date = DateTime.Now;
            item.Currency = "MX";
            item.Total = cantidad;
            item.Total = cantidad;
            // Change is taken from the new amount alone, before merging. With a total of 100 and
            // 60 already in cash, Faltante is 40, so a further 50 gives a change of 10.
            if (item.Total > Faltante)
            {
                item.Change = item.Total - Faltante;
            }

            // Every add merges and deletes only remove, so Items holds at most one entry per type,
            // and this loop meets at most one earlier entry. In the example above the 60 is
            // removed and the new entry becomes 110.
            var previos = Items.Where(x => x.Type == item.Type).ToList();
            for (int q = 0; q < previos.Count(); q++)
            {
                var previo1 = previos[q];
                previo += previo1.Total;
                Items.Remove(previo1);
                item.Total += previo;
            }          

            Items.Add(item);
        }

        /// <summary>
        /// Plain sum of the entry Totals, 0 for an empty list; merged Totals include any
        /// overpayment.
        /// </summary>
        decimal GetRecidido()
        {
            decimal Total = 0;
            foreach (var item in Items)
            {
                Total += item.Total;
            }
            return Total;
        }

        private async void onTarjeta(object sender, EventArgs e)
        {
            Caption = "TARJETA";
            SelectPayed = PayType.CreditCard;

            barTarjeta.BackgroundColor = Color.FromHex("#007AFE");
            barEfectivo.BackgroundColor = Color.White;

            labelEfectivo.TextColor = Color.Black;
            labelTarjeta.TextColor = Color.White;
        }

        /// <summary>
        /// Same flow as onEfectivoResult, with the amount recorded as a credit card payment.
        /// </summary>
        void onTarjetaResult(object sender, decimal cantidad)
        {
            if (!Convert.ToBoolean((int)(sender)))
            {
                if (cantidad > 0)
                {
                    AddMoney(cantidad, PayType.CreditCard);
                    Recibido = GetRecidido();
                    Faltante = CurrentTotal - Recibido;
                }
                CreateSell(0);
            }
            else
            {
                if (cantidad > 0)
                {
                    AddMoney(cantidad, PayType.CreditCard);
                    Recibido = GetRecidido();
                    Faltante = CurrentTotal - Recibido;
                    if (Recibido >= CurrentTotal)
                    {
                        CreateSell(1);
                    }
                }
            }
        }

        /// <summary>
        /// The menu item's BindingContext is the row's MoneyItem. After removing it, Recibido and
        /// Faltante are recomputed, so the remaining debt grows by that entry's Total.
        /// </summary>
        async void onDelete(object sender, EventArgs e)
        {
            var m = (sender as MenuItem).BindingContext as MoneyItem;
            if (m != null)
            {
                Items.Remove(m);
                Recibido = GetRecidido();
                Faltante = CurrentTotal - Recibido;
            }
        }

        /// <summary>
        /// Refuses to charge until the payments cover the total, then sends the sale as paid.
        /// </summary>
        async void onCobrar(object sender, EventArgs e)
        {
            if (Recibido < CurrentTotal)
            {
                await Application.Current.MainPage.DisplayAlert("Monto Insuficiente", "Debes cubrir el monto a cobrar", "Aceptar");
                return;
            }

            CreateSell(1);
        }

        /// <summary>
        /// isPayed is 1 when the payments cover the total and 0 for a pending sale. Any exception
        /// raised while building or sending, including one from the awaited SendMessage, lands in
        /// the catch below.
        /// </summary>
        async void CreateSell(int isPayed)
        {
            try
            {
                WebPOSSell ws = new WebPOSSell();
                ws.Table = Table;
                ws.Client = Client;
                ws.Employee = Globals.user;
                ws.Items = JsonConvert.SerializeObject(SellItems);
                ws.isPayed = isPayed;
                ws.Anotacion = Anotacion;
                ws.Moneys = Items;
                ws.Total = CurrentTotal;
                ws.SubTotal = SubTotal;
                // The change is what was received over the total; a sale not covered has none.
                Cambio = Math.Max(0, Recibido - CurrentTotal);
                ws.Cambio = Cambio;
                ws.Recibido = Recibido;
                ws.Impuesto = TaxWithDescuento;

                UserDialogs.Instance.ShowLoading("Enviando Venta...");
                await Globals.client.SendMessage(WebType.CreateSell, ws, onCreateSellOK);
            }
            catch (Exception e)
            {
                // The sale was not sent: the loading is hidden and the reason shown.
                UserDialogs.Instance.HideLoading();
                await DisplayAlert("Error", e.Message, "Aceptar");
            }
        }

        /// <summary>
        /// The loading dialog is hidden for any reply; SellOkPage opens only when the reply is an
        /// Invoice.
        /// </summary>
        async void onCreateSellOK(object sender, object e)
        {
            Invoice invoice = e as Invoice;
            UserDialogs.Instance.HideLoading();
            if (invoice != null)
            {
                await Navigation.PushAsync(new SellOkPage(invoice));
            }
        }

        /// <summary>
        /// Leaves Client, Table and the totals at their defaults and Caption unset; only the view,
        /// the list source and the cash highlight are prepared.
        /// </summary>
        public SelectPayPage()
        {
            InitializeComponent();
            Data.ItemsSource = Items;
           
            barEfectivo.BackgroundColor = Color.FromHex("#007AFE");
            barTarjeta.BackgroundColor = Color.White;

            labelEfectivo.TextColor = Color.White;
            labelTarjeta.TextColor = Color.Black;
            BindingContext = this;
        }

        /// <summary>
        /// A lone leading "0" is replaced rather than extended: "0" then 5 gives "5", while "0"
        /// then 0 stays "0". Any other text is appended to, so "12" then 3 gives "123".
        /// </summary>
        void onNumber(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                if (!string.IsNullOrEmpty(Numbers))
                {
                    if (Numbers.Length == 1)
                    {
                        if (Numbers.Substring(0, 1) == "0")
                        {
                            Numbers = "";
                        }
                    }
                }
                Numbers += button.Text;
            }
        }

        /// <summary>
        /// A point is added only after at least one digit and at most once, so "12" becomes "12."
        /// and a second press does nothing.
        /// </summary>
        void onDot(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Numbers))
            {
                if (!Numbers.Contains("."))
                {
                    Numbers += ".";
                }
            }
        }

        /// <summary>
        /// Drops the last character and falls back to "0" when nothing would remain: "12.5" becomes
        /// "12.", and "5" becomes "0". Null or empty text is left unchanged.
        /// </summary>
        async Task onDelete()
        {
            string q = Numbers;
            if (!string.IsNullOrEmpty(q))
            {
                if (q.Length > 0)
                {
                    string newQ = q.Substring(0, q.Length - 1);
                    if (!string.IsNullOrEmpty(newQ))
                    {
                        Numbers = newQ;
                    }
                    else
                    {
                        Numbers = "0";
                    }
                }
            }
        }

        /// <summary>
        /// Closes the topmost popup with animation.
        /// </summary>
        async Task onCancel()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        async Task onPending()
        {
            // The keypad types a decimal point, so the amount is read with it on every device
            // culture. Empty or unparsable input throws and is treated as 0, and a zero or
            // negative amount is never added.
            decimal result = 0;
            try
            {
                result = Convert.ToDecimal(Numbers, CultureInfo.InvariantCulture);
            }
            catch
            {
                result = 0;
            }

            // Both branches send an unpaid sale even when nothing valid was typed; the selected
            // method only sets the type of a positive amount.
            if (SelectPayed == PayType.Money)
            {
                if (result > 0)
                {
                    AddMoney(result, PayType.Money);
                    Recibido = GetRecidido();
                }
                CreateSell(0);
            }
            else
            {
                if (result > 0)
                {
                    AddMoney(result, PayType.CreditCard);
                    Recibido = GetRecidido();
                }
                CreateSell(0);
            }
        }

        /// <summary>
        /// Parsed the same way as in onPending, so empty or unparsable text counts as 0.
        /// </summary>
        async Task onAccept()
        {
            decimal result = 0;
            try
            {
                result = Convert.ToDecimal(Numbers, CultureInfo.InvariantCulture);
            }
            catch
            {
                result = 0;
            }

            // Cleared right after parsing, so the next digit starts a new amount even when this
            // one was rejected.
            Numbers = string.Empty;

            if (SelectPayed == PayType.Money)
            {
                if (result > 0)
                {
                    AddMoney(result, PayType.Money);
                    Recibido = GetRecidido();
                    // With a total of 100, accepting 60 only records it. Accepting 40 next merges
                    // into a cash entry of 100, which reaches the total and sends the sale as
                    // paid.
                    if (Recibido >= CurrentTotal)
                    {
                        CreateSell(1);
                    }
                }
            }
            else
            {
                if (result > 0)
                {
                    AddMoney(result, PayType.CreditCard);
                    Recibido = GetRecidido();
                    if (Recibido >= CurrentTotal)
                    {
                        CreateSell(1);
                    }
                }
            }
        }

        /// <summary>
        /// Created by InitializeComponent and recolored by the constructors and by onEfectivo and
        /// onTarjeta to show the selected method.
        /// </summary>
        private PancakeView barEfectivo, barTarjeta;
        private Label labelEfectivo, labelTarjeta;
        private ListView Data;

        /// <summary>
        /// Builds the whole page in code. It first fills the page Resources with the platform fonts
        /// and the PayToStringConvert converter, which the row template reads. It then lays out
        /// four rows: the bound total header, the cash and card bars, the payments list, and a
        /// keypad. Digit buttons call onNumber, the point calls onDot, and the three action tiles
        /// bind to the delete, pending and accept commands. Along the way it assigns the bar, label
        /// and list fields that the constructors use afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            OnPlatform<string> PlatformFont(string androidFont, string iosFont)
            {
                var font = new OnPlatform<string>();
                font.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = androidFont });
                font.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = iosFont });
                return font;
            }

            ImageSource SvgSource(string path)
            {
                return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(path);
            }

            OnPlatform<string> boldFont = PlatformFont("SFProDisplay-Bold.ttf#SF Pro Display", "SFProDisplay-Bold");
            OnPlatform<string> mediumFont = PlatformFont("SFProDisplay-Medium.ttf#SF Pro Display", "SFProDisplay-Medium");
            OnPlatform<string> regularFont = PlatformFont("SFProDisplay-Regular.ttf#SF Pro Display", "SFProDisplay-Regular");
            OnPlatform<string> semiboldFont = PlatformFont("SFProDisplay-Semibold.ttf#SF Pro Display", "SFProDisplay-Semibold");
            OnPlatform<string> lightFont = PlatformFont("SFProDisplay-Light.ttf#SF Pro Display", "SFProDisplay-Light");
            OnPlatform<string> ultralightFont = PlatformFont("SFProDisplay-Ultralight.ttf#SF Pro Display", "SFProDisplay-Ultralight");

            var resources = new ResourceDictionary();
            resources.Add("BoldFont", boldFont);
            resources.Add("MediumFont", mediumFont);
            resources.Add("RegularFont", regularFont);
            resources.Add("SemiboldFont", semiboldFont);
            resources.Add("LightFont", lightFont);
            resources.Add("UltralightFont", ultralightFont);
            resources.Add("PayToStringConvert", new PayToStringConvert());
            Resources = resources;

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = Color.FromHex("#F2F1F6");

            var root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Total header
            var totalGrid = new Grid { BackgroundColor = Color.FromHex("#D8DBE0"), HeightRequest = 40 };
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var totalTitle = new Label
            {
                Text = "Total",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 18,
                TextColor = Color.Gray,
                FontFamily = semiboldFont
            };
            Grid.SetColumn(totalTitle, 0);
            totalGrid.Children.Add(totalTitle);
            var totalValue = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 32,
                TextColor = Color.Black,
                FontFamily = boldFont
            };
            totalValue.SetBinding(Label.TextProperty, new Binding("CurrentTotal", stringFormat: "{0:C}"));
            Grid.SetColumn(totalValue, 1);
            totalGrid.Children.Add(totalValue);
            Grid.SetRow(totalGrid, 0);
            root.Children.Add(totalGrid);

            // Payment method selection
            PancakeView CreatePaymentBar(string barName, string iconPath, string labelName, string text, EventHandler tapped, out Label label)
            {
                var bar = new PancakeView
                {
                    Padding = 0,
                    BackgroundColor = Color.White,
                    Margin = 5,
                    HeightRequest = 60,
                    IsClippedToBounds = true,
                    StyleId = barName
                };
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += tapped;
                bar.GestureRecognizers.Add(tap);

                var content = new Grid();
                content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
                content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                var icon = new SvgCachedImage
                {
                    Margin = 0,
                    HeightRequest = 64,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = SvgSource(iconPath)
                };
                Grid.SetColumn(icon, 0);
                content.Children.Add(icon);
                label = new Label
                {
                    Text = text,
                    Margin = new Thickness(5, 0, 0, 5),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    FontSize = 16,
                    FontFamily = semiboldFont,
                    StyleId = labelName
                };
                Grid.SetColumn(label, 1);
                content.Children.Add(label);
                bar.Content = content;
                return bar;
            }

            var paymentGrid = new Grid();
            paymentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            paymentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            barEfectivo = CreatePaymentBar("barEfectivo", "images/svg/svg_cash_btn.svg", "labelEfectivo", "Efectivo", onEfectivo, out labelEfectivo);
            Grid.SetColumn(barEfectivo, 0);
            paymentGrid.Children.Add(barEfectivo);
            barTarjeta = CreatePaymentBar("barTarjeta", "images/svg/svg_card_btn.svg", "labelTarjeta", "Tarjeta", onTarjeta, out labelTarjeta);
            Grid.SetColumn(barTarjeta, 1);
            paymentGrid.Children.Add(barTarjeta);
            Grid.SetRow(paymentGrid, 1);
            root.Children.Add(paymentGrid);

            // Payments list
            var listGrid = new Grid { Margin = 0, ColumnSpacing = 0, RowSpacing = 0 };
            Data = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                IsGroupingEnabled = false,
                BackgroundColor = Color.FromHex("#F2F1F6"),
                RowHeight = 42,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.FromHex("#D0D3D9"),
                SelectionMode = ListViewSelectionMode.None,
                StyleId = "Data"
            };
            Data.ItemTemplate = (DataTemplate)LoadDataTemplate();
            listGrid.Children.Add(Data);
            Grid.SetRow(listGrid, 2);
            root.Children.Add(listGrid);

            // Number pad
            Button CreatePadButton(string text, EventHandler clicked)
            {
                var button = new Button
                {
                    Margin = 5,
                    Text = text,
                    CornerRadius = 5,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Black,
                    FontFamily = semiboldFont,
                    FontSize = 18
                };
                button.Clicked += clicked;
                return button;
            }

            Grid CreatePadRow(int row, string first, string second, string third)
            {
                var padRow = new Grid();
                padRow.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
                padRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                padRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                padRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                string[] texts = { first, second, third };
                for (int column = 0; column < texts.Length; column++)
                {
                    Button button = CreatePadButton(texts[column], onNumber);
                    Grid.SetColumn(button, column);
                    padRow.Children.Add(button);
                }
                Grid.SetRow(padRow, row);
                Grid.SetColumn(padRow, 0);
                return padRow;
            }

            PancakeView CreateActionButton(int row, string color, string commandPath, string iconPath)
            {
                var action = new PancakeView
                {
                    Margin = 5,
                    Padding = 5,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.FromHex(color),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(action, row);
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
                action.GestureRecognizers.Add(tap);
                action.Content = new SvgCachedImage
                {
                    Source = SvgSource(iconPath),
                    Aspect = Aspect.AspectFit
                };
                return action;
            }

            var padScroll = new ScrollView();
            Grid.SetRow(padScroll, 3);
            var padFrame = new PancakeView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#D8DBE0"),
                Margin = new Thickness(5, 0, 5, 0)
            };
            var padGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            for (int i = 0; i < 5; i++)
            {
                padGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            padGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            padGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            var displayGrid = new Grid();
            Grid.SetRow(displayGrid, 0);
            Grid.SetColumn(displayGrid, 0);
            var displayHeight = new OnPlatform<GridLength>();
            displayHeight.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = "60" });
            displayHeight.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = "48" });
            displayGrid.RowDefinitions.Add(new RowDefinition { Height = displayHeight });
            var displayFrame = new PancakeView { BackgroundColor = Color.White, Margin = 5, Padding = 0 };
            var displayFontSize = new OnPlatform<double>();
            displayFontSize.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = "32" });
            displayFontSize.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = "42" });
            var numbersLabel = new Label
            {
                Margin = 2,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontFamily = semiboldFont,
                FontSize = displayFontSize
            };
            numbersLabel.SetBinding(Label.TextProperty, "Numbers");
            displayFrame.Content = numbersLabel;
            displayGrid.Children.Add(displayFrame);
            padGrid.Children.Add(displayGrid);

            padGrid.Children.Add(CreatePadRow(1, "7", "8", "9"));
            padGrid.Children.Add(CreatePadRow(2, "4", "5", "6"));
            padGrid.Children.Add(CreatePadRow(3, "1", "2", "3"));

            var zeroRow = new Grid();
            Grid.SetRow(zeroRow, 4);
            Grid.SetColumn(zeroRow, 0);
            zeroRow.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            Button zeroButton = CreatePadButton("0", onNumber);
            Grid.SetColumn(zeroButton, 0);
            Grid.SetColumnSpan(zeroButton, 2);
            zeroRow.Children.Add(zeroButton);
            Button dotButton = CreatePadButton(".", onDot);
            Grid.SetColumn(dotButton, 2);
            zeroRow.Children.Add(dotButton);
            padGrid.Children.Add(zeroRow);

            var actionGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            Grid.SetRow(actionGrid, 0);
            Grid.SetColumn(actionGrid, 1);
            Grid.SetRowSpan(actionGrid, 5);
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
            actionGrid.Children.Add(CreateActionButton(0, "#FF3B30", "onDeleteCommand", "images/svg/svg_delete_ico.svg"));
            actionGrid.Children.Add(CreateActionButton(1, "#FFD507", "onPendingCommand", "images/svg/svg_pend_btn.svg"));
            actionGrid.Children.Add(CreateActionButton(2, "#30D058", "onAcceptCommand", "images/svg/svg_ok_btn.svg"));
            padGrid.Children.Add(actionGrid);

            padFrame.Content = padGrid;
            padScroll.Content = padFrame;
            root.Children.Add(padScroll);

            Content = root;
        }

        /// <summary>
        /// Returns a factory that builds one cell per MoneyItem: the payment type on the left,
        /// turned into text by PayToStringConvert, and its Total in currency format on the right.
        /// It reads fonts from the page Resources, so it works only after InitializeComponent has
        /// set them.
        /// </summary>
        private object LoadDataTemplate() => new DataTemplate(() =>
        {
            // Shown as the row's context action; the cell hands its MoneyItem to the menu item as
            // BindingContext, which onDelete uses to find the entry.
            MenuItem mnDelete = new MenuItem { Text = "Eliminar", IsDestructive = true };
            mnDelete.Clicked += onDelete;

            var viewCell = new ViewCell()
            {
                ContextActions = { mnDelete }
            };

            Grid miGrid = new Grid
            {
                RowDefinitions =
                {
                      new RowDefinition {Height = GridLength.Star},
                },
                ColumnDefinitions =
                {
                  new ColumnDefinition{Width = GridLength.Star},
                  new ColumnDefinition{Width = GridLength.Star},
                },
            };

            Grid tipoGrid = new Grid
            {
                Padding = 1,
            };
            Grid.SetRow(tipoGrid, 0);

            Grid rowGrid = new Grid
            {
                RowDefinitions =
                {
                      new RowDefinition {Height = GridLength.Star},
                },
            };

            Grid labelGrid = new Grid
            {
                Padding = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(labelGrid, 0);

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 18,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                FontFamily = (OnPlatform<string>)Resources["RegularFont"]
            };
            Grid.SetRow(titleLabel, 0);

            // Binds to the entry's Type; the converter from the page resources supplies the text
            // shown.
            titleLabel.SetBinding(
               Label.TextProperty,
               new Binding { Path = "Type", Converter = (IValueConverter)Resources["PayToStringConvert"] }
            );

            labelGrid.Children.Add(titleLabel);
            rowGrid.Children.Add(labelGrid);
            tipoGrid.Children.Add(rowGrid);

            Grid totalGrid = new Grid
            {
                Padding = new Thickness(5, 2, 5, 2),
            };
            Grid.SetRow(totalGrid, 0);
            // Placed in the second star column, so type and amount each take half the row width.
            Grid.SetColumn(totalGrid, 1);

            Label detailLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 16,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                FontFamily = (OnPlatform<string>)Resources["BoldFont"]
            };

            // Shows the entry's Total, which after merging includes any earlier payments of the
            // same type and any overpayment.
            detailLabel.SetBinding(
                Label.TextProperty,
                new Binding { StringFormat = "{0:C}", Path = "Total" }
            );

            totalGrid.Children.Add(detailLabel);
            miGrid.Children.Add(tipoGrid);
            miGrid.Children.Add(totalGrid);

            var innerFrameLayout = new Frame()
            {
                IsClippedToBounds = true,
                BackgroundColor = Color.White,
                CornerRadius = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Content = miGrid
            };

            viewCell.View = innerFrameLayout;
            return viewCell;
        });
    }
}
