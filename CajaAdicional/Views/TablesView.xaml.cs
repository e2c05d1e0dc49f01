/*
 * Shows the tables of one place and lets the user switch place, refresh, print a table's note,
 * open a table's order page, add a table or log out. Every request goes out as a WebType message
 * on Globals.client, and this page never reads the replies itself. Instead it exposes ReloadItems,
 * which swaps in a new table list, and onGotoTable, which opens a MainPage, to code that reaches
 * the page through the static Main. Place decides which ID GetTables asks for; when it is null,
 * the user's ID is sent, or 0 if there is no user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CajaAdicional.Models;
using CajaAdicional.Socket;
using Rg.Plugins.Popup.Services;

using CajaAdicional.Helpers;
namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TablesView : ContentPage
    {
        /// <summary>
        /// Set in the constructor, so it always points at the most recently built page; building a
        /// second TablesView replaces it.
        /// </summary>
        public static TablesView Main { get; private set; }

        /// <summary>
        /// Tiles take a quarter of the screen on tablets and half otherwise; with ScreenWidth 800
        /// that is 200 on a tablet and 400 on a phone.
        /// </summary>
        public double ItemWidth => Globals.isTablet() ? App.ScreenWidth / 4 : App.ScreenWidth / 2;

        public double ItemHeight =>  Globals.isTablet() ? App.ScreenHeight / 4 : App.ScreenHeight / 2;

        /// <summary>
        /// Static, so all pages share it, and it is bound to hData in the constructor; changes made
        /// to it elsewhere show up without rebinding.
        /// </summary>
        public static ObservableCollection<Places> Places = new ObservableCollection<Places>();

        public Places Place;

        Command _onPendientesCommand;
        /// <summary>
        /// Built lazily once, so every binding read gets the same Command instance.
        /// </summary>
        public Command onPendientesCommand => _onPendientesCommand ?? (_onPendientesCommand = new Command(async () => await onPendientes()));

        private async Task onPendientes()
        {
            NotesPendingsPage _page = new NotesPendingsPage();
            await Navigation.PushAsync(_page);
        }

        Command _onExitCommand;
        public Command onExitCommand => _onExitCommand ?? (_onExitCommand = new Command(async () => await onExit()));

        Command _onAddTableCommand;
        public Command onAddTableCommand => _onAddTableCommand ?? (_onAddTableCommand = new Command(onAddTable));

        /// <summary>
        /// Declared async void because Command takes a plain Action; any failure creating or
        /// pushing the popup is caught and shown as an alert.
        /// </summary>
        private async void onAddTable()
        {
            try
            {
                // Crear y mostrar el popup usando PushAsync directamente
                var popup = new CajaAdicional.Popups.NewTableDialogPage();
                popup.ResultReturn += OnNewTableCreated;
                
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            }
            catch (Exception ex)
            {
                // Mostrar el error si falla
                await Application.Current.MainPage.DisplayAlert("Error", 
                    $"No se pudo abrir el diálogo: {ex.Message}", "Aceptar");
            }
        }

        /// <summary>
        /// Ignores the returned table and leaves Items untouched.
        /// </summary>
        private void OnNewTableCreated(object sender, Tables e)
        {
        }

        private async Task onExit()
        {
            var result = await Application.Current.MainPage.DisplayAlert("Confirmación", "¿Desea cerrar sesión?", "Si", "No");
            // Logout is sent only after the user confirms.
            if (!result) return;
            Globals.client.SendMessage(WebType.Logout, null);
        }

        /// <summary>
        /// ReloadItems replaces this collection rather than editing it, so Data.ItemsSource must be
        /// reset each time.
        /// </summary>
        public ObservableCollection<Tables> Items = new ObservableCollection<Tables>();

        public TablesView()
        {                        
            InitializeComponent();
            Main = this;
            
            // Pull-to-refresh on the table list re-sends the GetTables request.
            Data.Refreshing += Data_Refreshing;

            hData.ItemsSource = Places;
            // Binding to the page itself lets the XAML read ItemWidth, ItemHeight and the command
            // properties.
            BindingContext = this;            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // In the Bar environment the place is built from the logged-in user's ID and Name. If
            // there is no user here, or Places is empty in the other branch, Place keeps whatever
            // value it had before.
            if(Globals.Environment == TypeEnvironment.Bar)
            {
                if(Globals.user != null)
                {
                    Place = new Places()
                    {
                        ID = Globals.user.ID,
                        Name = Globals.user.Name
                    };
                }
            }
            else
            {
                if (Places.Count > 0)
                {
                    // Runs on every appearance, so a place picked earlier with a place button is
                    // reset to the first place when the page shows again.
                    Place = Places[0];
                }
            }


            if (Place != null)
            {
                Globals.client.SendMessage(WebType.GetTables, Place.ID);
            }
            else
            {
                Globals.client.SendMessage(WebType.GetTables, Globals.user?.ID ?? 0);
            }
        }

        private async void Data_Refreshing(object sender, EventArgs e)
        {
            if (Place != null)
            {
                Globals.client.SendMessage(WebType.GetTables, Place.ID);
            }
            else
            {
                Globals.client.SendMessage(WebType.GetTables, Globals.user?.ID ?? 0);
            }
            // Cleared right after sending, not when the reply arrives, so the spinner stops at
            // once.
            Data.IsRefreshing = false;
        }

        private async void Data_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as Tables;
            if (item != null)
            {
                // Tapping an item opens its order page directly, with no server request, under
                // the same waiter check as "Ver".
                if (Settings.OnlyTableEmployer && !Globals.IsAdmin(Globals.user) && item.UserID > 0 && item.UserID != Globals.user.ID)
                {
                    await DisplayAlert("Restringido", "Solo el mesero de la mesa puede realizar las ordenes.", "OK");
                    return;
                }
                await Navigation.PushAsync(new MainPage(item));
            }
        }

        public void ReloadItems(List<Tables> items)
        {
            // A fresh collection is built from the list, so the old one is dropped rather than
            // compared item by item.
            Items = new ObservableCollection<Tables> ( items);
            Data.ItemsSource = Items;            
        }

        private void onPlaceSelect(object sender, EventArgs e)
        {
            var Button = sender as Button;
            // Each place button's BindingContext is the Places item it renders.
            var Item = Button.BindingContext as Places;
            if (Item != null)
            {
                Place = Item;
                Globals.client.SendMessage(WebType.GetTables, Place.ID);
            }
        }

        private async void onPrint(object sender, EventArgs e)
        {
            var Button = sender as Button;
            var Item = Button.BindingContext as Tables;
            if (Item != null)
            {                
                if (Item.Status == 0) return; // No se puede imprimir una nota sin estar activa

                if(await DisplayAlert("Confirmar", "¿Esta seguro que desea imprimir la nota de esta mesa?", "SI", "NO"))
                {
                    // The whole Tables object is sent, not just its ID.
                    Globals.client.SendMessage(WebType.PrintTable, Item);
                }                
            }
        }

        private async void onTableSee(object sender, EventArgs e)
        {
            var Button = sender as Button;
            var Item = Button.BindingContext as Tables;
            bool Block = false;
            if (Item != null)
            {
                if( Settings.OnlyTableEmployer)
                {
                    if (Settings.OnlyTableEmployer)
                    {
                        // Blocks only non-admins on a table that has a waiter different from them.
                        // For example, table UserID 5 with current user 3 is blocked, while UserID
                        // 0 (no waiter) is allowed.
                        if (!Globals.IsAdmin(Globals.user) && Item.UserID > 0 && Item.UserID != Globals.user.ID)
                        {
                            Block = true;
                        }
                    }
                    if(Block == true)
                    {
                        await DisplayAlert("Restringido", "Solo el mesero de la mesa puede realizar las ordenes.", "OK");
                        return;
                    }
                }                                
                // Unlike a tap, "Ver" asks the server for the table, sending its ID wrapped in
                // WebData.
                WebData data = new WebData();
                data.Data.Add(Item.ID);                
                Globals.client.SendMessage(WebType.GetTable, data);
            }
        }

        /// <summary>
        /// Public and async void so code holding Main can open a table's order page without
        /// awaiting it.
        /// </summary>
        public async void onGotoTable(Tables table)
        {
            await Navigation.PushAsync(new MainPage(table));
        }
    }
}
