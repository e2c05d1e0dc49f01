/*
 * Shows a list of pending notes. Each time the page appears, it publishes itself through the
 * static window property and asks the socket client for pending notes. The results come back
 * through onNotes, which replaces the list's items. Tapping an item opens a NoteInfoPage, and the
 * search handler sends the bound SearchString to the client.
 */
using CajaAdicional.Models;
using CajaAdicional.Socket;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotesPendingsPage : ContentPage
    {
        /// <summary>
        /// Set in OnAppearing and cleared in OnDisappearing, so it is null whenever the page is off
        /// screen.
        /// </summary>
        public static NotesPendingsPage window { get; private set; }
        string _searchstring;
        public string SearchString
        {
            get { return _searchstring; }
            set
            {
                _searchstring = value;
                // BindingContext is this page, so raising this notification refreshes any XAML
                // binding to SearchString.
                OnPropertyChanged("SearchString");
            }
        }
        ObservableCollection<Invoice> Items = new ObservableCollection<Invoice>();
        public NotesPendingsPage()
        {
            InitializeComponent();

            LstNotes.ItemsSource = Items;
            BindingContext = this;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            window = this;
            // Sent on every appearance, so the list is requested again after returning from a
            // NoteInfoPage.
            Globals.client.SendMessage(WebType.GetNotesPending, null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            window = null;
        }
        public void onNotes(List<Invoice> items)
        {
            // A new collection is built instead of updating the old one, so the next line must
            // reassign ItemsSource or the list would keep showing stale items.
            Items = new ObservableCollection<Invoice>(items);
            LstNotes.ItemsSource = Items;
        }

        async void onItemCommand(object sender, ItemTappedEventArgs e)
        {
            Invoice res = e.Item as Invoice;
            // Tapped items that are not Invoice instances are ignored.
            if (res != null)
            {
              NoteInfoPage info = new NoteInfoPage(res);
                await Navigation.PushAsync(info);

            }

        }

        void onSeachNote(object sender, EventArgs e)
        {
            // SearchString is null until something is entered, and it is sent as is.
            Globals.client.SendMessage(WebType.SearchNote, SearchString);
        }
    }
}
