using CajaAdicional.Controls.Popupups;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using CajaAdicional.Controls.Templates;
using CajaAdicional.Helpers.Stamper;
using CajaAdicional.Helpers.Printer;
using CajaAdicional.Helpers.Printer.Printer;
using CajaAdicional.Helpers.Settings;
using CajaAdicional.Models;
using CajaAdicional.Socket;
using FFImageLoading.Forms;
using Plugin.Connectivity;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace CajaAdicional.Views
{
    public partial class MainPage : ContentPage, INotifyPropertyChanged
    {
        private async void UserAdd(object sender, System.EventArgs e)
        {
            if (sender is PancakeView ctrl)
            {
                // The button grows then shrinks back before the add-customer action runs.
                await ctrl.ScaleTo(1.25, 100);
                await ctrl.ScaleTo(1.0, 100);
            }

            await onUserAdd();
        }

        private void onItemsAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // An empty list has no last item to compare against, and a load in progress must not
            // trigger another request.
            if (isLoading || Items.Count == 0) return;

            if (e.Item == Items[Items.Count - 1])
            {
                LoadItems();
            }
        }

        async Task LoadItems() 
        {
            isLoading = true;

            // The isLoading flag stays set for two seconds before the request goes out, so further
            // appearing events during that window cannot queue duplicate requests for the same
            // page.
            Device.StartTimer(TimeSpan.FromSeconds(2), () => 
            {
                WebData data = new WebData();
                data.Data.Add(categorie);
                // Items.Count is sent as the offset, so the server returns items after those
                // already loaded in this category.
                data.Data.Add(Items.Count);
                Globals.client.SendMessage(WebType.GetMoreInventary, data);

                isLoading = false;

                // Returning false runs the timer callback once instead of repeating it every two
                // seconds.
                return false;
            });
        }

        public void ClearVenta()
        {
            Client = Globals.ClientDefault();
            SellItems.Clear();
            CurrentTotal = Total();
            Anotacion = string.Empty;
        }

        public void onBackItemUnits(object sender, object e)
        {
        }

        public void onBackItemVariable(object sender, Inventario e)
        {
            var item = SellItems.Where(x => x == e)?.FirstOrDefault();
            if (item != null)
            {
                item.Items = e.Items;
                item.Price = e.Price;
                // Real_Price is reset to the new price so later totals use the updated value.
                item.Real_Price = item.Price;
            }
            CurrentTotal = Total();
        }
    }
}
