/*
 * Each time a non-null binding context is assigned, the page hands itself to that context as its
 * View.
 */
using Syncfusion.XForms.TabView;
using ValtaVik.Controls;
using ValtaVik.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAssetPage: CustomContentPage
    {
        public EditAssetPage()
        {
            InitializeComponent();

            // A binding context assigned during InitializeComponent comes before this
            // subscription, so it does not reach the handler.
            BindingContextChanged += EditAssetPage_BindingContextChanged;
        }
        
        void EditAssetPage_BindingContextChanged(object sender, System.EventArgs e)
        {
            // A null context is skipped; a context of any type other than EditAssetPageViewModel
            // makes the cast throw.
            if (BindingContext != null)
            {
                ((ValtaVik.ViewModels.EditAssetPageViewModel)BindingContext).View = this;
            }
        }
    }
}
