/*
 * Shows one Inventario item in a popup that binds to itself, so the XAML can reach Item. When the
 * popup is closed, it hands that item to CallBack and then pops itself. The static Instance points
 * to this page while it is shown: it is set on construction and on appearing, and cleared on
 * disappearing.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CajaAdicional.Models;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemAnotationDialog : PopupPage
    {
        /// <summary>
        /// Fired from onClose with a null sender and the current Item, then cleared, so a repeated
        /// close does not report twice.
        /// </summary>
        public EventHandler<Object> CallBack;
        private Inventario _item;
        public static ItemAnotationDialog Instance { get; private set; }
        public Inventario Item
        {
            get
            {
                return _item;
            }
            set
            {
                _item = value;
                // Notifying lets XAML bindings refresh when Item is replaced after the page is
                // built.
                OnPropertyChanged(nameof(Item));
            }
        }
        public ItemAnotationDialog(Inventario item)
        {
            InitializeComponent();

            Instance = this;
            Item = item;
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

        private async void onClose(System.Object sender, System.EventArgs e)
        {
            if (this.CallBack != null)
            {
                this.CallBack(null, Item);
                this.CallBack = null;
            }
            // The page is popped even when no CallBack was set.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
