using ValtaVik.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewAsset : CustomContentPage
    {
    }
}
