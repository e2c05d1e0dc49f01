using CajaAdicional.Dictionary;
using CajaAdicional.View;
using CajaAdicional.Views;
using CajaAdicional.ViewModels;
using CajaAdicional.Model;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using FFImageLoading.Svg.Forms;
using System.ComponentModel;
using Newtonsoft.Json;

namespace CajaAdicional.Views
{
    [Xamarin.Forms.Xaml.XamlFilePath("Views\\MainPage.xaml")]
    public partial class MainPage : ContentPage, INotifyPropertyChanged
    {

        public MainPage()
        {
            InitializeComponent();

            // The view model gets this page, and the handlers below read it back from
            // BindingContext. It must be set before they run.
            BindingContext = new vmMainPage(this);
            (BindingContext as vmMainPage).rootIsMain = true;

            vmMainPage vm1 = (BindingContext as vmMainPage);
            // The view model raises these events. The page handles them because only the page
            // holds the Articulos list control.
            vm1.OnScan += ScanItem;
            vm1.OnScaneable += Show;

            // The timer repeats every five minutes for as long as the callback returns true. Since
            // this one always returns true, the refresh never stops once the page is built. The
            // view model is read from BindingContext on each tick, so a replaced context is picked
            // up.
            Device.StartTimer(TimeSpan.FromMinutes(5), () =>
            {
                vmMainPage vm = (BindingContext as vmMainPage);
                vm.UpdateDataBaseContent();
                return true;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void InitializeComponent()
        {
            var boldFont = CreateFont("SFProDisplay-Bold.ttf#SF Pro Display", "/Assets/SFProDisplay-Bold.ttf#SF Pro Display", "SFProDisplay-Bold");
            var mediumFont = CreateFont("SFProDisplay-Medium.ttf#SF Pro Display", "/Assets/SFProDisplay-Medium.ttf#SF Pro Display", "SFProDisplay-Medium");
            var regularFont = CreateFont("SFProDisplay-Regular.ttf#SF Pro Display", "/Assets/SFProDisplay-Regular.ttf#SF Pro Display", "SFProDisplay-Regular");
            var semiboldFont = CreateFont("SFProDisplay-Semibold.ttf#SF Pro Display", "/Assets/SFProDisplay-Semibold.ttf#SF Pro Display", "SFProDisplay-Semibold");
            var lightFont = CreateFont("SFProDisplay-Light.ttf#SF Pro Display", "/Assets/SFProDisplay-Light.ttf#SF Pro Display", "SFProDisplay-Light");
            var ultralightFont = CreateFont("SFProDisplay-Ultralight.ttf#SF Pro Display", "/Assets/SFProDisplay-Ultralight.ttf#SF Pro Display", "SFProDisplay-Ultralight");

            Resources = new ResourceDictionary
            {
                { "BoldFont", boldFont },
                { "MediumFont", mediumFont },
                { "RegularFont", regularFont },
                { "SemiboldFont", semiboldFont },
                { "LightFont", lightFont },
                { "UltralightFont", ultralightFont },
                { "ColorHexConvert", new ColorHexConvert() },
                { "ArticleUnitsConvert", new ArticleUnitsConvert() },
                { "ArticleSellUnitsConvert", new ArticleSellUnitsConvert() },
                { "ItemPriceConvert", new ItemPriceConvert() },
                { "ComboToVisibleConvert", new ComboToVisibleConvert() },
                { "ComboToItemsConvert", new ComboToItemsConvert() },
                { "ItemPrintBorderColorToConvert", new ItemPrintBorderColorToConvert() },
                { "SellItemPriceConvert", new SellItemPriceConvert() }
            };

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Title = "Nueva Venta";
            NavigationPage.SetHasBackButton(this, false);

            var printItem = new ToolbarItem { Icon = "images/toolbar/toolbar_printer.png", Priority = 0, Order = ToolbarItemOrder.Primary };
            printItem.SetBinding(MenuItem.CommandProperty, "onPrintCommand");
            ToolbarItems.Add(printItem);

            var scanItem = new ToolbarItem { Icon = "images/toolbar/toolbar_camera.png", Priority = 0, Order = ToolbarItemOrder.Primary };
            scanItem.SetBinding(MenuItem.CommandProperty, "onScanItemCommand");
            ToolbarItems.Add(scanItem);

            var reloadItem = new ToolbarItem { Text = "Recargar", Priority = 0, Order = ToolbarItemOrder.Secondary };
            reloadItem.SetBinding(MenuItem.CommandProperty, "onMenu1Command");
            ToolbarItems.Add(reloadItem);

            var printersItem = new ToolbarItem { Text = "Impresoras", Priority = 0, Order = ToolbarItemOrder.Secondary };
            printersItem.SetBinding(MenuItem.CommandProperty, "onPrinterCommand");
            ToolbarItems.Add(printersItem);

            var pendingItem = new ToolbarItem { Text = "Pendientes", Priority = 0, Order = ToolbarItemOrder.Secondary };
            pendingItem.SetBinding(MenuItem.CommandProperty, "onPendientesCommand");
            ToolbarItems.Add(pendingItem);

            var cleanItem = new ToolbarItem { Text = "Limpiar Venta", Priority = 0, Order = ToolbarItemOrder.Secondary };
            cleanItem.SetBinding(MenuItem.CommandProperty, "onCleanSellCommand");
            ToolbarItems.Add(cleanItem);

            var exitItem = new ToolbarItem { Text = "Salir", Priority = 5, Order = ToolbarItemOrder.Secondary };
            exitItem.SetBinding(MenuItem.CommandProperty, "onExitCommand");
            ToolbarItems.Add(exitItem);

            var mainGrid = new Grid { BackgroundColor = Color.FromHex("#F2F1F6"), RowSpacing = 0, ColumnSpacing = 0 };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            mainGrid.Children.Add(new MesssageView());

            var employeeGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0, BackgroundColor = Colors.Main2, HeightRequest = 20 };
            employeeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            employeeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            employeeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var employeeCaption = new Label
            {
                Margin = new Thickness(5, 0, 0, 0),
                Text = "Empleado:",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontFamily = mediumFont,
                FontSize = 14,
                TextColor = Color.White
            };
            employeeGrid.Children.Add(employeeCaption, 0, 0);

            var employeeName = new Label
            {
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = mediumFont,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                FontSize = 14
            };
            employeeName.SetBinding(Label.TextProperty, "Employed");
            employeeGrid.Children.Add(employeeName, 1, 0);

            var noteLabel = new Label
            {
                Margin = new Thickness(0, 0, 5, 0),
                FontFamily = semiboldFont,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                FontSize = 14
            };
            noteLabel.SetBinding(Label.TextProperty, "CurrentNote");
            employeeGrid.Children.Add(noteLabel, 2, 0);

            mainGrid.Children.Add(employeeGrid, 0, 1);

            var contentGrid = new Grid { Margin = new Thickness(0, 1, 0, 1), RowSpacing = 0, ColumnSpacing = 0 };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            var catalogGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            catalogGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            Categorias = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.FromHex("#F2F1F6"),
                IsGroupingEnabled = false,
                RowHeight = 60,
                IsPullToRefreshEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(LoadCategoryTemplate)
            };
            Categorias.ItemTapped += onCategoryCommand;
            catalogGrid.Children.Add(Categorias, 0, 0);

            ItemsContent = new Grid
            {
                IsVisible = false,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            ItemsContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            ItemsContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var backButton = new Button
            {
                Margin = new Thickness(2),
                CornerRadius = 5,
                Text = "Regresar",
                HeightRequest = 42,
                FontSize = 16,
                FontFamily = semiboldFont,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#FF3B30"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            backButton.Clicked += onItemBack;
            ItemsContent.Children.Add(backButton, 0, 0);

            Articulos = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.FromHex("#F2F1F6"),
                IsGroupingEnabled = false,
                RowHeight = 60,
                IsPullToRefreshEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(LoadArticleTemplate)
            };
            Articulos.ItemAppearing += onItemsAppearing;
            Articulos.ItemTapped += onItemCommand;
            ItemsContent.Children.Add(Articulos, 0, 1);

            catalogGrid.Children.Add(ItemsContent, 0, 0);
            contentGrid.Children.Add(catalogGrid, 1, 0);

            var cartGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            cartGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var cartFrame = new PancakeView
            {
                Margin = new Thickness(2),
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 8
            };

            Carrito = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.Transparent,
                IsGroupingEnabled = false,
                IsPullToRefreshEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.FromHex("#CCCBD0"),
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(LoadCartTemplate)
            };
            Carrito.ItemTapped += onCarritoCommand;
            cartFrame.Content = Carrito;

            cartGrid.Children.Add(cartFrame, 0, 0);
            contentGrid.Children.Add(cartGrid, 0, 0);

            mainGrid.Children.Add(contentGrid, 0, 2);

            var footerGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(0), Padding = new Thickness(0) };
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

            var summaryGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(0), Padding = new Thickness(0) };
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            summaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var actionsFrame = new PancakeView
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                CornerRadius = 5
            };

