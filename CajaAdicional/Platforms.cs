
/*
 * Keeps one app-wide PlatformOS value that any code can set or read.
 */
namespace CajaAdicional
{
    public static class  Platforms
    {
        public static PlatformOS OS { get; set; }
    }
}
