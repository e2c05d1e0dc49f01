// Stand-in for FFImageLoading.Transformations: the transformations a CachedImage lists, kept as
// settings only (nothing is drawn).
namespace FFImageLoading.Transformations
{
    public class CircleTransformation
    {
    }

    public class TintTransformation
    {
        public string HexColor { get; set; }
        public bool EnableSolidColor { get; set; }
    }
}
