/*
 * Three-way choice for the bottom navigation bar: leave it, hide it, or show it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ValtaVik.Controls
{
    public enum UpdateBottomNavBar
    {
        DoNothing,
        Hide,
        Show
    }
}
