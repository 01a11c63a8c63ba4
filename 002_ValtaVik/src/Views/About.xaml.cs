/*
 * Code-behind for an XAML-compiled page whose constructor only loads its markup.
 */
using ValtaVik.Controls;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class About : CustomContentPage
	{
		public About()
		{
			InitializeComponent();
		}
	}
}
