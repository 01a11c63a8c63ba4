/*
 * Code-behind for a compiled XAML page that undoes each new row selection in its Syncfusion data
 * grid.
 */
using Syncfusion.SfDataGrid.XForms;
using ValtaVik.Controls;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoricalValuationsPage : CustomContentPage
    {
        public HistoricalValuationsPage()
        {
            InitializeComponent();
        }

        private void OnSfDataGridSelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if (e.AddedItems == null)
            {
                return;
            }

            // Clearing both the selected item and the current item removes the row highlight and
            // the current-row focus.
            dataGrid.SelectedItem = null;
            dataGrid.CurrentItem = null;
        }
    }
}
