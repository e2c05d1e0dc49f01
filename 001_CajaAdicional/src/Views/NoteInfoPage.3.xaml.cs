using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoteInfoPage : ContentPage
    {
        public NoteInfoPage() => InitializeComponent();

        /// <summary>
        /// Each read builds a new template, and the template calls the factory once per cell it
        /// creates.
        /// </summary>
        private DataTemplate NoteItemTemplate => new DataTemplate(CreateNoteItemCell);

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

        private string FindFont(string key)
        {
            // Page resources win over application resources. If the key is in neither, the
            // application indexer throws, and a non-string value fails the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (string)value;
            return (string)Application.Current.Resources[key];
        }
    }
}
