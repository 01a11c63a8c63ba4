/*
 * Shows portfolio assets in a data grid and lets the user drag rows to reorder them. Once the grid
 * creates its view, a filter shows only archived or only non-archived assets, depending on the
 * view model. RefreshFilter re-applies that filter and resizes columns. A drag that ends renumbers
 * the Index of every shown asset to match the new order.
 */
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.XForms.TabView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ValtaVik.Controls;
using ValtaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Portfolio : CustomContentPage
    {
        SfTabView TabView;
        SfDataGrid dataGrid;
        EditPortfolioView EditPortfolioView;

        public Portfolio() : base(UpdateBottomNavBar.Hide)
        {
            InitializeComponent();
            // ViewModel casts BindingContext, so BindingContext must already be a
            // PortfolioViewModel here, or this line throws.
            ViewModel.View = this;
            // The filter is attached in this handler because dataGrid.View does not exist until
            // the grid has created its view.
            dataGrid.GridViewCreated += DataGrid_GridViewCreated;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The edit view's BindingContext is set only on the first appearance and kept on later
            // ones.
            if (EditPortfolioView.BindingContext == null)
            {
                EditPortfolioView.BindingContext = ViewModel.EditPortfolioViewModel;
            }
        }

        void DataGrid_GridViewCreated(object sender, GridViewCreatedEventArgs e)
        {
            dataGrid.View.Filter = Filter;

            dataGrid.View.RefreshFilter(false);
        }

        public void RefreshFilter()
        {
            // Before GridViewCreated the view is null, so the filter step is skipped, but the
            // column sizing below still runs.
            dataGrid.View?.RefreshFilter(false);

            // The auto widths of these two columns are cleared so that Refresh(true) measures them
            // again from the current cell text.
            dataGrid.GridColumnSizer.ResetAutoWidth(dataGrid.Columns["QuantityDescription"]);
            dataGrid.GridColumnSizer.ResetAutoWidth(dataGrid.Columns["ValuationInPortfolioCurrencyDisplayText"]);
            dataGrid.GridColumnSizer.Refresh(true);
        }


        bool Filter(object obj)
        {
            var asset = obj as AssetViewModel;

            if (asset == null || ViewModel == null)
            {
                return false;
            }

            // When the flag is true, only archived assets pass; when it is false, only
            // non-archived assets pass.
            if (!ViewModel.IsDisplayingArchivedAssets.Value)
            {
                return !asset.IsArchived;
            }
            return asset.IsArchived;
        }

        PortfolioViewModel ViewModel => (PortfolioViewModel)BindingContext;

        public void ClearSelection()
        {
            dataGrid.ClearSelection();
        }

        void DataGrid_OnQueryRowDragging(object sender, QueryRowDraggingEventArgs e)
        {
            // Only a finished drag of an asset row is handled; earlier drag stages and other rows
            // are ignored.
            if (e.Reason != QueryRowDraggingReason.DragEnded || e.CurrentRowData is AssetViewModel == false)
            {
                return;
            }

            // From and To count the shown rows, so only the assets the filter shows are listed.
            var assetList = ((IList)dataGrid.ItemsSource).OfType<AssetViewModel>().Where(Filter).ToList();

            // From and To are treated as 1-based positions, so both must lie in 1..Count. For
            // example, From 3 To 1 moves assetList[2] to the front.
            if (e.From > assetList.Count || e.From < 1 || e.To > assetList.Count || e.To < 1)
            {
                return;
            }
            
            AssetViewModel draggedItem = assetList[e.From - 1];

            assetList.RemoveAt(e.From - 1);
            assetList.Insert(e.To - 1, draggedItem);

            Serilog.Log.Information($"drag ended from {e.From} to {e.To} for item {draggedItem.Name}");

            // Every shown asset is renumbered so Index runs contiguously from 0 to Count - 1 in the
            // new order.
            for (var i = 0; i < assetList.Count; i++)
            {
                assetList[i].Index = i;
            }
        }

        void TabView_OnSelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {

        }
    }
}
