/*
 * Shows a popup of actions for one inventory item. Each handler first closes this popup, then
 * opens a follow-up dialog for the same item, with a callback on MainSell to handle the result.
 * The static Instance points to the most recently built dialog and is cleared when it disappears.
 */
using CajaAdicional.Models;
using static CajaAdicional.Views.MainPage;
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemOptionsDialog : PopupPage
    {
        private Inventario _item;
        /// <summary>
        /// The setter raises a change notification so bindings refresh when the item is assigned
        /// after construction, since the page is its own BindingContext.
        /// </summary>
        public Inventario item
        {
            get { return _item; }
            set { _item = value; OnPropertyChanged(nameof(item)); }
        }

        public static ItemOptionsDialog Instance { get; private set; }

        public ItemOptionsDialog()
        {
            InitializeComponent();
            Instance = this;
            BindingContext = this;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing here leaves Instance null once the popup is dismissed, so it stays null
            // until another dialog is constructed.
            Instance = null;
        }

        private async Task Close()
        {
            await PopupNavigation.Instance.PopAsync();
            // Adds a brief pause after the pop finishes, before the callers push their next popup.
            await Task.Delay(10);
        }

        private async void onCantidad(object sender, EventArgs e)
        {
            //Pop out the options dialog before showing item units
            await this.Close();
            //Open Item Units Dialog
            var d = new ItemUnitsDialog();
            // The item is handed over before the push, so the units dialog has it when it appears.
            d.item = this.item;
            d.CallBack = MainSell.onBackItemUnits; //set action to be taken on callback
            await PopupNavigation.Instance.PushAsync(d);
        }

        private async void onNota(object sender, EventArgs e)
        {
            //Pop out the options dialog before showing item anotation
            await this.Close();
            //Open Item Anotation Dialog
            var d = new ItemAnotationDialog(this.item);
            d.CallBack = MainSell.onBackItemAnotation;
            await PopupNavigation.Instance.PushAsync(d);
        }
    }
}
