/*
 * Shows a popup menu for one Inventario item. Each of its three handlers closes the menu, then
 * opens a units, note or variable popup for the same item and hooks that popup's callback to a
 * MainSell handler. A static Instance holds the live menu: it is set in the constructor and
 * cleared when the menu disappears.
 */
using CajaAdicional.Models;
using System;
using System.Threading.Tasks;
using CajaAdicional.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static CajaAdicional.Views.MainPage;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemMenuDialog
    {
        Inventario _item;
        /// <summary>
        /// Raising OnPropertyChanged lets bindings refresh when the item is set after construction.
        /// </summary>
        public Inventario item
        {
            get { return _item; }
            set
            {
                _item = value;
                OnPropertyChanged(nameof(item));
            }
        }

        public static ItemMenuDialog Instance
        {
            get;
            private set;
        }

        public ItemMenuDialog()
        {
            InitializeComponent();
            Instance = this;
            // Binding to itself lets the XAML bind to item directly.
            BindingContext = this;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing here means a null check on Instance treats the menu as closed.
            Instance = null;
        }

        async Task Close()
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            // Waits briefly after the animated pop before the caller pushes the next popup.
            await Task.Delay(10);
        }

        async void onCantidad(object sender, EventArgs e)
        {
            await Close();
            // The push is skipped while a units dialog is already open, so two cannot stack.
            if (ItemUnitsDialog.Instance == null)
            {
                var itemunits = new ItemUnitsDialog();
                itemunits.item = item;
                itemunits.CallBack += MainSell.onBackItemUnits;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(itemunits);
            }
        }

        async void onNota(object sender, EventArgs e)
        {
            await Close();
            if (ItemAnotationDialog.Instance == null)
            {
                var anotation = new ItemAnotationDialog(item);
                anotation.CallBack += MainSell.onBackItemAnotation;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(anotation);
            }
        }

        async void onVariable(object sender, EventArgs e)
        {
            await Close();
            if(ItemVariableDialog.Instance == null)
            {
                var itemvariable = new ItemVariableDialog(item);
                itemvariable.Return += MainSell.onBackItemVariable;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(itemvariable);
            }
        }
    }
}
