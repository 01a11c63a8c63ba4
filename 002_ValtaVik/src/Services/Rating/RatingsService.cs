/*
 * Decides when to offer an in-app store review. The constructor checks settings once and
 * subscribes to net-worth history combined with the latest valuation only when no feedback is
 * recorded, there have been at least eight session starts, and more than fifteen days have passed
 * since first install. Each tick compares the latest valuation with the second-to-last history
 * point. When net worth has risen, it sets ShowRating to true and disposes the subscription.
 * RequestReview calls the store review plugin and logs failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using Plugin.StoreReview;
using Prism.Navigation;
using Reactive.Bindings;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ValtaVik.Services.Logging;
using ValtaVik.Models;
using ValtaVik.Models.HistoricalData;
using ValtaVik.Utilities.Extensions;
using ValtaVik.Utilities.Extensions.ReactiveProperty;
using Unity;

namespace ValtaVik.Services.Rating
{
    public class RatingsService : IRatingsService
    {
        private static readonly ILog Log = new Log<RatingsService>();

        private readonly IPortfolioRepository _portfolioRepository;
        private IDisposable _historicalPricesSubscription;
        private readonly ReactiveProperty<bool> _showRating = new ReactiveProperty<bool>();
        public IReadOnlyReactiveProperty<bool> ShowRating { get; }

        public RatingsService(IPortfolioRepository portfolioRepository, ISettings settings)
        {
            _portfolioRepository = portfolioRepository;
            ShowRating = _showRating.ToThreadSafeReadOnlyReactiveProperty();
            if (settings.Feedback == null && (settings.LifetimeSessionStarts >= 8))
            {
                // A null install time makes timeInstalled null, and the lifted comparison below is
                // then false, so no subscription is made.
                var timeInstalled = settings.FirstInstallationTime == null? null :  DateTime.UtcNow - settings.FirstInstallationTime;
                var minimumTimeInstalled = TimeSpan.FromDays(15);

                if (timeInstalled > minimumTimeInstalled)
                {
                    // This is the only place the subscription is assigned, so when the checks
                    // fail, ShowRating stays false for this instance.
                    _historicalPricesSubscription = portfolioRepository.NetWorthHistoricalData.HistoricalData
                        .CombineLatest(portfolioRepository.NetWorthHistoricalData.LatestValuation,
                            (data, valuation) => (data, valuation))
                        .Subscribe(OnHistoricalDataTick);
                }
            }
        }

        public async Task RequestReview()
        {
            try
            {
                if (!CrossStoreReview.IsSupported)
                {
                    return;
                }

                await CrossStoreReview.Current.RequestReview(false);
            }
            catch (Exception ex)
            {
                // Plugin errors are logged and swallowed, so callers never see an exception.
                Log.Error("Error asking for review", ex, nameof(RequestReview));
            }
        }

        private void OnHistoricalDataTick((IReadOnlyList<AssetValuation> data, ValuationDetails valuation) obj)
        {
            try
            {
                // At least two history points are needed because the comparison reads the
                // second-to-last one.
                if (obj.data == null || obj.data.Count < 2 || obj.valuation == null)
                {
                    return;
                }
            
                // Index Count - 2 skips the last point. With 5 points it reads index 3.
                var previousValuation = obj.data[obj.data.Count - 2];
                if (previousValuation == null)
                {
                    Log.Info("Didn't find valuation for yesterday", nameof(OnHistoricalDataTick));
                    return;
                }

                
                Log.Info(
                    $"Valuation for two days ago: {previousValuation.Value} on {previousValuation.Date}, valuation today: {obj.valuation.Amount} on {obj.valuation.Date}", nameof(OnHistoricalDataTick));

                if (obj.valuation.Amount > previousValuation.Value)
                {
                    _showRating.Value = true;
                    // Disposing stops further ticks, so ShowRating is set at most once per
                    // subscription. The ?. covers a tick that arrives before Subscribe has
                    // returned and assigned the field.
                    _historicalPricesSubscription?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception processing historical data tick", ex, nameof(OnHistoricalDataTick));
            }
        }
    }
}
