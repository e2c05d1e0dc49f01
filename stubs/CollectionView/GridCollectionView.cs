// Stand-in for AiForms CollectionView: GridCollectionView is a wrapping FlexLayout holding one view per
// item, the View of the ContentCell that ItemTemplate makes, with the item as BindingContext; it is
// rebuilt when ItemsSource is replaced or changes. SendRefreshing is the pull-to-refresh gesture.
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    public class ContentCell : ViewCell
    {
    }

    public class GridCollectionView : FlexLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(GridCollectionView), null, propertyChanged: OnItemsSourceChanged);
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(GridCollectionView), null, propertyChanged: (b, o, n) => ((GridCollectionView)b).Rebuild());
        /// <summary>
        /// In this stub, ColumnWidth, ColumnHeight and SeparatorColor are only stored: nothing
        /// sizes cells by them or draws separators, unlike the library, which lays out its cells
        /// from them.
        /// </summary>
        public static readonly BindableProperty ColumnWidthProperty =
            BindableProperty.Create(nameof(ColumnWidth), typeof(double), typeof(GridCollectionView), 0d);
        public static readonly BindableProperty ColumnHeightProperty =
            BindableProperty.Create(nameof(ColumnHeight), typeof(double), typeof(GridCollectionView), 0d);
        public static readonly BindableProperty SeparatorColorProperty =
            BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(GridCollectionView), Color.Default);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty =
            BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(GridCollectionView), false);
        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(GridCollectionView), false);

        public event EventHandler Refreshing;

        public GridCollectionView()
        {
            Wrap = FlexWrap.Wrap;
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public double ColumnWidth { get => (double)GetValue(ColumnWidthProperty); set => SetValue(ColumnWidthProperty, value); }
        public double ColumnHeight { get => (double)GetValue(ColumnHeightProperty); set => SetValue(ColumnHeightProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }

        public void SendRefreshing()
        {
            if (!IsPullToRefreshEnabled)
                return;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (GridCollectionView)bindable;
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
                var view = ((ViewCell)ItemTemplate.CreateContent()).View;
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