            var actionsGrid = new Grid { Padding = new Thickness(0), BackgroundColor = Color.White };
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            actionsGrid.Children.Add(CreateActionButton("svg/svg_user_add.svg", UserAdd), 0, 0);
            actionsGrid.Children.Add(CreateActionButton("svg/svg_user_search.svg", UserSearch), 1, 0);
            actionsGrid.Children.Add(CreateActionButton("svg/svg_user_del.svg", UserDelete), 2, 0);
            actionsGrid.Children.Add(CreateActionButton("svg/svg_note.svg", Note), 3, 0);

            actionsFrame.Content = actionsGrid;
            summaryGrid.Children.Add(actionsFrame, 0, 0);

            var clientFrame = new PancakeView
            {
                Margin = new Thickness(1),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                CornerRadius = 5
            };

            var clientGrid = new Grid { BackgroundColor = Color.White, HeightRequest = 32 };
            clientGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var clientLabel = new Label
            {
                Margin = new Thickness(5, 0, 0, 0),
                TextColor = Color.Black,
                FontSize = 14,
                FontFamily = regularFont,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            clientLabel.SetBinding(Label.TextProperty, "Client.Name");
            clientGrid.Children.Add(clientLabel, 0, 0);

            clientFrame.Content = clientGrid;
            summaryGrid.Children.Add(clientFrame, 0, 1);

            var totalFrame = new PancakeView
            {
                IsClippedToBounds = true,
                Margin = new Thickness(2),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                CornerRadius = 5
            };

            var totalContainer = new Grid { BackgroundColor = Color.White, HeightRequest = 32 };

            var totalGrid = new Grid();
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var totalCaption = new Label
            {
                Margin = new Thickness(10, 0, 5, 0),
                Text = "Total",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = boldFont,
                FontSize = 16
            };
            totalGrid.Children.Add(totalCaption, 0, 0);

            var totalValue = new Label
            {
                Margin = new Thickness(0, 0, 5, 0),
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = boldFont,
                FontSize = 18
            };
            totalValue.SetBinding(Label.TextProperty, "CurrentTotal", stringFormat: "{0:C}");
            totalGrid.Children.Add(totalValue, 1, 0);

            totalContainer.Children.Add(totalGrid);
            totalFrame.Content = totalContainer;
            summaryGrid.Children.Add(totalFrame, 0, 2);

            footerGrid.Children.Add(summaryGrid, 0, 0);

            var buttonsGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0, Margin = new Thickness(0) };
            var orderRow = new RowDefinition();
            orderRow.SetBinding(RowDefinition.HeightProperty, "RowHeight");
            buttonsGrid.RowDefinitions.Add(orderRow);
            var chargeRow = new RowDefinition();
            chargeRow.SetBinding(RowDefinition.HeightProperty, "RowHeight2");
            buttonsGrid.RowDefinitions.Add(chargeRow);

