using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views.Pages.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Announcements : ContentView
    {
        public Announcements()
        {
            // Lists the announcements of the AnnouncementsViewModel that the page sets as BindingContext.
            InitializeComponent();
        }
    }
}
