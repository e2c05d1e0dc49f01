using CajaAdicional.Models;
using CajaAdicional.Popups;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoteInfoPage : ContentPage
    {
        private Invoice _invoice;
        public Invoice invoice
        {
            set { _invoice = value; OnPropertyChanged("Orden"); }
            get { return _invoice; }
        }
        private Command _onPrintItemCommand;
        public Command onPrintItemCommand
        {
            // Each command is created on first access and then reused, so bindings always get the
            // same instance.
            get => _onPrintItemCommand ?? (_onPrintItemCommand = new Command(async () => await onPrint()));
        }
        async Task onPrint()
        {
            Globals.client.SendMessage(Socket.WebType.Print, invoice.InvoiceCode);
        }

        private Command _onPrinterCommand;
        public Command onPrinterCommand
        {
            get => _onPrinterCommand ?? (_onPrinterCommand = new Command(async () => await onPrinter()));
        }
        async Task onPrinter()
        {
            await Navigation.PushAsync(new PrintersPage());
        }

        private Command _onAnotationCommand;
        public Command onAnotationCommand
        {
            get => _onAnotationCommand ?? (_onAnotationCommand = new Command(async () => await onAnotation()));
        }

        async Task onAnotation()
        {
            var popup = new NotePage(invoice.Description, true);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
        }

        ObservableCollection<Inventario> Items = new ObservableCollection<Inventario>();
        public NoteInfoPage(Invoice note)
        {
            InitializeComponent();
            invoice = note;
            // Bindings resolve against the page itself, after the invoice is set.
            BindingContext = this;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paid == 0 means unpaid; any other value shows the paid state. This test must match
            // the one in onAction so the label agrees with what a tap does.
            if (invoice.Paid == 0)
            {
                BtnAction.Text = "Abonar";
                BtnAction.BackgroundColor = Colors.Green;
            }
            else
            {
                BtnAction.Text = "Pagado";
                BtnAction.BackgroundColor = Colors.Red;
            }

            // The list is rebuilt from the invoice's JSON on every appearance, including after
            // returning from the payment or printer pages. A new collection replaces the old one,
            // so ItemsSource must be reassigned here.
            Items = JsonConvert.DeserializeObject<ObservableCollection<Inventario>>(invoice.Items);
            Data.ItemsSource = Items;
        }

        async void onAction(object sender, EventArgs e)
        {
            if (invoice.Paid == 0)
            {
                var popup = new AbonosPage(invoice);
                // Subscribe before pushing so the handler is attached while the payment page is
                // open.
                popup.CallBack += AbonoCallback;
                await Navigation.PushAsync(popup);
            } else
            {
                await DisplayAlert("Pagado", "Esta nota ya ha sido pagada.", "OK");
            }

        }

        private void AbonoCallback(object sender, object e)
        {

        }

        void onItemCommand(object sender, ItemTappedEventArgs e)
        {

        }
    }
}
