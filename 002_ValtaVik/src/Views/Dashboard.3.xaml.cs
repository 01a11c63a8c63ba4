using System.Reactive.Disposables;
using Prism.Navigation;
using ValtaVik.Controls;
using ValtaVik.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : CustomContentPage
    {
    }
}
