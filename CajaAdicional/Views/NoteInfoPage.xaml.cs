/*
 * Shows one invoice: a header with attendant, note code, date, client and paid status, a list of
 * items parsed from the invoice's JSON, and subtotal, promotion and total amounts. The page builds
 * its view tree in code and uses itself as the binding context, so every binding path starts at
 * invoice or at a command property. Toolbar items bind to lazily created commands that send a
 * print request through a shared client, open the printers page, or show the invoice description
 * in a popup. Each appearance resets the action button and reloads the item list. Tapping the
 * button opens the payment page for an unpaid invoice and shows an alert otherwise.
 */
using CajaAdicional.Models;
using CajaAdicional.Popups;
using Newtonsoft.Json;
using CajaAdicional.Dictionary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoteInfoPage : ContentPage
    {
        private Invoice _invoice;
        /// <summary>
        /// The constructor sets this before assigning BindingContext, so the invoice.* bindings
        /// read the note when the context is applied.
        /// </summary>
        public Invoice invoice
        {
            set { _invoice = value; OnPropertyChanged("Orden"); }
            get { return _invoice; }
        }
        private Command _onPrintItemCommand;
        public Command onPrintItemCommand
        {
            // Each command is created on first access and then reused, so bindings always get the
            // same instance.
            get => _onPrintItemCommand ?? (_onPrintItemCommand = new Command(async () => await onPrint()));
        }
        /// <summary>
        /// Sends a Print message carrying the invoice code through the shared client. Nothing is
        /// awaited, so the task completes as soon as SendMessage returns.
        /// </summary>
        async Task onPrint()
        {
            Globals.client.SendMessage(Socket.WebType.Print, invoice.InvoiceCode);
        }

        private Command _onPrinterCommand;
        public Command onPrinterCommand
        {
            get => _onPrinterCommand ?? (_onPrinterCommand = new Command(async () => await onPrinter()));
        }
        /// <summary>
        /// Pushes the printers page onto the stack. When the user comes back, OnAppearing runs
        /// again and rebuilds the item list.
        /// </summary>
        async Task onPrinter()
        {
            await Navigation.PushAsync(new PrintersPage());
        }

        private Command _onAnotationCommand;
        public Command onAnotationCommand
        {
            get => _onAnotationCommand ?? (_onAnotationCommand = new Command(async () => await onAnotation()));
        }

        /// <summary>
        /// The popup receives the invoice's Description text and is pushed with animation enabled.
        /// </summary>
        async Task onAnotation()
        {
            var popup = new NotePage(invoice.Description, true);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
        }

        /// <summary>
        /// Starts empty and is replaced by the deserialized collection on every OnAppearing.
        /// </summary>
        ObservableCollection<Inventario> Items = new ObservableCollection<Inventario>();
        /// <summary>
        /// The note passed in becomes the page's invoice. InitializeComponent runs first so that
        /// BtnAction and Data exist before OnAppearing uses them.
        /// </summary>
        public NoteInfoPage(Invoice note)
        {
            InitializeComponent();
            invoice = note;
            // Bindings resolve against the page itself, after the invoice is set.
            BindingContext = this;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paid == 0 means unpaid; any other value shows the paid state. This test must match
            // the one in onAction so the label agrees with what a tap does.
            if (invoice.Paid == 0)
            {
                BtnAction.Text = "Abonar";
                BtnAction.BackgroundColor = Colors.Green;
            }
            else
            {
                BtnAction.Text = "Pagado";
                BtnAction.BackgroundColor = Colors.Red;
            }

            // The list is rebuilt from the invoice's JSON on every appearance, including after
            // returning from the payment or printer pages. A new collection replaces the old one,
            // so ItemsSource must be reassigned here.
            Items = JsonConvert.DeserializeObject<ObservableCollection<Inventario>>(invoice.Items);
            // If invoice.Items holds the JSON literal null, Items is null and the list shows no
            // rows. A null string makes DeserializeObject throw.
            Data.ItemsSource = Items;
        }

        /// <summary>
        /// As an async void event handler, an exception after an await is not returned to the
        /// button and surfaces on the UI context.
        /// </summary>
        async void onAction(object sender, EventArgs e)
        {
            if (invoice.Paid == 0)
            {
                // The payment page gets the same Invoice instance, so any change it makes is
                // visible here when OnAppearing runs again.
                var abonosPage = new AbonosPage(invoice);
                // Subscribe before pushing so the handler is attached while the payment page is
                // open.
                abonosPage.CallBack += AbonoCallback;
                await Navigation.PushAsync(abonosPage);
            } else
            {
                await DisplayAlert("Pagado", "Esta nota ya ha sido pagada.", "OK");
            }

        }

        /// <summary>
        /// Matches the signature of AbonosPage.CallBack and runs whenever that page raises the
        /// event.
        /// </summary>
        private void AbonoCallback(object sender, object e)
        {

        }

        /// <summary>
        /// Wired to Data.ItemTapped in InitializeComponent. Because SelectionMode is None, a tap
        /// leaves no row selected.
        /// </summary>
        void onItemCommand(object sender, ItemTappedEventArgs e)
        {

        }

        /// <summary>
        /// Both are assigned only in InitializeComponent. OnAppearing and onAction dereference them
        /// without null checks.
        /// </summary>
        private Button BtnAction;
        private ListView Data;

        /// <summary>
        /// Builds the page in code. Every binding path assumes a binding context that exposes
        /// invoice and the toolbar command properties. The item template loader's slot 3 stays null
        /// until the root grid exists and is filled in afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            var blackFont = CreateFont("SFProDisplay-Black.ttf#SF Pro Display", "/Assets/SFProDisplay-Black.ttf#SF Pro Display", "SFProDisplay-Black");
            var heavyFont = CreateFont("SFProDisplay-Heavy.ttf#SF Pro Display", "/Assets/SFProDisplay-Heavy.ttf#SF Pro Display", "SFProDisplay-Heavy");
            var boldFont = CreateFont("SFProDisplay-Bold.ttf#SF Pro Display", "/Assets/SFProDisplay-Bold.ttf#SF Pro Display", "SFProDisplay-Bold");
            var mediumFont = CreateFont("SFProDisplay-Medium.ttf#SF Pro Display", "/Assets/SFProDisplay-Medium.ttf#SF Pro Display", "SFProDisplay-Medium");
            var regularFont = CreateFont("SFProDisplay-Regular.ttf#SF Pro Display", "/Assets/SFProDisplay-Regular.ttf#SF Pro Display", "SFProDisplay-Regular");
            var semiboldFont = CreateFont("SFProDisplay-Semibold.ttf#SF Pro Display", "/Assets/SFProDisplay-Semibold.ttf#SF Pro Display", "SFProDisplay-Semibold");
            var lightFont = CreateFont("SFProDisplay-Light.ttf#SF Pro Display", "/Assets/SFProDisplay-Light.ttf#SF Pro Display", "SFProDisplay-Light");
            var ultralightFont = CreateFont("SFProDisplay-Ultralight.ttf#SF Pro Display", "/Assets/SFProDisplay-Ultralight.ttf#SF Pro Display", "SFProDisplay-Ultralight");
            var noteStatusConverter = new NoteStatusConverter();

            Resources = new ResourceDictionary
            {
                { "BlackFont", blackFont },
                { "HeavyFont", heavyFont },
                { "BoldFont", boldFont },
                { "MediumFont", mediumFont },
                { "RegularFont", regularFont },
                { "SemiboldFont", semiboldFont },
                { "LightFont", lightFont },
                { "UltralightFont", ultralightFont },
                { "NoteStatusConverter", noteStatusConverter }
            };

            var printItem = new ToolbarItem
            {
                Priority = 0,
                Order = ToolbarItemOrder.Primary
            };
            printItem.SetValue(MenuItem.IconProperty, new FileImageSource { File = "images/toolbar/toolbar_printer.png" });
            printItem.SetBinding(MenuItem.CommandProperty, "onPrintItemCommand");
            ToolbarItems.Add(printItem);

            var printerItem = new ToolbarItem
            {
                Text = "Impresoras",
                Priority = 0,
                Order = ToolbarItemOrder.Secondary
            };
            printerItem.SetBinding(MenuItem.CommandProperty, "onPrinterCommand");
            ToolbarItems.Add(printerItem);

            var annotationItem = new ToolbarItem
            {
                Text = "Ver Anotaciones",
                Priority = 0,
                Order = ToolbarItemOrder.Secondary
            };
            annotationItem.SetBinding(MenuItem.CommandProperty, "onAnotationCommand");
            ToolbarItems.Add(annotationItem);

            var lightGray = Color.FromHex("#F2F1F6");

            // Header: attendant, note number and date
            var attendantGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }
            };
            attendantGrid.Children.Add(new Label
            {
                Margin = new Thickness(3, 0, 0, 0),
                FontSize = 15,
                Text = "Atendió",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                FontFamily = regularFont
            }, 0, 0);
            var employeeLabel = new Label
            {
                Margin = new Thickness(3, 0, 0, 0),
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                FontFamily = semiboldFont
            };
            employeeLabel.SetBinding(Label.TextProperty, "invoice.Employee");
            attendantGrid.Children.Add(employeeLabel, 0, 1);

            var noteGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }
            };
            noteGrid.Children.Add(new Label
            {
                FontSize = 15,
                Text = "Nota",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontFamily = regularFont
            }, 0, 0);
            var invoiceCodeLabel = new Label
            {
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontFamily = semiboldFont
            };
            invoiceCodeLabel.SetBinding(Label.TextProperty, "invoice.InvoiceCode");
            noteGrid.Children.Add(invoiceCodeLabel, 0, 1);

            var dateGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }
            };
            dateGrid.Children.Add(new Label
            {
                Margin = new Thickness(0, 0, 3, 0),
                FontSize = 15,
                Text = "Fecha",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                FontFamily = regularFont
            }, 0, 0);
            var dateLabel = new Label
            {
                Margin = new Thickness(0, 0, 3, 0),
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.Black,
                FontFamily = semiboldFont
            };
            dateLabel.SetBinding(Label.TextProperty, "invoice.Date");
            dateGrid.Children.Add(dateLabel, 0, 1);

            var summaryGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(150) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            summaryGrid.Children.Add(attendantGrid, 0, 0);
            summaryGrid.Children.Add(noteGrid, 1, 0);
            summaryGrid.Children.Add(dateGrid, 2, 0);

            // Client, status and pay button
            var clientGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(100) }, new ColumnDefinition { Width = GridLength.Star } }
            };
            clientGrid.Children.Add(new Label
            {
                FontSize = 15,
                Text = "Cliente:",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                FontFamily = boldFont
            }, 0, 0);
            var clientLabel = new Label
            {
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            clientLabel.SetBinding(Label.TextProperty, "invoice.Client");
            clientGrid.Children.Add(clientLabel, 1, 0);

            var statusGrid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(100) }, new ColumnDefinition { Width = GridLength.Star } }
            };
            statusGrid.Children.Add(new Label
            {
                FontSize = 15,
                Text = "Estado:",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                FontFamily = boldFont
            }, 0, 0);
            var statusLabel = new Label
            {
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            statusLabel.SetBinding(Label.TextProperty, new Binding("invoice.Paid", converter: noteStatusConverter));
            statusGrid.Children.Add(statusLabel, 1, 0);

            BtnAction = new Button
            {
                CornerRadius = 5,
                Text = "Abonar",
                FontFamily = semiboldFont,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#30D058")
            };
            BtnAction.Clicked += onAction;

            var actionGrid = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            };
            actionGrid.Children.Add(BtnAction, 0, 0);

            var detailGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            detailGrid.Children.Add(clientGrid, 0, 0);
            detailGrid.Children.Add(statusGrid, 0, 1);
            detailGrid.Children.Add(CreateSeparator(lightGray), 0, 2);
            detailGrid.Children.Add(actionGrid, 0, 3);

            var headerGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            headerGrid.Children.Add(summaryGrid, 0, 0);
            headerGrid.Children.Add(CreateSeparator(lightGray), 0, 1);
            headerGrid.Children.Add(detailGrid, 0, 2);

            var headerFrame = new Frame
            {
                IsClippedToBounds = true,
                Margin = new Thickness(5),
                Padding = new Thickness(5),
                Content = headerGrid
            };

            // Item list column titles
            var titlesGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            titlesGrid.Children.Add(new Label
            {
                Margin = new Thickness(5, 0, 0, 0),
                Text = "Unidades",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Black,
                FontFamily = regularFont,
                FontSize = 15
            }, 0, 0);
            titlesGrid.Children.Add(new Label
            {
                Text = "Descripción",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontFamily = regularFont,
                FontSize = 15
            }, 1, 0);
            titlesGrid.Children.Add(new Label
            {
                Margin = new Thickness(0, 0, 5, 0),
                Text = "Total",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.Black,
                FontFamily = regularFont,
                FontSize = 15
            }, 2, 0);

            var titlesContainer = new Grid();
            titlesContainer.Children.Add(titlesGrid);

            // Item list
            Data = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = lightGray,
                IsGroupingEnabled = false,
                RowHeight = 45,
                IsPullToRefreshEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                SelectionMode = ListViewSelectionMode.None
            };
            Data.ItemTapped += onItemCommand;

            var listGrid = new Grid();

            Data.ItemTemplate = NoteItemTemplate;

            listGrid.Children.Add(Data);

            // Totals
            var totalsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
                }
            };
            totalsGrid.Children.Add(CreateAmount("Sub Total", "invoice.SubTotal", regularFont, semiboldFont), 0, 0);
            totalsGrid.Children.Add(CreateAmount("Promoción", "invoice.Promocion", regularFont, semiboldFont), 1, 0);
            totalsGrid.Children.Add(CreateAmount("Total", "invoice.Total", regularFont, semiboldFont), 2, 0);

            var totalsFrame = new Frame
            {
                MinimumHeightRequest = 50,
                BackgroundColor = Color.White,
                IsClippedToBounds = true,
                Margin = new Thickness(5),
                Content = totalsGrid
            };

            var rootGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = lightGray,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            rootGrid.Children.Add(headerFrame, 0, 0);
            rootGrid.Children.Add(titlesContainer, 0, 1);
            rootGrid.Children.Add(listGrid, 0, 2);
            rootGrid.Children.Add(totalsFrame, 0, 3);

            Content = rootGrid;
        }

        /// <summary>
        /// Unlisted platforms get the default value, null, so the font falls back to the system
        /// font there.
        /// </summary>
        private static OnPlatform<string> CreateFont(string android, string uwp, string ios)
        {
            var font = new OnPlatform<string>();
            // Each On entry maps one platform name to the font string used on that platform.
            font.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = android });
            font.Platforms.Add(new On { Platform = new List<string> { Device.UWP }, Value = uwp });
            font.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = ios });
            return font;
        }

        /// <summary>
        /// A 1-unit line with 2 units of space above and below.
        /// </summary>
        private static StackLayout CreateSeparator(Color color)
        {
            // The top and bottom margins of 2 give the 1-unit line its surrounding space. The
            // horizontal fill makes it span the parent's width.
            var separator = new StackLayout { Margin = new Thickness(0, 2, 0, 2) };
            separator.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = color,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
            return separator;
        }

        /// <summary>
        /// Each cell shows a caption above an amount bound by path against the page's binding
        /// context.
        /// </summary>
        private static Grid CreateAmount(string title, string path, string titleFont, string amountFont)
        {
            // Two Auto rows hold the caption and the amount, so the cell is only as tall as its
            // text.
            var amountGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } }
            };
            amountGrid.Children.Add(new Label
            {
                Text = title,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontFamily = titleFont
            }, 0, 0);
            var amountLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontFamily = amountFont
            };
            // "{0:C}" formats with the current culture's currency symbol and decimals, so 12.5 may
            // show as "$12.50" or "12,50 €".
            amountLabel.SetBinding(Label.TextProperty, new Binding(path, stringFormat: "{0:C}"));
            amountGrid.Children.Add(amountLabel, 0, 1);
            return amountGrid;
        }

        /// <summary>
        /// Builds the view tree only. The invoice stays null and no binding context is assigned.
        /// </summary>
        public NoteInfoPage() => InitializeComponent();

        /// <summary>
        /// Each read builds a new template, and the template calls the factory once per cell it
        /// creates.
        /// </summary>
        private DataTemplate NoteItemTemplate => new DataTemplate(CreateNoteItemCell);

        /// <summary>
        /// The ListView sets each cell's binding context to its Inventario item, so Units,
        /// Description and Price resolve against that item rather than the page.
        /// </summary>
        private ViewCell CreateNoteItemCell()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Three equal Star columns split the width evenly, so a 300-point row gives each
            // column 100 points.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // The "RegularFont" key finds the OnPlatform value stored in Resources by
            // InitializeComponent. That value exists by the time cells are created, because the
            // template factory runs only when the list builds rows.
            var unitsLabel = CreateItemLabel("RegularFont", TextAlignment.Start);
            // The left inset keeps units off the card edge, and price gets a matching right inset.
            unitsLabel.Margin = new Thickness(10, 0, 0, 0);
            unitsLabel.SetBinding(Label.TextProperty, new Binding("Units"));
            Grid.SetColumn(unitsLabel, 0);
            grid.Children.Add(unitsLabel);

            var descriptionLabel = CreateItemLabel("RegularFont", TextAlignment.Start);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            Grid.SetColumn(descriptionLabel, 1);
            grid.Children.Add(descriptionLabel);

            // The semibold font and end alignment set the price apart and push it against the
            // right edge, just inside its 5-unit inset.
            var priceLabel = CreateItemLabel("SemiboldFont", TextAlignment.End);
            priceLabel.Margin = new Thickness(0, 0, 5, 0);
            // {0:C} formats with the current culture's currency, so 12.5 shows as "$12.50" under
            // en-US.
            priceLabel.SetBinding(Label.TextProperty, new Binding("Price", stringFormat: "{0:C}"));
            Grid.SetColumn(priceLabel, 2);
            grid.Children.Add(priceLabel);

            // The fixed 40-point height plus clipping cuts off long descriptions rather than
            // letting the row grow.
            var frame = new Frame
            {
                IsClippedToBounds = true,
                Margin = new Thickness(2),
                HeightRequest = 40,
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                CornerRadius = 0f,
                Content = grid
            };

            return new ViewCell { View = frame };
        }

        /// <summary>
        /// Every item label fills its column and centers its text vertically. Only the font key and
        /// horizontal alignment vary between columns.
        /// </summary>
        private Label CreateItemLabel(string fontKey, TextAlignment horizontalTextAlignment)
        {
            return new Label
            {
                TextColor = Color.Black,
                FontFamily = FindFont(fontKey),
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = horizontalTextAlignment,
                FontSize = 14
            };
        }

        /// <summary>
        /// The explicit cast to OnPlatform&lt;string&gt;, followed by its implicit conversion to
        /// string on return, yields the running platform's value. For example, "RegularFont" gives
        /// "SFProDisplay-Regular" on iOS.
        /// </summary>
        private string FindFont(string key)
        {
            // Page resources win over application resources. If the key is in neither, the
            // application indexer throws, and a non-string value fails the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (OnPlatform<string>)value;
            return (string)Application.Current.Resources[key];
        }
    }
}
