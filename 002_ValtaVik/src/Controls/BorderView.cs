using Xamarin.Forms;

namespace ValtaVik.Controls
{
    /// <summary>
    /// A content view; the platform renderers draw its border.
    /// </summary>
    public class BorderView : ContentView
    {
    }
}
