using System;
using System.Collections.Generic;
using System.ComponentModel;
using CajaAdicional.Dictionary;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace CajaAdicional.Views
{
    public partial class SelectPayPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the page in code; bindings resolve against BindingContext (CurrentTotal, Numbers,
        /// command names).
        /// </summary>
        private void InitializeComponent()
        {
            OnPlatform<string> PlatformFont(string androidFont, string iosFont)
            {
                var font = new OnPlatform<string>();
                font.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = androidFont });
                font.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = iosFont });
                return font;
            }

            ImageSource SvgSource(string path)
            {
                return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(path);
            }

            OnPlatform<string> boldFont = PlatformFont("SFProDisplay-Bold.ttf#SF Pro Display", "SFProDisplay-Bold");
            OnPlatform<string> mediumFont = PlatformFont("SFProDisplay-Medium.ttf#SF Pro Display", "SFProDisplay-Medium");
            OnPlatform<string> regularFont = PlatformFont("SFProDisplay-Regular.ttf#SF Pro Display", "SFProDisplay-Regular");
            OnPlatform<string> semiboldFont = PlatformFont("SFProDisplay-Semibold.ttf#SF Pro Display", "SFProDisplay-Semibold");
            OnPlatform<string> lightFont = PlatformFont("SFProDisplay-Light.ttf#SF Pro Display", "SFProDisplay-Light");
            OnPlatform<string> ultralightFont = PlatformFont("SFProDisplay-Ultralight.ttf#SF Pro Display", "SFProDisplay-Ultralight");

            var resources = new ResourceDictionary();
            resources.Add("BoldFont", boldFont);
            resources.Add("MediumFont", mediumFont);
            resources.Add("RegularFont", regularFont);
            resources.Add("SemiboldFont", semiboldFont);
            resources.Add("LightFont", lightFont);
            resources.Add("UltralightFont", ultralightFont);
            resources.Add("PayToStringConvert", new PayToStringConvert());
            Resources = resources;

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = Color.FromHex("#F2F1F6");

            var root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Total header
            var totalGrid = new Grid { BackgroundColor = Color.FromHex("#D8DBE0"), HeightRequest = 40 };
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var totalTitle = new Label
            {
                Text = "Total",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 18,
                TextColor = Color.Gray,
                FontFamily = semiboldFont
            };
            Grid.SetColumn(totalTitle, 0);
            totalGrid.Children.Add(totalTitle);
            var totalValue = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 32,
                TextColor = Color.Black,
                FontFamily = boldFont
            };
            totalValue.SetBinding(Label.TextProperty, new Binding("CurrentTotal", stringFormat: "{0:C}"));
            Grid.SetColumn(totalValue, 1);
            totalGrid.Children.Add(totalValue);
            Grid.SetRow(totalGrid, 0);
            root.Children.Add(totalGrid);

            // Payment method selection
            PancakeView CreatePaymentBar(string barName, string iconPath, string labelName, string text, EventHandler tapped, out Label label)
            {
                var bar = new PancakeView
                {
                    Padding = 0,
                    BackgroundColor = Color.White,
                    Margin = 5,
                    HeightRequest = 60,
                    IsClippedToBounds = true,
                    StyleId = barName
                };
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += tapped;
                bar.GestureRecognizers.Add(tap);

                var content = new Grid();
                content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
                content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                var icon = new SvgCachedImage
                {
                    Margin = 0,
                    HeightRequest = 64,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = SvgSource(iconPath)
                };
                Grid.SetColumn(icon, 0);
                content.Children.Add(icon);
                label = new Label
                {
                    Text = text,
                    Margin = new Thickness(5, 0, 0, 5),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    FontSize = 16,
                    FontFamily = semiboldFont,
                    StyleId = labelName
                };
                Grid.SetColumn(label, 1);
                content.Children.Add(label);
                bar.Content = content;
                return bar;
            }

            var paymentGrid = new Grid();
            paymentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            paymentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            barEfectivo = CreatePaymentBar("barEfectivo", "images/svg/svg_cash_btn.svg", "labelEfectivo", "Efectivo", onEfectivo, out labelEfectivo);
            Grid.SetColumn(barEfectivo, 0);
            paymentGrid.Children.Add(barEfectivo);
            barTarjeta = CreatePaymentBar("barTarjeta", "images/svg/svg_card_btn.svg", "labelTarjeta", "Tarjeta", onTarjeta, out labelTarjeta);
            Grid.SetColumn(barTarjeta, 1);
            paymentGrid.Children.Add(barTarjeta);
            Grid.SetRow(paymentGrid, 1);
            root.Children.Add(paymentGrid);

            // Payments list
            var listGrid = new Grid { Margin = 0, ColumnSpacing = 0, RowSpacing = 0 };
            Data = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                IsGroupingEnabled = false,
                BackgroundColor = Color.FromHex("#F2F1F6"),
                RowHeight = 42,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.FromHex("#D0D3D9"),
                SelectionMode = ListViewSelectionMode.None,
                StyleId = "Data"
            };
            Data.ItemTemplate = new DataTemplate(new PaymentRowTemplate { root = this }.LoadDataTemplate);
            listGrid.Children.Add(Data);
            Grid.SetRow(listGrid, 2);
            root.Children.Add(listGrid);

            // Number pad
            Button CreatePadButton(string text, EventHandler clicked)
            {
                var button = new Button
                {
                    Margin = 5,
                    Text = text,
                    CornerRadius = 5,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Black,
                    FontFamily = semiboldFont,
                    FontSize = 18
                };
                button.Clicked += clicked;
                return button;
            }

            Grid CreatePadRow(int row, string first, string second, string third)
            {
                var padRow = new Grid();
                padRow.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
                padRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                padRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                padRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                string[] texts = { first, second, third };
                for (int column = 0; column < texts.Length; column++)
                {
                    Button button = CreatePadButton(texts[column], onNumber);
                    Grid.SetColumn(button, column);
                    padRow.Children.Add(button);
                }
                Grid.SetRow(padRow, row);
                Grid.SetColumn(padRow, 0);
                return padRow;
            }

            PancakeView CreateActionButton(int row, string color, string commandPath, string iconPath)
            {
                var action = new PancakeView
                {
                    Margin = 5,
                    Padding = 5,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.FromHex(color),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(action, row);
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
                action.GestureRecognizers.Add(tap);
                action.Content = new SvgCachedImage
                {
                    Source = SvgSource(iconPath),
                    Aspect = Aspect.AspectFit
                };
                return action;
            }

            var padScroll = new ScrollView();
            Grid.SetRow(padScroll, 3);
            var padFrame = new PancakeView
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#D8DBE0"),
                Margin = new Thickness(5, 0, 5, 0)
            };
            var padGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            for (int i = 0; i < 5; i++)
            {
                padGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            padGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            padGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            var displayGrid = new Grid();
            Grid.SetRow(displayGrid, 0);
            Grid.SetColumn(displayGrid, 0);
            var displayHeight = new OnPlatform<GridLength>();
            displayHeight.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = "60" });
            displayHeight.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = "48" });
            displayGrid.RowDefinitions.Add(new RowDefinition { Height = displayHeight });
            var displayFrame = new PancakeView { BackgroundColor = Color.White, Margin = 5, Padding = 0 };
            var displayFontSize = new OnPlatform<double>();
            displayFontSize.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = "32" });
            displayFontSize.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = "42" });
            var numbersLabel = new Label
            {
                Margin = 2,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontFamily = semiboldFont,
                FontSize = displayFontSize
            };
            numbersLabel.SetBinding(Label.TextProperty, "Numbers");
            displayFrame.Content = numbersLabel;
            displayGrid.Children.Add(displayFrame);
            padGrid.Children.Add(displayGrid);

            padGrid.Children.Add(CreatePadRow(1, "7", "8", "9"));
            padGrid.Children.Add(CreatePadRow(2, "4", "5", "6"));
            padGrid.Children.Add(CreatePadRow(3, "1", "2", "3"));

            var zeroRow = new Grid();
            Grid.SetRow(zeroRow, 4);
            Grid.SetColumn(zeroRow, 0);
            zeroRow.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            Button zeroButton = CreatePadButton("0", onNumber);
            Grid.SetColumn(zeroButton, 0);
            Grid.SetColumnSpan(zeroButton, 2);
            zeroRow.Children.Add(zeroButton);
            Button dotButton = CreatePadButton(".", onDot);
            Grid.SetColumn(dotButton, 2);
            zeroRow.Children.Add(dotButton);
            padGrid.Children.Add(zeroRow);

            var actionGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            Grid.SetRow(actionGrid, 0);
            Grid.SetColumn(actionGrid, 1);
            Grid.SetRowSpan(actionGrid, 5);
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
            actionGrid.Children.Add(CreateActionButton(0, "#FF3B30", "onDeleteCommand", "images/svg/svg_delete_ico.svg"));
            actionGrid.Children.Add(CreateActionButton(1, "#FFD507", "onPendingCommand", "images/svg/svg_pend_btn.svg"));
            actionGrid.Children.Add(CreateActionButton(2, "#30D058", "onAcceptCommand", "images/svg/svg_ok_btn.svg"));
            padGrid.Children.Add(actionGrid);

            padFrame.Content = padGrid;
            padScroll.Content = padFrame;
            root.Children.Add(padScroll);

            Content = root;
        }
    }
}
