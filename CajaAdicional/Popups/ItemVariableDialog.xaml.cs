/*
 * Lets the user append a named, priced entry to an inventory item's list of sub-items. The
 * constructor decodes the item's Items text (base64 of a JSON list) into the bindable items
 * collection. On the action, a non-empty name adds a new entry, the list is encoded back into
 * item.Items, price is added to item.Price, Return is raised, and the popup closes.
 */
using CajaAdicional.Models;
using System;
using System.Collections.ObjectModel;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemVariableDialog : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Raised with a null sender and the updated Inventario.
        /// </summary>
        public EventHandler<Inventario> Return;

        /// <summary>
        /// Holds this dialog from construction or appearing until it disappears, then null.
        /// </summary>
        public static ItemVariableDialog Instance { get; private set; }

        ObservableCollection<mComboItemBox> _items;
        public ObservableCollection<mComboItemBox> items
        {
            get { return _items; }
            set { _items = value; OnPropertyChanged(nameof(items)); }
        }

        Inventario _item;
        public Inventario item
        {
            get { return _item; }
            set { _item = value; OnPropertyChanged(nameof(item)); }
        }
        string _name;
        public string name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(nameof(name)); }
        }
        decimal _price;
        public decimal price
        {
            get { return _price; }
            set { _price = value; OnPropertyChanged(nameof(price)); }
        }

        public ItemVariableDialog(Inventario _item)
        {
            InitializeComponent();

            Instance = this;

            item = _item;
            onLoadItems();

            // Set after items is loaded, so bindings read filled values.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            Instance = this;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            Instance = null;
            base.OnDisappearing();
        }

        void onLoadItems()
        {
            // Decodes with the platform default encoding.
            String s = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(item.Items));

            items = JsonConvert.DeserializeObject<ObservableCollection<mComboItemBox>>(s);

            // JSON "null" deserializes to null; an empty list keeps the Add in onItemChange
            // working.
            if (items == null)
            {
                items = new ObservableCollection<mComboItemBox>();
            }
        }

        //events
        async void onAction(System.Object sender, EventArgs e)
        {
            onItemChange();

            // close popup
            await PopupNavigation.Instance.PopAsync();
        }

        void onItemChange()
        {
            if (!String.IsNullOrEmpty(name))
            {
                mComboItemBox c = new mComboItemBox();

                c.name = name;
                // Order is 1-based: with 2 existing entries, the new one gets 3.
                c.order = items.Count + 1;
                c.owner = item.Id;
                c.total = price;
                c.cid = Globals.RandomDigits(10);

                items.Add(c);                
            }

            // Re-encodes the whole list in the same base64 JSON form that onLoadItems reads.
            item.Items = JsonConvert.SerializeObject(items).ToBase64();
            item.Price = item.Price + price;
            
            Return?.Invoke(null, item);
        }
    }
}
