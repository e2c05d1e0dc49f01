/*
 * Shows the sub-items of a grouped inventory entry in a popup list and adds a tapped one to the
 * current sale. The constructor reads the group's items from its JSON Items text. It lowers each
 * row's Units by the quantity already in MainPage.MainSell's cart, then binds the list with this
 * page as binding context. A tap sends a copy, named after the group and the item, to
 * MainSell.ItemToSell with quantity one, and shows a short confirmation that a one-shot timer
 * clears.
 */
using CajaAdicional.Models;
using CajaAdicional.Views;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemGroupSelectPage : Rg.Plugins.Popup.Pages.PopupPage, INotifyPropertyChanged
    {
        /// <summary>
        /// The group entry whose Items JSON feeds the list; its Description becomes the caption and
        /// prefixes each sold item's name.
        /// </summary>
        Inventario owner;

        private string _caption;
        public string Caption
        {
            get { return _caption; }
            set { _caption = value; OnPropertyChanged(nameof(Caption)); }
        }

        private bool messagevisisble;

        public bool MessageVisible
        {
            get { return messagevisisble; }
            set { messagevisisble = value; OnPropertyChanged(nameof(MessageVisible)); }
        }

        private string _messagetitle;

        public string MessageTitle
        {
            get { return _messagetitle; }
            set { _messagetitle = value; OnPropertyChanged(nameof(MessageTitle)); }
        }

        ObservableCollection<Inventario> items = new ObservableCollection<Inventario>();

        public ItemGroupSelectPage(Inventario owner)
        {
            InitializeComponent();

            this.owner = owner;
            Caption = this.owner.Description;

            MessageVisible = false;
            MessageTitle = string.Empty;

            // With a null or empty Items string nothing is deserialized and the list stays empty.
            if (!string.IsNullOrEmpty(owner.Items))
            {
                var sourceitems = JsonConvert.DeserializeObject<List<Inventario>>(owner.Items);
                items = new ObservableCollection<Inventario>(sourceitems);
            }

            UpdateCurrentUnits();

            Data.ItemsSource = items;
            BindingContext = this;
        }

        void UpdateCurrentUnits()
        {
            foreach (var item in items)
            {
                // Only the first cart line with the same Id counts: a group item listing 10 units
                // with 3 in the cart shows 7.
                var sold = MainPage.MainSell.SellItems.Where(x => x.Id == item.Id).FirstOrDefault();

                if (sold != null)
                {
                    item.Units -= sold.Units;
                }
            }
        }

        async void onItemCommand(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is Inventario item)
            {
                string desc = $"{owner.Description} - {item.Description}";
                var nitem = new Models.Inventario();
                nitem.Copy(item);
                // The sale subtracts the cart itself, so the copy carries the stock the group lists,
                // not the row's lowered units.
                nitem.Units = JsonConvert.DeserializeObject<List<Inventario>>(owner.Items).First(x => x.Id == item.Id).Units;
                nitem.Description = desc;
                await MainPage.MainSell.ItemToSell(nitem, 1.0m, false);

                // A tap while the message shows still adds the item but starts no new timer, so
                // the message clears two seconds after the first tap.
                if (!MessageVisible)
                {
                    MessageTitle = "Se ha agregado el articulo";
                    MessageVisible = true;
                    Device.StartTimer(TimeSpan.FromSeconds(2.0f), onTimer);
                }
            }
        }

        bool onTimer()
        {
            MessageTitle = string.Empty;
            MessageVisible = false;

            // Returning false stops the timer after this single run.
            return false;
        }

        async void onClose(object sender, EventArgs e)
        {
            // Pops this popup with animation from the popup navigation stack.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
