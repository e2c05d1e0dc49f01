// Stand-in for Sharpnado.Presentation.Forms: HorizontalListView is a horizontal StackLayout holding one
// view per item, made from ItemTemplate (a ViewCell's View or a View) with the item as BindingContext;
// it is rebuilt when ItemsSource is replaced or changes.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.RenderedViews
{
    public enum HorizontalListViewLayout { Linear, Grid }

    public enum SnapStyle { None, Start, Center }

    public class HorizontalListView : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(HorizontalListView), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(HorizontalListView), null, propertyChanged: (b, o, n) => ((HorizontalListView)b).Rebuild());
        /// <summary>
        /// ItemWidth, ItemHeight, ItemSpacing, ListLayout and SnapStyle are only stored in this
        /// stub. Rebuild never reads them, so items are not sized, spaced, laid out as a grid or
        /// snapped, unlike Sharpnado, which uses them to lay out its items.
        /// </summary>
        public static readonly BindableProperty ItemWidthProperty =
            BindableProperty.Create(nameof(ItemWidth), typeof(double), typeof(HorizontalListView), 0d);
        public static readonly BindableProperty ItemHeightProperty =
            BindableProperty.Create(nameof(ItemHeight), typeof(double), typeof(HorizontalListView), 0d);
        public static readonly BindableProperty ItemSpacingProperty =
            BindableProperty.Create(nameof(ItemSpacing), typeof(int), typeof(HorizontalListView), 0);
        public static readonly BindableProperty ListLayoutProperty =
            BindableProperty.Create(nameof(ListLayout), typeof(HorizontalListViewLayout), typeof(HorizontalListView), HorizontalListViewLayout.Linear);
        public static readonly BindableProperty SnapStyleProperty =
            BindableProperty.Create(nameof(SnapStyle), typeof(SnapStyle), typeof(HorizontalListView), SnapStyle.None);

        public HorizontalListView()
        {
            Orientation = StackOrientation.Horizontal;
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public double ItemWidth { get => (double)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }
        public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }
        public int ItemSpacing { get => (int)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
        public HorizontalListViewLayout ListLayout { get => (HorizontalListViewLayout)GetValue(ListLayoutProperty); set => SetValue(ListLayoutProperty, value); }
        public SnapStyle SnapStyle { get => (SnapStyle)GetValue(SnapStyleProperty); set => SetValue(SnapStyleProperty, value); }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (HorizontalListView)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= view.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += view.OnCollectionChanged;
            view.Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void Rebuild()
        {
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                var content = ItemTemplate.CreateContent();
                var view = content as View ?? ((ViewCell)content).View;
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
