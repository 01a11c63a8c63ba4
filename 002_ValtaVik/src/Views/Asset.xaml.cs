/*
 * Code-behind for a CustomContentPage subclass whose constructor loads the page layout from XAML.
 */
using ValtaVik.Controls;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ValtaVik.Views
{
	public partial class Asset : CustomContentPage
	{
		public Asset()
		{
			InitializeComponent();
		}
	}
}
