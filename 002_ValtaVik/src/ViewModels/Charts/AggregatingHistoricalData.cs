/*
 * Combines several time series of asset valuations into one summed series plus a per-asset split
 * for today, and publishes both through read-only reactive properties. Subclasses supply the
 * series through GetComponents and a Name used in logging. Refresh pulls the series, aggregates
 * them off the calling thread, and pushes the results into private subjects that back the public
 * properties. A shared counter lets only the most recent Refresh publish, so overlapping refreshes
 * do not overwrite newer data with older.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Reactive.Bindings;
using ValtaVik.Models.HistoricalData;
using ValtaVik.Services.Logging;

namespace ValtaVik.ViewModels.Charts
{
    public abstract class AggregatingHistoricalData
    {
        private static readonly ILog Log = new Log<AggregatingHistoricalData>();
        private int _updateId;

        /// <summary>
        /// Field initializers run before this body, so the subjects declared at the end of the
        /// class already exist when they are wrapped here.
        /// </summary>
        protected AggregatingHistoricalData()
        {
            HistoricalData = new ReadOnlyReactiveProperty
                <IReadOnlyList<AssetValuation>>(_aggregatedHistoricalData);
            HistoricalDataAllocation = new ReadOnlyReactiveProperty
                <IReadOnlyList<AssetAllocation>>(_aggregatedAllocation);
            IsLoading = new ReadOnlyReactiveProperty<bool>(_isLoading);
        }

        public IReadOnlyReactiveProperty<bool> IsLoading { get; }
        public IReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>> HistoricalData { get; }
        public IReadOnlyReactiveProperty<IReadOnlyList<AssetAllocation>> HistoricalDataAllocation { get; }

        /// <summary>
        /// Being async void, this cannot be awaited by callers, and they do not receive exceptions
        /// from GetComponents or the aggregation.
        /// </summary>
        public async void Refresh()
        {
            _isLoading.OnNext(true);
            var updateId = Interlocked.Increment(ref _updateId);
            var assetValuations = await GetComponents();
            // A null list or any null entry ends this refresh without publishing anything.
            if (assetValuations == null || assetValuations.Count(x => x == null) > 0)
            {
                return;
            }

            var (list, allocation) =
                await Task.Run(() => AggregateValuations(assetValuations));
            // If another Refresh started while this one was awaiting, the counter has moved on and
            // this result is discarded. For example, if calls 1 and 2 overlap and call 1 finishes
            // last, it sees 2 and returns, so only call 2 publishes.
            if (_updateId != updateId)
            {
                return;
            }

            Log.Debug($"Ticking last update ({updateId}) for {Name}");
            _isLoading.OnNext(false);
            _aggregatedHistoricalData.OnNext(list);
            _aggregatedAllocation.OnNext(allocation);
        }

        private (IReadOnlyList<AssetValuation>, IReadOnlyList<AssetAllocation>)
            AggregateValuations(List<AssetValuations> components)
        {
            // Maps each date to its running sum and to the number of component entries that
            // contributed to it.
            var valuationDictionary = new Dictionary<DateTime, InProgressValuation>();
            var allocation = new List<AssetAllocation>();
            for (int valuationsIndex = 0;
                valuationsIndex < components.Count;
                valuationsIndex++)
            {
                var component = components[valuationsIndex];
                var valuationCount = components[valuationsIndex].Valuations.Count;
                for (int valuationIndex = 0;
                    valuationIndex < valuationCount;
                    valuationIndex++)
                {
                    var date = component.Valuations[valuationIndex].Date;
                    if (valuationDictionary.TryGetValue(date, out var value))
                    {
                        value.AddAmount(component.Valuations[valuationIndex].Value);
                    }
                    else
                    {
                        var valuationValue = new InProgressValuation();
                        valuationValue.AddAmount(component.Valuations[valuationIndex].Value);
                        valuationDictionary[date] = valuationValue;
                    }

                    // Only entries dated exactly today's local date feed the allocation, giving
                    // one entry per component valuation on that date.
                    if (date == DateTime.Now.Date)
                    {
                        var allocationValue =
                            new AssetAllocation(component.Name,
                                component.Valuations[valuationIndex].Value);
                        allocation.Add(allocationValue);
                    }
                }
            }

            var list = new List<AssetValuation>();

            // Dates are walked in ascending order, and a date is kept only if at least as many
            // entries contributed as on any earlier date. For example, counts of 1, 2, 1 and 2
            // over four days keep days 1, 2 and 4 and drop day 3.
            var orderedValuationKeys = valuationDictionary.OrderBy(x => x.Key).ToList();
            var topNumberOfComponents = 0;
            for (int i = 0; i < valuationDictionary.Count; i++)
            {
                //Get highest number of components and seed with a value
                if (orderedValuationKeys[i].Value.Components >= topNumberOfComponents)
                {
                    topNumberOfComponents = orderedValuationKeys[i].Value.Components;
                    list.Add(new AssetValuation(orderedValuationKeys[i].Key,
                        orderedValuationKeys[i].Value.CurrentValue));
                }
            }

            return (list, allocation);
        }

        /// <summary>
        /// Per-date accumulator: each AddAmount call adds one to the count and adds the amount to
        /// the sum.
        /// </summary>
        private class InProgressValuation
        {
            private int _addedComponents;
            private double _value;

            public int Components => _addedComponents;
            public double CurrentValue => _value;

            public void AddAmount(double amount)
            {
                _addedComponents++;
                _value += amount;
            }
        }

        protected abstract string Name { get; }
        protected abstract Task<List<AssetValuations>> GetComponents();

        private readonly Subject<IReadOnlyList<AssetValuation>>
            _aggregatedHistoricalData =
                new Subject<IReadOnlyList<AssetValuation>>();

        private readonly Subject<IReadOnlyList<AssetAllocation>> _aggregatedAllocation =
            new Subject<IReadOnlyList<AssetAllocation>>();

        private readonly Subject<bool> _isLoading = new Subject<bool>();
    }
}
