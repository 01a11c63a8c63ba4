/*
 * Code-behind for a compiled XAML page whose picker OK button runs the submit command of the view
 * model bound to the page.
 */
using Plugin.InAppBilling;
using ValtaVik.Controls;
using ValtaVik.Utilities;
using ValtaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using SelectionChangedEventArgs = Syncfusion.SfPicker.XForms.SelectionChangedEventArgs;
using ValtaVik.Utilities.StaticData;

namespace ValtaVik.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FirstTimeLaunch : CustomContentPage
	{
		public FirstTimeLaunch ()
		{
			this.InitializeComponent ();
		}

        /// <summary>
        /// The picker's selection arguments are ignored; BindingContext must already be a
        /// FirstTimeLaunchViewModel, or the cast throws.
        /// </summary>
        private void SfPicker_OnOkButtonClicked(object sender, SelectionChangedEventArgs e)
        {
            ((FirstTimeLaunchViewModel)BindingContext).SubmitCommand.Execute();
        }
    }
}
