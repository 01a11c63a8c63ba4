using System.Reactive;
using System.Reactive.Linq;
using Acr.UserDialogs;
using Prism.Navigation;
using Reactive.Bindings;
using ValtaVik.Controls;
using ValtaVik.Extentions;
using ValtaVik.ViewModels.Instances;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : CustomContentPage
    {
    }
}
