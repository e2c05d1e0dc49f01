using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace CajaAdicional.Views
{
    public partial class MainPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds the row template for one sale item. Every binding path ("isPrint", "isPromo",
        /// "Items", "Units", "Price", "Description") is resolved against the row's binding context,
        /// so renaming a property on the item model silently blanks that part of the row.
        /// </summary>
        private ViewCell CreateItemCell()
        {
            var cell = new ViewCell();

            var deleteItem = new MenuItem
            {
                Text = "Eliminar",
                IsDestructive = true
            };
            // The handler receives the MenuItem as sender; the row's item is reached through the
            // menu item's binding context, which the cell supplies.
            deleteItem.Clicked += onDelete;
            cell.ContextActions.Add(deleteItem);

            var border = new Border { Thickness = 1 };
            // The converter is fetched once when the cell is built; if the resource is missing,
            // the binding runs without a converter and the raw isPrint value goes to a Color
            // property.
            border.SetBinding(Border.ColorProperty, new Binding("isPrint", converter: (IValueConverter)FindResource("ItemPrintBorderColorToConvert")));

            var card = new PancakeView
            {
                Margin = new Thickness(2),
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                MinimumHeightRequest = 55,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = new CornerRadius(0),
                Border = border
            };

            var mainGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // Column 0 sizes to the promo strip (5 wide when shown, nothing when hidden), so the
            // content column takes all the remaining width either way.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var promoMark = new PancakeView
            {
                WidthRequest = 5,
                CornerRadius = new CornerRadius(0, 5, 5, 0),
                Background = new SolidColorBrush(Color.Orange)
            };
            Grid.SetColumn(promoMark, 0);
            // Hiding the strip collapses the Auto column, so non-promo rows start their text flush
            // at the left edge.
            promoMark.SetBinding(VisualElement.IsVisibleProperty, new Binding("isPromo"));
            mainGrid.Children.Add(promoMark);

            var contentGrid = new Grid();
            Grid.SetColumn(contentGrid, 1);
            // The description takes the flexible row and the units/price line sits in an Auto row
            // beneath it, keeping the amounts at the bottom of the card.
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var descriptionGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Grid.SetRow(descriptionGrid, 0);
            Grid.SetColumn(descriptionGrid, 0);
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            descriptionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var descriptionLabel = new Label
            {
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = 14,
                TextColor = Color.Black,
                FontFamily = (string)FindResource("RegularFont"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(descriptionLabel, 0);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            descriptionGrid.Children.Add(descriptionLabel);

            var comboLabel = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.CharacterWrap,
                FontSize = 14
            };
            Grid.SetRow(comboLabel, 1);
            // Visibility and text come from the same "Items" value through two converters; both
            // must agree on which items count as a combo, or an empty bold label can take up a
            // row.
            comboLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Items", converter: (IValueConverter)FindResource("ComboToVisibleConvert")));
            comboLabel.SetBinding(Label.TextProperty, new Binding("Items", converter: (IValueConverter)FindResource("ComboToItemsConvert")));
            descriptionGrid.Children.Add(comboLabel);

            contentGrid.Children.Add(descriptionGrid);

            var amountGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Grid.SetRow(amountGrid, 1);
            Grid.SetColumn(amountGrid, 0);
            amountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            amountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var txtcUnits = new Label
            {
                StyleId = "TxtcUnits",
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                FontFamily = (string)FindResource("SemiboldFont"),
                LineBreakMode = LineBreakMode.NoWrap
            };
            Grid.SetRow(txtcUnits, 0);
            Grid.SetColumn(txtcUnits, 0);
            // The label itself is passed as the converter parameter, so the converter can act on
            // the label it is formatting.
            txtcUnits.SetBinding(Label.TextProperty, new Binding("Units", converter: (IValueConverter)FindResource("ArticleSellUnitsConvert"), converterParameter: txtcUnits));
            amountGrid.Children.Add(txtcUnits);

            var priceLabel = new Label
            {
                Margin = new Thickness(0, 0, 5, 0),
                TextColor = Color.FromHex("#FF3B30"),
                FontSize = 14,
                FontFamily = (string)FindResource("SemiboldFont"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(priceLabel, 0);
            Grid.SetColumn(priceLabel, 1);
            // "{0:C}" formats with the current culture's currency; for example, 12.5 prints as
            // "$12.50" under en-US.
            priceLabel.SetBinding(Label.TextProperty, new Binding("Price", stringFormat: "{0:C}"));
            amountGrid.Children.Add(priceLabel);

            contentGrid.Children.Add(amountGrid);
            mainGrid.Children.Add(contentGrid);

            card.Content = mainGrid;
            // The card is set as the cell's view last, after the whole tree is assembled.
            cell.View = card;
            return cell;
        }

        /// <summary>
        /// Looks up the page's own resources first, then the application's, so a page-level entry
        /// with the same key takes precedence. Returns null when neither has the key, and the casts
        /// at the call sites pass that null on instead of throwing.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
