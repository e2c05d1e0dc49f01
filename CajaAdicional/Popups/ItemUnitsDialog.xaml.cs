/*
 * A popup that changes the unit count of one inventory record: plus and minus move Units by one,
 * recompute Price as Real_Price times Units, and hand the record to CallBack. The item setter must
 * run before either button, because it fills Real_Price. Instance refers to this popup until it
 * disappears.
 */
using CajaAdicional.Models;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ItemUnitsDialog : PopupPage
	{
        public EventHandler<object> CallBack;

        Inventario _item;
        public Inventario item
        {
            get => _item;
            set
            {
                _item = value;
                old_units = _item.Units;
                // When Real_Price is 0, Price is copied in as the unit price; e.g. Price 5 at
                // Units 2 becomes Price 15 after onPlus.
                if (_item.Real_Price == 0)
                    _item.Real_Price = _item.Price;
                OnPropertyChanged();
                    
            }
        }

        public static ItemUnitsDialog Instance { get; private set; }
        decimal old_units = 0;
        decimal real_units = 0;
        bool isChangeUnits = false;


        public ItemUnitsDialog()
        {
			InitializeComponent ();
            Instance = this;

            BindingContext = this;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Instance = null;        
        }

        private void onPlus(object sender, EventArgs e)
        {
            
                // Units of 0 or below are never raised here.
                if (item.Units > 0)
                {
                    item.Units++;
                    item.Price = item.Real_Price * item.Units;
                    CallBack?.Invoke(this, item);
                }
           
        }

        private void onMinus(object sender, EventArgs e)
        {
           
                // Keeps Units at 1 or more.
                if (item.Units > 1)
                {
                    item.Units--;
                    item.Price = item.Real_Price * item.Units;
                    CallBack?.Invoke(this, item);
                }
           
        }
    }
}
