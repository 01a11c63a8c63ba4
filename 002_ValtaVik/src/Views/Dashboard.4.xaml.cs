using ValtaVik.Controls;
using ValtaVik.Services;
using ValtaVik.Utilities;
using ValtaVik.ViewModels.Charts;
using ValtaVik.ViewModels.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : CustomContentPage
    {
        /// <summary>
        /// InitializeComponent builds the compiled XAML tree; its bindings resolve only after a
        /// BindingContext is assigned.
        /// </summary>
        public Dashboard() => InitializeComponent();
    }
}
