/*
 * Shows a finished sale and its next steps: the page binds to itself to expose the invoice and a
 * command that opens the printers page, starts a new sale on a page chosen by the global
 * environment, and sends a print request through the shared global client.
 */
using CajaAdicional.Models;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SellOkPage : ContentPage, INotifyPropertyChanged
    {

        Invoice _invoice;
        public Invoice Invoice
        {
            get { return _invoice; }
            set
            {
                _invoice = value;
                // Notifies bindings so the view refreshes when the invoice is replaced.
                OnPropertyChanged("Invoice");
            }
        }

        Command _onPrinterCommand;
        public Command onPrinterCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                return _onPrinterCommand ?? (_onPrinterCommand = new Command(async () => {
                    await onPrinter();
                }));
            }
        }

        private async Task onPrinter()
        {
            await Navigation.PushAsync(new PrintersPage());
        }


        public SellOkPage(Invoice invoice)
        {
            InitializeComponent();
            Invoice = invoice;
            this.BindingContext = this;
        }

        async void onNewSell(object sender, EventArgs e)
        {
            // Classic mode returns to MainPage with no argument; every other environment goes to
            // the tables view.
            if (Globals.Environment == TypeEnvironment.Clasic)
            {
                await Navigation.PushAsync(new MainPage(null));
            }
            else
            {
                await Navigation.PushAsync(new TablesView());
            }
        }

        async void onPrint(object sender, EventArgs e)
        {
            // Sends only the invoice code with the Print message type.
            Globals.client.SendMessage(Socket.WebType.Print, Invoice.InvoiceCode);
        }
    }
}
