/*
 * Declares an internal class whose only member is an empty parameterless constructor, so it holds
 * no state and does no work.
 */
using System.Collections.Concurrent;
using System.Reactive.Linq;
using Reactive.Bindings;
using ValtaVik.Database.Prices;
using ValtaVik.Services.Logging;
using ValtaVik.Utilities.Extensions;

namespace ValtaVik.Services.MarketDataService
{
    class AssetPricesCache
    {
        public AssetPricesCache()
        {
        }
    }
}