            var orderButton = new Button
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                CornerRadius = 5,
                Text = "Ordenar",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#21B584"),
                FontFamily = semiboldFont,
                FontSize = 16,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            orderButton.Clicked += onSave;
            buttonsGrid.Children.Add(orderButton, 0, 0);

            var chargeButton = new Button
            {
                Margin = new Thickness(1),
                Padding = new Thickness(0),
                CornerRadius = 5,
                Text = "Cobrar",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#383838"),
                FontFamily = semiboldFont,
                FontSize = 16,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            chargeButton.Clicked += onSell;
            buttonsGrid.Children.Add(chargeButton, 0, 1);

            footerGrid.Children.Add(buttonsGrid, 1, 0);

            mainGrid.Children.Add(footerGrid, 0, 3);

            Main = this;
            Content = mainGrid;
        }

        /// <summary>
        /// This picks the font string per platform: Android and UWP take a file#family path and iOS
        /// takes the font name. Platforms not listed get no value.
        /// </summary>
        static OnPlatform<string> CreateFont(string android, string uwp, string ios)
        {
            var font = new OnPlatform<string>();
            font.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = android });
            font.Platforms.Add(new On { Platform = new List<string> { Device.UWP }, Value = uwp });
            font.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = ios });
            return font;
        }

        static PancakeView CreateActionButton(string icon, EventHandler tapped)
        {
            var button = new PancakeView
            {
                BackgroundColor = Color.FromHex("#383838"),
                Margin = new Thickness(5),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 48,
                WidthRequest = 48,
                CornerRadius = 24,
                Shadow = new DropShadow { Color = Color.Black, Offset = new Point(0.5, 0.5) },
                Border = new Border { Color = Color.FromHex("#262626"), Thickness = 1 },
                Content = new SvgCachedImage
                {
                    Source = icon,
                    Margin = new Thickness(2),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 32,
                    WidthRequest = 32
                }
            };

            // PancakeView has no click event, so a tap recognizer stands in for the button click.
            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            button.GestureRecognizers.Add(tap);

            return button;
        }

        void Show(object sender, EventArgs e)
        {
            Debug.WriteLine("ENTRO");
            vmMainPage vm = (BindingContext as vmMainPage);
            // This guard prevents ScrollTo from reading index 0 of an empty list.
            if (vm.Articulos.Count > 0)
            {
                Articulos.ScrollTo(vm.Articulos[0], ScrollToPosition.Start, false);
            }
        }

        public Model.Articulos SearchObject { get; set; }
        public Model.Articulos SelectedItemObject { get; set; }
        public Model.Articulos ItemSelected { get; set; }

        void ScanItem(object sender, EventArgs e)
        {
            vmMainPage vm = (BindingContext as vmMainPage);

            // A capture starts only when precise scan is off; otherwise the request is ignored.
            // The 5000 is handed to the capture unchanged.
            if (Settings.IsPreciseScan == false)
            {
                Ean128Zxing ZxingEan128 = new Ean128Zxing();
                ZxingEan128.InitializeCapture<Model.Articulos>(Ean128Zxing.QRType.BarCode, vm.Articulos, (BindingContext as vmMainPage), 5000);
                vm.isScaneable = true;
            }
        }

        async void getSaleStatus()
        {
            vmMainPage vm = (BindingContext as vmMainPage);

            try
            {
                RestService<HttpResponseStatus, Position> restSvc
                    = new RestService<HttpResponseStatus, Position>(
                        Constants.URL_BASE + Constants.SETTINGS_SALE_STATUS,
                        RestService.METHOD_POST,
                        true,
                        Constants.HEADER_CONTENTTYPE,
                        Constants.HEADER_APPLICATIONJSON,
                        Constants.HEADER_AUTHORIZATION,
                        Constants.UserSettings.Token);

                ObjectAPIResult<HttpResponseStatus, Position> response = await restSvc.RequestMethod(new Position());

                // A null Response means the call failed. The raw JSON is searched for the server's
                // text to choose between "not found" and "could not validate".
                if (response.Response == null)
                {
                    // The short delay comes before IsLoading is cleared on every exit path,
                    // including the catch block below.
                    await Task.Delay(100);
                    vm.IsLoading = false;
                    string content = JsonConvert.SerializeObject(restSvc.ResultJSON);
                    if (content.Contains("No se encontró el Establecimiento"))
                    {
                        await DependencyService.Get<IDialog>().ShowAlertAsync(
                        "No se logro encontrar este establecimiento", "Alerta",
                        Constants.OptionAccept, null);
                    }
                    else
                    {
                        await DependencyService.Get<IDialog>().ShowAlertAsync(
                        "No se logro validar este establecimiento", "Alerta",
                        Constants.OptionAccept, null);
                    }
                    return;
                }

                // These values are written to the shared user settings, so other screens see the
                // latest sale status.
                Constants.UserSettings.SaleStatus = response.Response.saleStatus;
                Constants.UserSettings.SaleStatusGrade = response.Response.saleStatusGrade;
                Constants.UserSettings.TimeUntilSuspended = response.Response.timeUntilSuspended;
                await Task.Delay(100);
                vm.IsLoading = false;
            }
            catch (Exception ex)
            {
                await Task.Delay(100);
                vm.IsLoading = false;
                await DependencyService.Get<IDialog>().ShowAlertAsync(
                        "No se logro validar este establecimiento", "Alerta",
                        Constants.OptionAccept, null);
            }
        }

        protected override void OnAppearing()
        {
            // This call is not awaited. base.OnAppearing runs at once while the status request is
            // still pending, and errors surface only as the alert inside the method.
            getSaleStatus();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as vmMainPage).operation = -1;
        }

        public void SendPressedBack()
        {
            DependencyService.Get<CommonContracts.INavigation>().OpenActivity(Constants.ACTIVITY_LOGIN_SESSION_PAGE);
        }

        void onCategoryCommand(object sender, ItemTappedEventArgs e)
        {
            Models.Category item = (CajaAdicional.Models.Category)e.Item;
           
            if (item == null)
            {
                return;
            }

            vmMainPage vm = (BindingContext as vmMainPage);
            // If the category is not in vm.Categorias, FirstOrDefault yields 0, which is the same
            // as picking the first category.
            var selectedIndex = vm.Categorias.Select((category, index) => new { category, index })
                .Where(i => i.category == item).Select(i => i.index)
                .FirstOrDefault();

            vm.CatIndex = selectedIndex;

            // Clearing the selection lets the same row be tapped again.
            Categorias.SelectedItem = null;

            // The empty search text means all articles of the tapped category are listed.
            vm.searchGoods("", item);
        }

        void onItemsAppearing(object sender, ItemVisibilityEventArgs e)
        {
            vmMainPage vm = (BindingContext as vmMainPage);
            if (vm.Items.Count == 0)
            {
                return;
            }

            // With fewer than two articles there is no second-to-last row to use as the trigger.
            if (vm.Articulos.Count < 2)
            {
                return;
            }

            // When the second-to-last row appears, the next batch is requested. With 20 rows that
            // is row 18, the one at index 18. This works as an infinite scroll.
            if (vm.Articulos[vm.Articulos.Count - 2] == e.Item)
            {
                vm.searchGoods(vm.SearchText, Constants.__Categoria[0]);
            }
        }

        void onCarritoCommand(object sender, ItemTappedEventArgs e)
        {           
            // The selection is read and cleared before the check, so the list never keeps a
            // highlighted row. The editor is filled only when no row was selected.
            var content = Carrito.SelectedItem;
            Carrito.SelectedItem = null;

            if (content != null) { return; }

            var item = (CajaAdicional.ViewModels.Items)e.Item;

            vmMainPage vm = (BindingContext as vmMainPage);
            vm.Codigo = item.Codigo;
            vm.Descripcion = item.Descripcion;
            vm.isActive = true;
            vm.Precio = item.Precio;
            vm.isModificable = true;
            vm.Color = item.Color;
            vm.Clave = item.ClaveUnidad;
            vm.Cantidad = item.Cantidad;
            vm.Monto = item.Monto;
            vm.Sku = item.Sku;
            vm.Unidad = item.Unidad;
            vm.isEditable = true;
            vm.isScaneable = true;
            vm.isDeletable = true;
            vm.suspend = false;
            vm.isSelectedNew = false;
            vm.isVehicle = item.isVehicle;

            vm.Resolucion = item.Resolucion;
            vm.Codigoalter = item.CodigoAlternativo;

            // Max digits are derived from the price just copied, so this call must come after
            // Precio is set.
            vm.generateMaxDigits(vm.Precio);

            // This has the same lookup rule as for categories: a line not found in vm.Items gives
            // index 0.
            vm.ItemSelectedIndex = vm.Items.Select((item1, index) => new { item1, index })
                .Where(i => i.item1 == item).Select(i => i.index)
                .FirstOrDefault();

            ItemsContent.IsVisible = true;
        }

        void onItemCommand(object sender, ItemTappedEventArgs e)
        {
            var item = (Model.Articulos)e.Item;

            if (item == null)
            {
                return;
            }

            Articulos.SeparatorVisibility = SeparatorVisibility.None;

            Articulos.SelectedItem = null;
            this.SelectedItemObject = item;

            vmMainPage vm = (BindingContext as vmMainPage);

            vm.Codigo = item.Codigo;
            vm.Descripcion = item.Descripcion;
            // The article flags are integers, and any nonzero value counts as true.
            vm.isActive = Convert.ToBoolean(item.Activo == 0 ? false : true);
            vm.Precio = item.Precio;
            vm.isModificable = Convert.ToBoolean(item.Modificar == 0 ? false : true);
            vm.Color = item.Color;
            vm.Clave = item.ClaveUnidad;
            vm.Cantidad = item.Cantidad;
            vm.Monto = item.Monto;
            vm.Sku = item.Sku;
            vm.Unidad = item.Unidad;
            // Articles marked new (IsNew not 0) are opened as not editable.
            vm.isEditable = !(Convert.ToBoolean(item.IsNew == 0 ? false : true));
            vm.isScaneable = true;
            vm.isDeletable = Convert.ToBoolean(item.isDeleteable == 0 ? false : true);
            vm.isSelectedNew = false;
            vm.isVehicle = Convert.ToBoolean(item.isVehículo == 0 ? false : true);
            vm.Resolucion = item.Resolucion;

            vm.Codigoalter = item.CodigoAlternativo;
            vm.Descuento = item.Descuento;
            vm.Impuesto = item.Impuesto;

            vm.suspend = false;

            // This must follow the Precio assignment for the same reason as in the cart handler.
            vm.generateMaxDigits(vm.Precio);

            // ItemsContent shares cell 0,0 with Categorias, so showing it covers the category list
            // until Regresar is pressed.
            ItemsContent.IsVisible = true;
        }

        void onItemBack(object sender, EventArgs e)
        {
            // Restoring the separator undoes the change made when an article was opened.
            ItemsContent.IsVisible = false;
            Articulos.SeparatorVisibility = SeparatorVisibility.Default;
        }

        void UserAdd(object sender, EventArgs e)
        {
            OnNavigateChangedSplit(Xamarin.Forms.LayoutOptions.FillAndExpand, 1, 3, 19);
        }

        void UserSearch(object sender, EventArgs e)
        {
            OnNavigateChangedSplit(Xamarin.Forms.LayoutOptions.FillAndExpand, 2, 4, 20);
        }

        void UserDelete(object sender, EventArgs e)
        {
            OnNavigateChangedSplit(Xamarin.Forms.LayoutOptions.FillAndExpand, 3, 5, 21);
        }

        void Note(object sender, EventArgs e)
        {
            OnNavigateChangedSplit(Xamarin.Forms.LayoutOptions.FillAndExpand, 4, 6, 22);
        }
    }
}
