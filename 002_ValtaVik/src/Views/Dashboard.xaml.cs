/*
 * Shows the portfolio list and keeps the stored order of portfolios in step with drag-and-drop.
 * The constructor builds the content, then hooks binding-context changes, item dragging and a
 * two-second timer. The first DashboardViewModel bound subscribes to its price-comparison flag,
 * which picks the list's item template. A drag only sets a flag; the next timer tick clears it and
 * writes each portfolio's position through SetIndex.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using ValtaVik.Controls;
using ValtaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : CustomContentPage
    {
        Timer _timer;
        bool _itemsDragged;

        DashboardViewModel ViewModel => (DashboardViewModel) BindingContext;

        SfBorder premiumNag;
        SfBorder RatingContainer;
        SfBorder FeedbackContainer;
        SfListView ListView;
        Grid Grid;

        public Dashboard() : base(UpdateBottomNavBar.Show)
        {
            InitializeComponent();
            // SwitchPortfolioItemTemplate looks this template up by key, so it must be registered
            // before any subscription fires.
            Resources["PlainPortfolioItemTemplate"] = CreatePlainPortfolioItemTemplate();
            BuildContent();

            BindingContextChanged += OnBindingContextChanged;

            // Dropping an item reorders the bound collection itself, so Portfolios matches the
            // order on screen.
            ListView.DragDropController.UpdateSource = true;
            ListView.ItemDragging += SfListView_OnItemDragging;
            // Fires every 2000 ms, first after 2000 ms, on a thread-pool thread.
            _timer = new Timer(OnTimer, null, 2000, 2000);
        }

        System.IDisposable _subscription = null;

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            // Subscribes only once; any later DashboardViewModel does not get View set.
            if (BindingContext is DashboardViewModel vm && _subscription == null)
            {
                vm.View = this;
                // DistinctUntilChanged keeps repeated equal values from resetting the template.
                _subscription = ViewModel.EnablePriceComparison.DistinctUntilChanged().Subscribe(SwitchPortfolioItemTemplate);
            }
        }

        async void OnTimer(object obj)
        {
            if (!_itemsDragged)
            {
                return;
            }

            // Cleared before saving, so a drag during the loop triggers another pass next tick.
            _itemsDragged = false;

            for (int i = 0; i < ViewModel.Portfolios.Count; i++)
            {
                // An item dragged to the top gets index 0.
                await ViewModel.Portfolios[i].SetIndex(i);
            }
        }

        void SfListView_OnItemDragging(object sender, ItemDraggingEventArgs e)
        {
            _itemsDragged = true;
        }

        public void SwitchPortfolioItemTemplate(bool withPnl)
        {
            var dataTemplate = withPnl ?
                (DataTemplate) Resources["PnLPortolioItemTemplate"] :
                (DataTemplate) Resources["PlainPortfolioItemTemplate"];

            ListView.ItemTemplate = dataTemplate;
        }
    }
}
