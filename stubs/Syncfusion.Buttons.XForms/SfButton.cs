// Stand-in for Syncfusion's SfButton (not served here): a Xamarin.Forms Button (Text, Command,
// ImageSource, and Button.SendClicked for a tap) with the ShowIcon setting the XAML adds.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : Button
    {
        public static readonly BindableProperty ShowIconProperty =
            BindableProperty.Create(nameof(ShowIcon), typeof(bool), typeof(SfButton), false);

        /// <summary>Whether ImageSource is shown beside the text; held only, nothing is drawn here.</summary>
        public bool ShowIcon
        {
            get => (bool)GetValue(ShowIconProperty);
            set => SetValue(ShowIconProperty, value);
        }
    }
}
