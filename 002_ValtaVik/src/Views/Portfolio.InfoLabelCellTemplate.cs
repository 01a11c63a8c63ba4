/*
 * Loads the page's XAML at runtime and binds the named tab view, grid and edit view to fields. It
 * also builds a cell template whose label gets a style looked up in page resources, then
 * application resources.
 */
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.XForms.TabView;
using ValtaVik.Controls;
using Xamarin.Forms;

namespace ValtaVik.Views
{
    public partial class Portfolio : CustomContentPage
    {
        private void __InitComponentRuntime()
        {
            // Loading must come before the FindByName calls, since named elements exist only after
            // the markup is loaded.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(Portfolio));
            TabView = this.FindByName<SfTabView>("TabView");
            dataGrid = this.FindByName<Syncfusion.SfDataGrid.XForms.SfDataGrid>("dataGrid");
            EditPortfolioView = this.FindByName<EditPortfolioView>("EditPortfolioView");
        }

        private DataTemplate CreateInfoLabelCellTemplate()
        {
            // Each use of the template builds a fresh label inside a BorderView.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Text = "Test",
                    Style = FindStaticStyle("InfoLabelStyle")
                };

                return new BorderView
                {
                    Content = label
                };
            });
        }

        private Style FindStaticStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as Style;
            }

            // Falls back to application resources when the page lacks the key; a value that isn't
            // a Style yields null.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            return null;
        }
    }
}
