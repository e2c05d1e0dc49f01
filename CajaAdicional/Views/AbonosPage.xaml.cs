/*
 * Records partial payments against one invoice, in cash or by card, and keeps the received,
 * missing and paid state in step with a socket server. Appearing stores the instance in the static
 * window property, requests the invoice's payments and shows a loading dialog that onAbonos hides
 * once the list arrives. Each cash or card button opens a number popup, and its result handler
 * caps the amount to what is missing, adds it through AddMoney, recomputes Recibido and sends the
 * whole list. A swipe delete removes one payment and sends only that payment for deletion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;

using CajaAdicional.Models;
using CajaAdicional.Popups;
using FFImageLoading.Forms;

namespace CajaAdicional.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class AbonosPage : ContentPage {

        /// <summary>
        /// Set while the page is visible and cleared when it disappears, so outside code can reach
        /// the live instance only while it is on screen.
        /// </summary>
        public static AbonosPage window { get; private set; }

        private Invoice _invoice;
        public Invoice Invoice { get => _invoice; set { _invoice = value; OnPropertyChanged("Invoice"); } }

        private decimal _total;
        public decimal CurrentTotal { get => _total; set { _total = value; OnPropertyChanged("CurrentTotal"); } }

        private decimal _recibido;
        public decimal Recibido { get => _recibido; set { _recibido = value; OnPropertyChanged("Recibido"); } }

        private decimal _faltante;
        public decimal Faltante { get => _faltante; set { _faltante = value; OnPropertyChanged("Faltante"); } }

        private decimal _cambio;
        public decimal Cambio { get => _cambio; set { _cambio = value; OnPropertyChanged("Cambio"); } }
        public System.EventHandler<object> CallBack;
        private Xamarin.Forms.Command _onPrintCommand;
        /// <summary>
        /// The command is created on first access and reused after that, so bindings always get the
        /// same instance.
        /// </summary>
        public Xamarin.Forms.Command onPrintCommand => _onPrintCommand ?? (_onPrintCommand = new Command(async () => await onPrint()));
        private async Task onPrint()
        {
            
        }
        private Xamarin.Forms.Command _onPrinterCommand;
        public Xamarin.Forms.Command onPrinterCommand => _onPrinterCommand ?? (_onPrinterCommand = new Command(async () => await onPrinter()));
        private async Task onPrinter()
        {
            await this.Navigation.PushAsync(new PrintersPage()); }
        /// <summary>
        /// onAbonos replaces this collection with a new one, so the list's ItemsSource has to be
        /// set again each time.
        /// </summary>
        private ObservableCollection<Abonos> Items = new ObservableCollection<Abonos>();
        
        public AbonosPage(Invoice invoice) {
            InitializeComponent();
            Invoice = invoice;
            Data.ItemsSource = Items;
            // Cash starts as the highlighted tab, with the same colours that onEfectivo applies.
            barEfectivo.BackgroundColor = Color.FromHex("#007AFE");
            barTarjeta.BackgroundColor = Color.White;
            labelEfectivo.TextColor = Color.White;
            labelTarjeta.TextColor = Color.Black;
            BindingContext = this;
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            window = this;
            onGetMoneys();
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            window = null;
        }

        /// <summary>
        /// Adds up Total over every payment in Items, so an empty list gives 0.
        /// </summary>
        private decimal GetRecidido() {
            decimal result = new decimal();
            foreach (var abono in Items)
            {
                result += abono.Total;
            }
            return result;
        }

        private void onGetMoneys() {
            // The loading dialog shown here stays up until onAbonos hides it.
            Globals.client.SendMessage(Socket.WebType.GetNoteAbonos, Invoice);
            UserDialogs.Instance.ShowLoading("Espere por favor...");
        }

        public async void onAbonos(List<Abonos> items) {
            // A new collection replaces the old one, so the list is rebound to it.
            Items = new ObservableCollection<Abonos>(items);
            Data.ItemsSource = Items;
            
            Recibido = GetRecidido();
            CurrentTotal = Invoice.Total;
            // Faltante goes negative when the payments exceed the total, for example total 100 and
            // received 120 gives -20.
            Faltante = CurrentTotal - Recibido;
            
            // Once the received amounts cover the total, the note is marked paid. The number popup,
            // when it is still open, is closed first, then this page.
            if (Items.Sum(x => x.Total) >= Invoice.Total)
            {
                Invoice.Paid = 1;
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                await this.Navigation.PopAsync();
            }
            UserDialogs.Instance.HideLoading();
        }

        private void onChangeMoney(Abonos abono = null) {
            // Paid is set here as soon as the received amount reaches the total, and cleared when
            // a deletion takes it below the total.
            Invoice.Paid = Recibido >= CurrentTotal ? 1 : 0;
            // Uses Recibido as the caller left it, so callers recompute Recibido first, as
            // onDelete and both result handlers do.
            Faltante = CurrentTotal - Recibido;
            // A given payment means a deletion, and only that payment is sent. Without one, the
            // full current list is sent.
            if (abono != null) {
                Globals.client.SendMessage(Socket.WebType.DeleteNoteAbono, abono);
            }
            else {
                Globals.client.SendMessage(Socket.WebType.SetNoteAbono, Items);
            }
        }

        /// <summary>
        /// Builds a payment of the given type dated now. When the invoice is already marked paid,
        /// existing payments of the same type are merged into it.
        /// </summary>
        private void AddMoney(decimal cantidad, PayType type = PayType.Money) {
            decimal abonosprewvies = new decimal();
            var moneyAbono = new Abonos();
            moneyAbono.InvoiceID = Invoice.ID;
            moneyAbono.Date = DateTime.Now;
            moneyAbono.Type = (int)type;
            moneyAbono.Total = cantidad;
            // Only payments with the same pay type as the new one are candidates for merging.
            var abonoBytype = (from x in Items where x.Type == moneyAbono.Type select x).ToList();
            if (abonoBytype != null) {
                // Merge example: with Paid set and cash payments of 20 and 30, adding 10 in cash
                // removes both and leaves one cash payment of 60. With Paid at 0, the new payment
                // is added on its own.
                if (Invoice.Paid != 0) {
                    for (int i = 0; i < abonoBytype.Count(); i++)
                    {
                        var abonoPrewvie = abonoBytype[i];
                        abonosprewvies += abonoPrewvie.Total;
                        Items.Remove(abonoPrewvie);
                    }
                }

                moneyAbono.Total += abonosprewvies;
            }
            Items.Add(moneyAbono);
        }
        private async void onDelete(object sender, EventArgs e) {
            var item = (sender as MenuItem).BindingContext as Abonos;
            if (item != null) {
                // The payment is removed locally before Recibido is recomputed and the deletion is
                // sent.
                Items.Remove(item);
                Recibido = GetRecidido();
                onChangeMoney(item);
            }
        }

        private async void onEfectivo(object sender, EventArgs e) {
            var popUp = new NumberDialogPage();
            popUp.Caption = "Ingrese Cantidad";
            // The handler is attached to a new popup each time, so each entry reports its result
            // once.
            popUp.ResultReturn += onEfectivoResult;
            barEfectivo.BackgroundColor = Color.FromHex("#007AFE");
            barTarjeta.BackgroundColor = Color.White;
            labelEfectivo.TextColor = Color.White;
            labelTarjeta.TextColor = Color.Black;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popUp);
        }

        private void onEfectivoResult(object sender, decimal cantidad) {
            Convert.ToBoolean((int)sender);
            if (cantidad > 0) {

                // Faltante is refreshed before capping so the limit reflects the current received
                // amount.
                Faltante = CurrentTotal - Recibido;
                // Caps the entry to what is missing. With total 100 and 70 received, an entry of
                // 50 becomes 30.
                if (cantidad > Faltante) {
                    cantidad = Faltante;
                }

                AddMoney(cantidad);

                // Recibido must be updated before onChangeMoney, which derives Paid and Faltante
                // from it.
                Recibido = GetRecidido();
                onChangeMoney();
            }
        }

        private async void onTarjeta(object sender, EventArgs e) {
            var popUp = new NumberDialogPage();
            popUp.Caption = "Ingrese Cantidad";
            popUp.ResultReturn += onTarjetaResult;
            // Swaps the highlight to the card tab, mirroring onEfectivo.
            barTarjeta.BackgroundColor = Color.FromHex("#007AFE");
            barEfectivo.BackgroundColor = Color.White;
            labelEfectivo.TextColor = Color.Black;
            labelTarjeta.TextColor = Color.White;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popUp);
        }

        private void onTarjetaResult(object sender, decimal cantidad) {
            Convert.ToBoolean((int)sender);
            if (cantidad > 0) {
                Faltante = CurrentTotal - Recibido;
                if (cantidad > Faltante) {
                    cantidad = Faltante;
                }

                // Same flow as the cash handler, except the payment is stored as a credit card
                // payment.
                AddMoney(cantidad, PayType.CreditCard);

                Recibido = GetRecidido();
                
                onChangeMoney();
            }
        }
    }
}
