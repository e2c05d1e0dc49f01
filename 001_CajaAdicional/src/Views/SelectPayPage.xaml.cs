using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CajaAdicional.Controllers;
using CajaAdicional.Local;
using CajaAdicional.Models;
using CajaAdicional.Socket;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPayPage : ContentPage, INotifyPropertyChanged
    {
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

        private ObservableCollection<MoneyItem> Items = new ObservableCollection<MoneyItem>();
        private List<Inventario> SellItems = new List<Inventario>();

        private Command _onDeleteCommand;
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
        /// 0 selects cash and 1 selects card. It chooses the PayType used by the keypad commands.
        /// </summary>
        int SelectPayed = 0;

        public SelectPayPage(List<Inventario> sellItems, Clients client, Tables table, decimal total, decimal promocion, decimal subTotal, decimal taxWithDescuento,string anotacion)
        {
            InitializeComponent();
            // The screen starts on the cash tab, matching SelectPayed = 0 and the bar colors set
            // below.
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

            barEfectivo.BackgroundColor = Color.FromHex("#007AFE");
            barTarjeta.BackgroundColor = Color.White;

            labelEfectivo.TextColor = Color.White;
            labelTarjeta.TextColor = Color.Black;
            BindingContext = this;
        }

        /// <summary>
        /// Without a table the sale is sent as pending; with a table an open order is sent instead.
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

        async void CreateOrden()
        {
            // The order carries no payment list or paid flag, only the items and totals.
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

        async void onCreateOrdenOK(object sender, object e)
        {
            // Navigation happens only when the server reply is a TableOrders.
            TableOrders invoice = e as TableOrders;
            UserDialogs.Instance.HideLoading();
            if (invoice != null)
            {
                await Navigation.PushAsync(new OrdenOkPage(invoice));
            }
        }

        private async void onEfectivo(object sender, EventArgs e)
        {
            Caption = "EFECTIVO";
            SelectPayed = 0;

            barEfectivo.BackgroundColor = Color.FromHex("#007AFE");
            barTarjeta.BackgroundColor = Color.White;

            labelEfectivo.TextColor = Color.White;
            labelTarjeta.TextColor = Color.Black;
        }

        /// <summary>
        /// The sender carries an int flag: 0 sends whatever was entered as an unpaid (pending)
        /// sale, and any other value adds the amount and sends a paid sale only once the total is
        /// covered.
        /// </summary>
        void onEfectivoResult(object sender, decimal cantidad)
        {
            // Convert.ToBoolean on an int is true for any nonzero value, so only an exact 0 takes
            // the pending branch.
            if (!Convert.ToBoolean((int)(sender)))
            {
                if (cantidad > 0)
                {
                    AddMoney(cantidad, PayType.Money);
                    Recibido = GetRecidido();
                    Faltante = CurrentTotal - Recibido;
                }
                // A pending sale is sent even when no amount was entered, so an unpaid sale can go
                // out with an empty payment list.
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
        /// Records a payment of the given type and folds every earlier payment of that type into
        /// it, so the list holds at most one entry per type.
        /// </summary>
        private void AddMoney(decimal cantidad, PayType type = PayType.Money)
        {
            // Faltante is refreshed here because the change below is measured against what was
            // still owed before this payment. For example, with a total of 100 and nothing
            // received, a cash entry of 150 gets Change = 50.
            Faltante = CurrentTotal - Recibido;
            decimal previo = 0; ;
            MoneyItem item = new MoneyItem();
            item.Type = type;
            item.Date = DateTime.Now;
            item.Currency = "MX";
            item.Total = cantidad;
            item.Total = cantidad;
            // Change is set only when this single entry overshoots the amount owed; entries that
            // merely complete the total get no change.
            if (item.Total > Faltante)
            {
                item.Change = item.Total - Faltante;
            }

            // ToList takes a snapshot so entries can be removed from the observable collection
            // while looping.
            var previos = Items.Where(x => x.Type == item.Type).ToList();
            for (int q = 0; q < previos.Count(); q++)
            {
                var previo1 = previos[q];
                previo += previo1.Total;
                Items.Remove(previo1);
                // Since every add merges, at most one earlier entry of this type exists here, so
                // the merged total is the old amount plus the new one. For example, cash 40
                // followed by cash 30 leaves a single cash entry of 70.
                item.Total += previo;
            }          

            // The merged entry is appended last, so a type that is paid again moves to the end of
            // the list.
            Items.Add(item);
        }

        /// <summary>
        /// Sums the gross amounts, change included, so Recibido can exceed CurrentTotal. With a
        /// total of 100 and 150 in cash, Recibido is 150 and Faltante becomes -50.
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
            SelectPayed = 1;

            barTarjeta.BackgroundColor = Color.FromHex("#007AFE");
            barEfectivo.BackgroundColor = Color.White;

            labelEfectivo.TextColor = Color.Black;
            labelTarjeta.TextColor = Color.White;
        }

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

        async void onDelete(object sender, EventArgs e)
        {
            // The delete menu item is bound to the row's MoneyItem. Removing it drops the whole
            // merged amount for that payment type, not only the last entry.
            var m = (sender as MenuItem).BindingContext as MoneyItem;
            if (m != null)
            {
                Items.Remove(m);
                Recibido = GetRecidido();
                Faltante = CurrentTotal - Recibido;
            }
        }

        async void onCobrar(object sender, EventArgs e)
        {
            // A paid sale needs the received amounts to cover the full total. Pending sales go
            // through CreateSell(0) instead.
            if (Recibido < CurrentTotal)
            {
                await Application.Current.MainPage.DisplayAlert("Monto Insuficiente", "Debes cubrir el monto a cobrar", "Aceptar");
                return;
            }

            CreateSell(1);
        }

        /// <summary>
        /// isPayed is 1 for a fully paid sale and 0 for a pending one. The payment list and totals
        /// are sent as they stand at the time of the call.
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
                ws.Cambio = Cambio;
                ws.Recibido = Recibido;
                ws.Impuesto = TaxWithDescuento;

                // The loading dialog stays up until onCreateSellOK hides it.
                UserDialogs.Instance.ShowLoading("Enviando Venta...");
                await Globals.client.SendMessage(WebType.CreateSell, ws, onCreateSellOK);
            }
            catch (Exception e)
            {

            }
        }

        async void onCreateSellOK(object sender, object e)
        {
            // The navigation to the confirmation page happens only when the server reply is an
            // Invoice; any other reply just closes the loading dialog.
            Invoice invoice = e as Invoice;
            UserDialogs.Instance.HideLoading();
            if (invoice != null)
            {
                await Navigation.PushAsync(new SellOkPage(invoice));
            }
        }

        /// <summary>
        /// Parameterless constructor: no client, table or totals are set, so CurrentTotal is 0 and
        /// Caption starts empty.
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

        void onNumber(object sender, EventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // A lone "0", which onDelete leaves behind, is replaced by the next digit so
                // amounts never start with a leading zero.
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

        void onDot(object sender, EventArgs e)
        {
            // A decimal point needs at least one digit before it, and only one point is allowed.
            if (!string.IsNullOrEmpty(Numbers))
            {
                if (!Numbers.Contains("."))
                {
                    Numbers += ".";
                }
            }
        }

        async Task onDelete()
        {
            string q = Numbers?.ToString();
            if (!string.IsNullOrEmpty(q))
            {
                if (q.Length > 0)
                {
                    string newQ = q.Substring(0, q.Length - 1);
                    // Deleting the last digit leaves "0" rather than an empty string, so the
                    // display never goes blank once typing has started.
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

        async Task onCancel()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        async Task onPending()
        {
            // Convert.ToDecimal parses with the current culture. Empty or unparsable input throws
            // and is treated as 0, and a zero or negative amount is never added.
            decimal result = 0;
            try
            {
                result = Convert.ToDecimal(Numbers);
            }
            catch
            {
                result = 0;
            }

            // SelectPayed 0 means cash and 1 means card, set by the onEfectivo and onTarjeta tab
            // handlers.
            if (SelectPayed == 0)
            {
                if (result > 0)
                {
                    AddMoney(result, PayType.Money);
                    Recibido = GetRecidido();
                }
                // The pending sale is sent whether or not an amount was typed, and unlike onAccept
                // the keypad text is kept.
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

        async Task onAccept()
        {
            decimal result = 0;
            try
            {
                result = Convert.ToDecimal(Numbers);
            }
            catch
            {
                result = 0;
            }

            // The keypad is cleared before the payment is recorded, so the next entry starts fresh
            // even when the amount was rejected.
            Numbers = string.Empty;

            if (SelectPayed == 0)
            {
                if (result > 0)
                {
                    AddMoney(result, PayType.Money);
                    Recibido = GetRecidido();
                    // Reaching or passing the total sends the paid sale right away, without going
                    // through onCobrar.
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
    }
}
