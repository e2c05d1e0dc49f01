using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CajaAdicional.Models;
using CajaAdicional.ViewModels;
using System.ComponentModel;
using CajaAdicional.Web.Models;
using CajaAdicional.Models.TableModel;
using Rg.Plugins.Popup.Services;
using CajaAdicional.Views.AlertView;
using Plugin.Settings;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPayPage : ContentPage, INotifyPropertyChanged
    {

        public SelectPayPage()
        {
            InitializeComponent();
            // The page is its own binding source, so XAML bindings resolve against this class's
            // properties.
            BindingContext = this;

            InitialControls();
            ObtenerReciboPagoItem();
        }

        /// <summary>
        /// async void: the constructor does not wait for this, so ObtenerReciboPagoItem runs before
        /// the user is loaded and the button visibility is set.
        /// </summary>
        private async void InitialControls()
        {
            // The user is fetched only when no role is known yet; an already loaded user keeps its
            // role.
            if(mUsuario.Type == null)
            {
                mUsuario = await ControllerUsuario.GetCurrentUsuario();
            }

            if ((mUsuario.Type == TypeEnum.Delivery) || (mUsuario.Type == TypeEnum.Terminal))
            {
                btnAgregarPago.IsVisible = true;

                // Delivery users also get the payment routes but lose the card button; Terminal
                // users keep it.
                if (mUsuario.Type == TypeEnum.Delivery)
                {
                    RoutersPagos.IsVisible = true;
                    btnCard.IsVisible = false;
                }
            }

            // Users other than Terminal and Delivery never reach the setting check, so their
            // change and surplus controls keep whatever visibility the page starts with.
            if ((mUsuario.Type == TypeEnum.Terminal) || ( mUsuario.Type == TypeEnum.Delivery))
            {
                var verSobrante = CrossSettings.Current.GetValueOrDefault(ControllerUsuario.verSobrante, "");

                // The change and surplus controls stay visible only when the stored setting equals
                // the enabling key; a missing setting reads as an empty string and hides them.
                if (verSobrante != ControllerUsuario.keyVerSobrante)
                {
                    btnSobranteCambio.IsVisible = false;
                    lblCambio.IsVisible = false;
                    btnCambio.IsVisible = false;
                }
            }
        }

        public void onDelete(object sender, EventArgs args)
        {
            // The sender is the menu item of the swiped row; a different sender type throws here.
            var mi = ((MenuItem)sender);
            QuitarPago(mi);
        }

        /// <summary>
        /// Each row shows the payment method on the left and the amount on the right in two equal
        /// columns, with a destructive "Eliminar" context action that deletes the payment.
        /// </summary>
        private object LoadDataTemplate() => new DataTemplate(() =>
        {
            MenuItem mnDelete = new MenuItem { Text = "Eliminar", IsDestructive = true };
            mnDelete.Clicked += onDelete;

            var viewCell = new ViewCell()
            {
                ContextActions = { mnDelete }
            };

            Grid miGrid = new Grid
            {
                RowDefinitions =
                {
                      new RowDefinition {Height = GridLength.Star},
                },
                ColumnDefinitions =
                {
                  new ColumnDefinition{Width = GridLength.Star},
                  new ColumnDefinition{Width = GridLength.Star},
                },
            };

            Grid tipoGrid = new Grid
            {
                Padding = 1,
            };
            Grid.SetRow(tipoGrid, 0);

            Grid rowGrid = new Grid
            {
                RowDefinitions =
                {
                      new RowDefinition {Height = GridLength.Star},
                },
            };

            Grid labelGrid = new Grid
            {
                Padding = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(labelGrid, 0);

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 18,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                FontFamily = (string)Application.Current.Resources["RegularFont"]
            };
            Grid.SetRow(titleLabel, 0);

            titleLabel.SetBinding(
               Label.TextProperty,
               new Binding { Path = "Type", Converter = (IValueConverter)Application.Current.Resources["PayToStringConvert"] }
            );

            labelGrid.Children.Add(titleLabel);
            rowGrid.Children.Add(labelGrid);
            tipoGrid.Children.Add(rowGrid);

            Grid totalGrid = new Grid
            {
                Padding = new Thickness(5, 2, 5, 2),
            };
            Grid.SetRow(totalGrid, 0);
            Grid.SetColumn(totalGrid, 1);

            Label detailLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 16,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Black,
                FontFamily = (string)Application.Current.Resources["BoldFont"]
            };

            detailLabel.SetBinding(
                Label.TextProperty,
                new Binding { StringFormat = "{0:C}", Path = "Total" }
            );

            totalGrid.Children.Add(detailLabel);
            miGrid.Children.Add(tipoGrid);
            miGrid.Children.Add(totalGrid);

            var innerFrameLayout = new Frame()
            {
                IsClippedToBounds = true,
                BackgroundColor = Color.White,
                CornerRadius = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Content = miGrid
            };

            viewCell.View = innerFrameLayout;
            return viewCell;
        });
    }
}
