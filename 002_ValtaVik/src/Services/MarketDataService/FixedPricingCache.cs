/*
 * Serves one constant price through the IPricingCache interface, with no database or network
 * access. The live price is a reactive property seeded with a point dated today and replayed to
 * each new subscriber. Refresh moves that point to today's date once the day has changed.
 * GetPrices builds one point per day for the requested range, and RetryFailed completes at once
 * because nothing can fail.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Reactive.Bindings;
using ValtaVik.Utilities.Extensions;

namespace ValtaVik.Services.MarketDataService
{
    public class FixedPricingCache : IPricingCache
    {
        private readonly double _price;
        private readonly ReactiveProperty<PricePoint> _latestPrice = new ReactiveProperty<PricePoint>();

        public FixedPricingCache(double price)
        {
            _price = price;
            _latestPrice.Value = new PricePoint(price, DateTime.Today, DateTime.Today);
            LatestPrice = new ReadOnlyReactiveProperty<PricePoint>(_latestPrice, _latestPrice.Value,
                ReactivePropertyMode.RaiseLatestValueOnSubscribe);
        }


        public Task<List<PricePoint>> GetPrices(DateTime @from, DateTime to)
        {
            var result = new List<PricePoint>();
            // Steps one day at a time while from <= to, so both ends are included: day 1 to day 3
            // gives three points, and a start later than the end gives an empty list.
            for (; from <= to; from = from.AddDays(1))
            {
                result.Add(new PricePoint(_price, from, from));
            }

            return Task.FromResult(result);
        }

        public IReadOnlyReactiveProperty<PricePoint> LatestPrice { get; }


        public Task Refresh()
        {
            // A new point is published only when the stored date is before today, so repeated
            // calls on the same day raise no change.
            if (_latestPrice.Value.Date < DateTime.Today)
            {
                _latestPrice.Value = new PricePoint(_price, DateTime.Today, DateTime.Today);
            }

            return Task.CompletedTask;
        }

        public Task RetryFailed() => Task.CompletedTask;
    }
}
