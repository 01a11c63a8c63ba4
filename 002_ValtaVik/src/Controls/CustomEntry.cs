using Xamarin.Forms;

namespace ValtaVik.Controls
{
    /// <summary>
    /// An Entry that the PIN setup popup uses for its two fields.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
