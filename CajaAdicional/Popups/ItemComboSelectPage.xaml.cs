/*
 * Walks the user through an inventory item's combo categories, one carousel page per category, and
 * then adds a priced copy of the item to the sale. When the popup appears, the owner's Items JSON
 * is turned into categories, and each category becomes a ComboTemplate page. Each page but the
 * last passes its choices to onNext, which stores them and moves to the next page. The last page
 * calls onFinish, which builds the new item, hands it to MainPage.MainSell.ItemToSell and closes
 * the popup.
 */
using CajaAdicional.Models;
using CajaAdicional.Templates;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CarouselView.FormsPlugin.Abstractions;
using CajaAdicional.Views;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemComboSelectPage : PopupPage, INotifyPropertyChanged
    {
        private Inventario ItemOwner;
        ObservableCollection<View> Pages = new ObservableCollection<View>();
        /// <summary>
        /// Choices from every page are added here in the order the pages finish, and nothing
        /// removes them.
        /// </summary>
        ObservableCollection<mComboItemBox> Items = new ObservableCollection<mComboItemBox>();
        ObservableCollection<mComboCategory> Combos = new ObservableCollection<mComboCategory>();

        public decimal Total
        {
            set
            {
                if (_total != value)
                {
                    _total = value;
                    OnPropertyChanged("Total");
                }
            }
            get { return _total; }
        }
        decimal _total;

        public ItemComboSelectPage(Inventario owner)
        {
            InitializeComponent();

            ItemOwner = owner;

            _carousel.ItemsSource = Pages;

            // The item's own price is the base, and onFinish adds the totals of the chosen items
            // to it.
            Total = ItemOwner.Price;

            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!String.IsNullOrEmpty(ItemOwner.Items))
            {
                Combos = new ObservableCollection<mComboCategory>(JsonConvert.DeserializeObject<List<mComboCategory>>(ItemOwner.Items));
            }
           
            if (Combos == null)
            {
                Combos = new ObservableCollection<mComboCategory>();
            }

            int i = 0;
            foreach (var combo in Combos)
            {
                i++;

                // The counter finds the last category, which is the only page wired to onFinish.
                // With three categories, pages one and two call onNext and page three calls
                // onFinish.
                if (i == Combos.Count)
                {
                    Pages.Add(new ComboTemplate(combo)
                    {
                        ReturnFinish = onFinish,
                        ReturnClose = onClose,
                        Finish = true
                    });
                }
                else
                    Pages.Add(new ComboTemplate(combo)
                    {
                        ReturnFinish = onNext,
                        ReturnClose = onClose
                    });
            }

            _carousel.ItemsSource = Pages;

            // With no categories there is nothing to choose, so the popup closes at once.
            if(Pages.Count == 0)
            {
                onClose(null, null);
            }
        }

        async void onClose(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        void onNext(object sender, List<mComboItemBox> items)
        {
            foreach (var i in items)
            {
                Items.Add(i);
            }

            if (_carousel.Position < Pages.Count)
                _carousel.Position++;
        }

        async void onFinish(object sender, List<mComboItemBox> items)
        {
            foreach (var i in items)
            {
                Items.Add(i);
            }

            var nItem = new Inventario();
            nItem.Copy(ItemOwner);
            // The copy's Items holds the chosen items, serialized and passed through ToBase64, in
            // place of the owner's category list.
            nItem.Items = JsonConvert.SerializeObject(Items).ToBase64();
            // With a Price of 5.00 and chosen totals of 1.50 and 0.75, Real_Price is 7.25.
            nItem.Real_Price = Total + Items.Sum(x => x.total);
            nItem.Units = 1;

            await MainPage.MainSell.ItemToSell(nItem, 1, true);

            await PopupNavigation.Instance.PopAsync();
        }
    }
}
