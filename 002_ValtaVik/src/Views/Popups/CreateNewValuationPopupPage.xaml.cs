/*
 * Defines a popup page whose constructor builds the layout declared in its paired XAML file.
 */
using Prism.Commands;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.Buttons;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateNewValuationPopupPage : PopupPage
    {
        public CreateNewValuationPopupPage()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
