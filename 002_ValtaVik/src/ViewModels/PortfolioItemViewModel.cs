/*
 * Presents one portfolio on the dashboard: its name, its formatted valuation, and its profit or
 * loss against the comparison period chosen on the dashboard. Subscriptions to the portfolio model
 * and the dashboard feed these bindings and are collected in one disposable set, so Dispose
 * detaches all of them. Profit or loss is computed on the thread that emits the update and applied
 * on the main thread only when no newer update has started since.
 */
using System;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Collections.Generic;
using ValtaVik.Models;
using ValtaVik.ViewModels.Dashboard;
using Xamarin.Essentials;
using ValtaVik.Utilities;
using ValtaVik.Models.HistoricalData;
using System.Threading;
using System.Reactive;

namespace ValtaVik.ViewModels
{
    public class PortfolioItemViewModel : BindableBase, IDisposable 
    {
        public PortfolioItemViewModel(PortfolioModel portfolioModel, DashboardViewModel dashboardViewModel)
        {
            PortfolioModel = portfolioModel;

            // Raises Name's change notification on each emitted name; AddTo ties the subscription
            // to _disposable.
            portfolioModel.Name.Subscribe(Observer.Create<string>(x =>
            {
                RaisePropertyChanged(nameof(Name));
            })).AddTo(_disposable);
            
            // Combines valuation with currency and emits only after both have produced a value; a
            // missing valuation shows empty text.
            ValuationDisplay = portfolioModel.ValuationSum.CombineLatest(portfolioModel.Currency, (val, currency) => val.HasValue ? Utilities.StaticData.Currencies.ToUserPresentationText(val.Value, currency) : "").ToReadOnlyReactiveProperty().AddTo(_disposable);

            Name = portfolioModel.Name.ToReadOnlyReactiveProperty().AddTo(_disposable);

            // Recomputes profit and loss whenever prices, the total or the chosen comparison
            // period changes; nothing runs until all three sources have produced a value. A
            // locked period, which the dashboard resets, is skipped.
            _disposable.Add(portfolioModel.HistoricalData.HistoricalData.CombineLatest(portfolioModel.ValuationSum, 
                                                                         dashboardViewModel.SelectedPriceComparison.Where(x => !x.IsLocked),
                (historicalData, sum, comparison) => new { HistoricalData = historicalData, Sum = sum,  Comparison = comparison.ComparisonType })
                            .Subscribe(x => UpdatePnL(x.HistoricalData, x.Sum, x.Comparison)));
        }

        public PortfolioModel PortfolioModel { get; }

        public ReadOnlyReactiveProperty<string> Name { get; }

        public async System.Threading.Tasks.Task SetIndex(int index)
        {
            // The index is set on the model and the save is awaited, so a caller can await each
            // save in turn.
            PortfolioModel.Index.Value = index;
            await PortfolioModel.Save(false);
        }
        
        public ReadOnlyReactiveProperty<string> ValuationDisplay { get; }

        #region Bindings

        string _pnl1Display;
        public string PnL1Display
        {
            get { return _pnl1Display; }
            set { SetProperty(ref _pnl1Display, value); }
        }

        double _pnl1Value;
        public double PnL1Value
        {
            get { return _pnl1Value; }
            set { SetProperty(ref _pnl1Value, value); }
        }

        string _pnl1Description;
        public string PnL1Description
        {
            get { return _pnl1Description; }
            set { SetProperty(ref _pnl1Description, value); }
        }

        #endregion

        /// <summary>
        /// Owns every subscription made in the constructor until Dispose.
        /// </summary>
        readonly CompositeDisposable _disposable = new CompositeDisposable();

        int _updateId;
        public void UpdatePnL(IReadOnlyList<AssetValuation> assetValuation, double? sum, PricesComparisonType comparisonType)
        {
            // The ticket is taken before the early return, so even an update with missing data
            // invalidates earlier ones still pending. Interlocked keeps the increment atomic when
            // calls arrive from several threads.
            var updateId = Interlocked.Increment(ref _updateId);
            if (assetValuation == null || !sum.HasValue)
            {
                return;
            }

            var success = PriceComparisonHelpers.TryGetComparisonPnl(assetValuation, comparisonType, sum.Value, out var pnl, out DateTime date);

            // The ticket is checked again on the main thread. If calls 1 and 2 are both queued,
            // call 1 finds _updateId at 2 and is dropped, so only the latest result is shown.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Guard against out of order updates (we might get faster results than slower ones).
                if (_updateId != updateId)
                {
                    return;
                }

                if (success)
                {
                    // Only values above zero get a plus sign; zero gets none.
                    var plusChar = pnl > 0.0 ? "+" : "";
                    PnL1Display = plusChar + Utilities.StaticData.Currencies.ToUserPresentationText(pnl, PortfolioModel.Currency.Value);
                    PnL1Value = pnl;
                    // The "d" format gives the short date pattern of the current culture.
                    PnL1Description = date.ToString("d");
                }
                else
                {
                    // A failed comparison blanks all three bindings, so no stale figure stays on
                    // screen.
                    PnL1Display = "";
                    PnL1Value = 0.0;
                    PnL1Description = "";
                }

                
            });
        }

        /// <summary>
        /// Stops every subscription; updates already queued on the main thread still run.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
