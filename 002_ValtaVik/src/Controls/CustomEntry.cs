using Xamarin.Forms;

namespace ValtaVik.Controls
{
    /// <summary>
    /// An Entry; the platform renderers give it its own look.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
