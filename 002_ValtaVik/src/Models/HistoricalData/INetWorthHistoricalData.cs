/*
 * Read-only reactive properties for net-worth history and the latest valuation, letting consumers
 * observe changes rather than poll.
 */
using System.Collections.Generic;
using Reactive.Bindings;

namespace ValtaVik.Models.HistoricalData
{
    public interface INetWorthHistoricalData
    {
        IReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>> HistoricalData { get; }
        IReadOnlyReactiveProperty<ValuationDetails> LatestValuation { get; }
    }
}
