// Stand-in for Xamarin.Forms.PancakeView: a ContentView with corner radius, border and shadow kept as
// bindable values (nothing is drawn); the view hands its BindingContext on to its Border and Shadow.
namespace Xamarin.Forms.PancakeView
{
    /// <summary>
    /// Only corner radius, border and shadow exist on this stub; the library's view also offers
    /// properties such as background gradients, and draws what it holds.
    /// </summary>
    public class PancakeView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));
        public static readonly BindableProperty BorderProperty =
            BindableProperty.Create(nameof(Border), typeof(Border), typeof(PancakeView), null, propertyChanged: OnPartChanged);
        public static readonly BindableProperty ShadowProperty =
            BindableProperty.Create(nameof(Shadow), typeof(DropShadow), typeof(PancakeView), null, propertyChanged: OnPartChanged);

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Border Border
        {
            get => (Border)GetValue(BorderProperty);
            set => SetValue(BorderProperty, value);
        }

        public DropShadow Shadow
        {
            get => (DropShadow)GetValue(ShadowProperty);
            set => SetValue(ShadowProperty, value);
        }

        static void OnPartChanged(BindableObject view, object oldValue, object newValue)
        {
            if (newValue != null)
                SetInheritedBindingContext((BindableObject)newValue, view.BindingContext);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Border != null)
                SetInheritedBindingContext(Border, BindingContext);
            if (Shadow != null)
                SetInheritedBindingContext(Shadow, BindingContext);
        }
    }

    public class Border : BindableObject
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Border), Color.Default);
        public static readonly BindableProperty ThicknessProperty =
            BindableProperty.Create(nameof(Thickness), typeof(int), typeof(Border), 0);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public int Thickness
        {
            get => (int)GetValue(ThicknessProperty);
            set => SetValue(ThicknessProperty, value);
        }
    }

    public class DropShadow : BindableObject
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(DropShadow), Color.Default);
        public static readonly BindableProperty OffsetProperty =
            BindableProperty.Create(nameof(Offset), typeof(Point), typeof(DropShadow), default(Point));

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Point Offset
        {
            get => (Point)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }
    }
}
