/*
 * Shows a modal numeric keypad popup whose entry is kept as the string Numbers. The digit and dot
 * keys append to that string, the delete action trims it, and a large label bound to it displays
 * it. BindingContext is the page itself, so the label bindings and the four tap gestures resolve
 * against Numbers, Caption and the command properties. Accept and pending parse the string into a
 * decimal, hand it to ResultReturn and close the popup. Cancel only closes it, and tapping the
 * background does nothing.
 */
using Rg.Plugins.Popup.Services;
using FFImageLoading.Svg.Forms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    #region "NumberPadPage"
    // Clase que representa la página emergente del teclado numérico
    public partial class NumberPadPage : Rg.Plugins.Popup.Pages.PopupPage, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Public delegate field read by onAccept and onPending. Its sender argument carries an int
        /// code (1 for accept, 0 for pending), and it is invoked only when a handler is attached.
        /// </summary>
        public EventHandler<decimal> ResultReturn;
        private string _numbers;
        private string _caption;

        // Comando para cancelar la operación
        private Xamarin.Forms.Command _onCancelCommand;
        public Xamarin.Forms.Command onCancelCommand
        {
            get
            {
                // Each command is created on the first read and cached, so the tap binding always
                // gets the same instance.
                return _onCancelCommand ?? (_onCancelCommand = new Xamarin.Forms.Command(async () => await onCancel()));
            }
        }

        // Comando para eliminar un número
        private Xamarin.Forms.Command _onDeleteCommand;
        public Xamarin.Forms.Command onDeleteCommand
        {
            get
            {
                return _onDeleteCommand ?? (_onDeleteCommand = new Xamarin.Forms.Command(async () => await onDelete()));
            }
        }

        // Comando para manejar el estado pendiente
        private Xamarin.Forms.Command _onPendingCommand;
        public Xamarin.Forms.Command onPendingCommand
        {
            get
            {
                return _onPendingCommand ?? (_onPendingCommand = new Xamarin.Forms.Command(async () => await onPending()));
            }
        }

        // Comando para aceptar la entrada de números
        private Xamarin.Forms.Command _onAcceptCommand;
        public Xamarin.Forms.Command onAcceptCommand
        {
            get
            {
                return _onAcceptCommand ?? (_onAcceptCommand = new Xamarin.Forms.Command(async () => await onAccept()));
            }
        }

        // Propiedad que almacena los números ingresados en el teclado numérico
        public string Numbers
        {
            get => _numbers;
            set
            {
                _numbers = value;
                OnPropertyChanged(nameof(Numbers));
            }
        }

        // Propiedad que representa el texto de encabezado de la página
        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                OnPropertyChanged(nameof(Caption));
            }
        }

        // Constructor de la clase NumberPadPage
        public NumberPadPage()
        {
            InitializeComponent();
            // Starting at "0" keeps the display non-empty and lets onNumber replace the
            // placeholder zero. It is set before BindingContext, so the bound label picks it up
            // when the context is assigned.
            Numbers = "0";
            BindingContext = this;
        }

        // Manejador de eventos para cuando se presiona un número en el teclado
        private void onNumber(object sender, EventArgs e)
        {
            Button b = sender as Button;
            if (b != null)
            {
                // A lone "0" is replaced instead of extended, so pressing 5 on "0" gives "5", not
                // "05". "0." has length 2 and is kept, so pressing 5 on it gives "0.5".
                if (!string.IsNullOrEmpty(Numbers) && Numbers.Length == 1 && Numbers.Substring(0, 1) == "0")
                {
                    Numbers = "";
                }
                Numbers += b.Text;
            }
        }

        // Método para eliminar un número ingresado
        private async Task onDelete()
        {
            string n = Numbers;

            // Drops the last character and falls back to "0" when nothing remains: "12" becomes
            // "1", then "0", and deleting again leaves "0". It contains no await, so it completes
            // synchronously.
            if (!string.IsNullOrEmpty(n) && n.Length > 0)
            {
                string n2 = n.Substring(0, n.Length - 1);

                if (!string.IsNullOrEmpty(n2))
                {
                    Numbers = n2;
                }
                else
                {
                    Numbers = "0";
                }
            }
        }

        // Manejador de eventos para cuando se presiona un punto decimal en el teclado
        private void onDot(object sender, EventArgs e)
        {
            // Allows at most one decimal point. On the initial "0" it produces "0.".
            if (!string.IsNullOrEmpty(Numbers) && !Numbers.Contains("."))
            {
                Numbers += ".";
            }
        }

        // Método para cancelar la operación y cerrar la página
        private async Task onCancel()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        // Método para devolver el resultado pendiente
        private async Task onPending()
        {
            decimal n = 0;
            if (ResultReturn != null)
            {
                try
                {
                    // The invariant culture makes "." the decimal separator whatever the device
                    // locale is. Any parse failure is swallowed and reported as 0.
                    n = Convert.ToDecimal(Numbers, CultureInfo.InvariantCulture);
                }
                catch
                {
                    n = 0;
                }
                // Sender 0 marks a pending result, unlike the 1 used by onAccept. The popup is
                // popped afterwards even when no handler is attached.
                ResultReturn(0, n);
            }
            await PopupNavigation.Instance.PopAsync(true);
        }

        // Método para aceptar la entrada de números
        private async Task onAccept()
        {
            decimal n = 0;
            if (ResultReturn != null)
            {
                try
                {
                    n = Convert.ToDecimal(Numbers, CultureInfo.InvariantCulture);
                }
                catch
                {
                    n = 0;
                }
                // Sender 1 marks an accepted value for the ResultReturn handler.
                ResultReturn(1, n);
            }
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Builds the whole UI in code. The main grid has six auto-height rows and an 8:2 column
        /// split. The header spans both columns, the display and the key rows fill rows 1 to 5 of
        /// the left column, and the action frames span rows 1 to 5 on the right, with accept taking
        /// a 160-high cell. Fonts go into Resources and are also assigned directly to the controls.
        /// </summary>
        private void InitializeComponent()
        {
            var heavyFont = CreateFont("SFProDisplay-Heavy");
            var boldFont = CreateFont("SFProDisplay-Bold");
            var mediumFont = CreateFont("SFProDisplay-Medium");
            var regularFont = CreateFont("SFProDisplay-Regular");
            var semiboldFont = CreateFont("SFProDisplay-Semibold");
            var lightFont = CreateFont("SFProDisplay-Light");
            var ultralightFont = CreateFont("SFProDisplay-Ultralight");

            Resources = new ResourceDictionary();
            Resources.Add("HeavyFont", heavyFont);
            Resources.Add("BoldFont", boldFont);
            Resources.Add("MediumFont", mediumFont);
            Resources.Add("RegularFont", regularFont);
            Resources.Add("SemiboldFont", semiboldFont);
            Resources.Add("LightFont", lightFont);
            Resources.Add("UltralightFont", ultralightFont);

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            CloseWhenBackgroundIsClicked = false;

            var rootLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(10),
                Padding = new Thickness(0),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            var frame = new Frame
            {
                IsClippedToBounds = true,
                CornerRadius = 8,
                BackgroundColor = Color.FromHex("#F2F1F6")
            };

            var mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            for (int i = 0; i < 6; i++)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            // Header with icon and caption
            var headerGrid = new Grid();
            Grid.SetRow(headerGrid, 0);
            Grid.SetColumn(headerGrid, 0);
            Grid.SetColumnSpan(headerGrid, 2);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var dialIcon = new SvgCachedImage
            {
                Margin = new Thickness(0),
                HeightRequest = 42,
                WidthRequest = 42,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = "images/svg/svg_dial_ico.svg"
            };
            Grid.SetColumn(dialIcon, 0);
            headerGrid.Children.Add(dialIcon);

            var captionLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 20,
                FontFamily = heavyFont,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(captionLabel, 1);
            captionLabel.SetBinding(Label.TextProperty, "Caption");
            headerGrid.Children.Add(captionLabel);
            mainGrid.Children.Add(headerGrid);

            // Display of the typed number
            var displayGrid = new Grid();
            Grid.SetRow(displayGrid, 1);
            Grid.SetColumn(displayGrid, 0);
            displayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });

            var numbersLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontSize = 48,
                FontFamily = semiboldFont
            };
            numbersLabel.SetBinding(Label.TextProperty, "Numbers");
            displayGrid.Children.Add(numbersLabel);
            mainGrid.Children.Add(displayGrid);

            // Digit keys
            mainGrid.Children.Add(CreateKeyRow(2, new[] { "7", "8", "9" }, mediumFont));
            mainGrid.Children.Add(CreateKeyRow(3, new[] { "4", "5", "6" }, mediumFont));
            mainGrid.Children.Add(CreateKeyRow(4, new[] { "1", "2", "3" }, mediumFont));

            var lastRowGrid = new Grid();
            Grid.SetRow(lastRowGrid, 5);
            Grid.SetColumn(lastRowGrid, 0);
            lastRowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });

            var zeroButton = CreateKey("0", 0, onNumber, mediumFont);
            Grid.SetColumnSpan(zeroButton, 2);
            lastRowGrid.Children.Add(zeroButton);
            lastRowGrid.Children.Add(CreateKey(".", 2, onDot, mediumFont));
            mainGrid.Children.Add(lastRowGrid);

            // Action buttons
            var actionGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            Grid.SetRow(actionGrid, 1);
            Grid.SetColumn(actionGrid, 1);
            Grid.SetRowSpan(actionGrid, 5);
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(160) });

            actionGrid.Children.Add(CreateActionFrame(0, Color.FromHex("#007AFE"), "onDeleteCommand", "images/svg/svg_delete2.svg"));
            actionGrid.Children.Add(CreateActionFrame(1, Color.FromHex("#FF3B30"), "onCancelCommand", "images/svg/svg_cancel2.svg"));
            actionGrid.Children.Add(CreateActionFrame(2, Color.FromHex("#F4C303"), "onPendingCommand", "images/svg/svg_pending2.svg"));
            actionGrid.Children.Add(CreateActionFrame(3, Color.FromHex("#30D058"), "onAcceptCommand", "images/svg/svg_accept2.svg"));
            mainGrid.Children.Add(actionGrid);

            frame.Content = mainGrid;
            rootLayout.Children.Add(frame);
            Content = rootLayout;
        }

        /// <summary>
        /// Chooses the font string per platform: Android uses "file.ttf#family", UWP prefixes
        /// "/Assets/", and iOS uses the bare name. For example, "SFProDisplay-Bold" on Android
        /// becomes "SFProDisplay-Bold.ttf#SF Pro Display".
        /// </summary>
        private static OnPlatform<string> CreateFont(string fontName)
        {
            var font = new OnPlatform<string>();
            font.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = fontName + ".ttf#SF Pro Display" });
            font.Platforms.Add(new On { Platform = new List<string> { Device.UWP }, Value = "/Assets/" + fontName + ".ttf#SF Pro Display" });
            font.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = fontName });
            return font;
        }

        /// <summary>
        /// Builds one 80-high row with an equal star column for each key. Every button is wired to
        /// onNumber, which appends the button's Text, so the key label is exactly what gets typed.
        /// </summary>
        private Grid CreateKeyRow(int row, string[] keys, string fontFamily)
        {
            var keyGrid = new Grid();
            Grid.SetRow(keyGrid, row);
            Grid.SetColumn(keyGrid, 0);
            keyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            for (int column = 0; column < keys.Length; column++)
            {
                keyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            }
            for (int column = 0; column < keys.Length; column++)
            {
                keyGrid.Children.Add(CreateKey(keys[column], column, onNumber, fontFamily));
            }
            return keyGrid;
        }

        /// <summary>
        /// The column is set as an attached property, so it only takes effect once the caller adds
        /// the button to a Grid.
        /// </summary>
        private Button CreateKey(string text, int column, EventHandler clicked, string fontFamily)
        {
            var button = new Button
            {
                Margin = new Thickness(5),
                Text = text,
                CornerRadius = 5,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                FontFamily = fontFamily,
                FontSize = 18
            };
            Grid.SetColumn(button, column);
            button.Clicked += clicked;
            return button;
        }

        /// <summary>
        /// Builds a coloured tappable tile whose command comes from a binding path, not a direct
        /// reference.
        /// </summary>
        private Frame CreateActionFrame(int row, Color color, string commandPath, string imagePath)
        {
            var actionFrame = new Frame
            {
                IsClippedToBounds = true,
                Margin = new Thickness(5),
                Padding = new Thickness(5),
                BackgroundColor = color,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(actionFrame, row);

            var tap = new TapGestureRecognizer();
            // The path resolves against the inherited BindingContext, the page. commandPath must
            // match a command property name exactly, or the tap does nothing.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            actionFrame.GestureRecognizers.Add(tap);

            actionFrame.Content = new SvgCachedImage
            {
                Source = imagePath,
                Aspect = Aspect.AspectFit
            };
            return actionFrame;
        }
    }
}
#endregion
