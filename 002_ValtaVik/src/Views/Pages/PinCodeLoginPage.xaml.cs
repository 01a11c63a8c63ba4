/*
 * Code-behind for a page whose XAML is compiled at build time, built on CustomContentPage.
 */
using ValtaVik.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PinCodeLoginPage : CustomContentPage
	{
		public PinCodeLoginPage()
		{
			// Builds the controls declared in the paired XAML, so run it before touching them.
			InitializeComponent();
		}
	}
}
