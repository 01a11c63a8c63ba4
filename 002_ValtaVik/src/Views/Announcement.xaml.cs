/*
 * Code-behind for a Xamarin.Forms content page; all of its layout and content come from the XAML
 * markup.
 */
using ValtaVik.ViewModels.Support;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ValtaVik.Views
{
    public partial class Announcement : ContentPage
    {
        public Announcement()
        {
            InitializeComponent();
        }
    }
}
