using CajaAdicional.Helper;
using CajaAdicional.Model;
using CajaAdicional.Repository;
using FFImageLoading;
using Plugin.Bluetooth;
using Plugin.Connectivity;
using Plugin.Settings.Abstractions;
using Rg.Plugins.Popup.Services;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace CajaAdicional.Views
{
    public partial class MainPage : ContentPage, INotifyPropertyChanged
    {
        private DataTemplate CreateCategoriaTemplate()
        {
            // The factory runs once per cell the list creates, so each tile gets its own label,
            // grid and PancakeView; the FindResource lookups are repeated per cell.
            return new DataTemplate(() =>
            {
                var nombre = new Label
                {
                    TextColor = Color.White,
                    FontFamily = (string)FindResource("SemiboldFont"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 16
                };
                nombre.SetBinding(Label.TextProperty, "Name");

                var contenido = new Grid
                {
                    Margin = 0,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Center
                };
                contenido.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                contenido.Children.Add(nombre);

                var fondo = new PancakeView
                {
                    Margin = 2,
                    Padding = 0,
                    HeightRequest = 45,
                    CornerRadius = 8,
                    Content = contenido
                };
                // Background follows the item's hex Color string through the ColorHexConvert
                // resource; a missing key throws when the cell is built, not when the page loads.
                fondo.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("Color", converter: (IValueConverter)FindResource("ColorHexConvert")));

                return new ViewCell { View = fondo };
            });
        }

        /// <summary>
        /// Page resources win over application resources. The application lookup uses the indexer,
        /// which throws KeyNotFoundException when neither dictionary has the key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
