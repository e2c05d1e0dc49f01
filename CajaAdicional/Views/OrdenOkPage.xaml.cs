/*
 * Shows a finished order, binding the page to itself, and lets the user open the printers page
 * through a command or start a new sale on the tables view.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CajaAdicional.Models;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class  OrdenOkPage : ContentPage, INotifyPropertyChanged
    {
        private TableOrders _orden;
        public TableOrders Orden
        {
            get { return _orden; }
            // Raises PropertyChanged so bindings on Orden refresh when another order is assigned.
            set { _orden = value; OnPropertyChanged(nameof(Orden)); }
        }

        private Command _onPrinterCommand;
        public Command onPrinterCommand
        {
            // Created on first read and reused after that, so every binding gets the same Command.
            get => _onPrinterCommand ?? (_onPrinterCommand = new Command(async () => await onPrinter()));
        }
        async Task onPrinter()
        {
            await this.Navigation.PushAsync(new PrintersPage());
        }
        public OrdenOkPage(TableOrders orden)
        {
            InitializeComponent();
            Orden = orden;
            // The page is its own binding context, so XAML bindings resolve against Orden and
            // onPrinterCommand.
            this.BindingContext = this;
        }
        async void onNewSell(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new TablesView());
        }
        void onPrint(object sender, EventArgs e)
        {
            
        }
    }
}
