/*
 * A popup for searching clients by text and picking one. Non-empty search text goes to
 * Globals.client.SendMessage with GetFilterClient, and the reply handler replaces the listed
 * results. Tapping a result hands it to CallBack, then closes the popup; back closes without
 * calling it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using CajaAdicional.Models;
using CajaAdicional.Socket;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientSearchPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public EventHandler<object> CallBack = null;

        private List<Clients> items = new List<Clients>();

        public ClientSearchPage()
        {
            InitializeComponent();
            Data.ItemsSource = items;
            BindingContext = this;
        }

        private async void onSearchBar(object sender, EventArgs e)
        {
            var searchBar = sender as SearchBar;
            // Empty or cleared text sends no request, so earlier results stay listed.
            if (searchBar != null && !string.IsNullOrEmpty(searchBar.Text))
            {
                await Globals.client.SendMessage(WebType.GetFilterClient, searchBar.Text, onFilterClient);
            }
        }

        void onFilterClient(object sender, object e)
        {
            // A reply that is not a List<Clients> leaves the current list unchanged.
            var clients = e as List<Clients>;
            if (clients != null)
            {
                items = clients;
                // A plain List raises no change notifications, so ItemsSource must be reassigned
                // to refresh the view.
                Data.ItemsSource = items;
            }
        }

        private async void onItemCommand(object sender, ItemTappedEventArgs e)
        {
            if (CallBack != null)
            {
                CallBack.Invoke(null, e.Item);
                // Cleared so a second tap before the popup closes cannot invoke it again.
                CallBack = null;
            }
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void onBack(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
