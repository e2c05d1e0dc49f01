// Stand-in for FFImageLoading.Svg.Forms: SvgCachedImage is a CachedImage whose Source names an SVG
// file; nothing is drawn.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
