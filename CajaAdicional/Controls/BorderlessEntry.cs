using Xamarin.Forms;

namespace CajaAdicional.Controls
{
    /// <summary>
    /// An Entry that the platform renderers draw without its underline.
    /// </summary>
    public class BorderlessEntry : Entry
    {
    }

    /// <summary>
    /// An Editor that the platform renderers draw without its border.
    /// </summary>
    public class EditorCustom : Editor
    {
    }
}
