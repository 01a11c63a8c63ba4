/*
 * Supplies one portfolio's chart data to AggregatingHistoricalData: the portfolio name, plus one
 * series per asset taken from that asset's portfolio-currency history.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValtaVik.Services.Logging;
using ValtaVik.ViewModels.Charts;

namespace ValtaVik.Models.HistoricalData
{
    public class PortfolioChartHistoricalData : AggregatingHistoricalData
    {
        private static readonly ILog Log = new Log<PortfolioChartHistoricalData>();
        private readonly PortfolioModel _portfolioModel;
        
        public PortfolioChartHistoricalData(PortfolioModel portfolioModel)
        {
            _portfolioModel = portfolioModel;
        }

        /// <summary>
        /// When the name is missing the property logs an error and shows a placeholder text
        /// instead.
        /// </summary>
        protected override string Name
        {
            get
            {
                var name = _portfolioModel?.Name?.Value;

                if (name == null)
                {
                    Log.Error("Why is portfolio name null?");
                    return "Loading portfolio";
                }
                return name;
            }
        }

        /// <summary>
        /// Returns null rather than a partial list when the asset list is missing or any one asset
        /// has no data yet. An asset's series is null until its history has first been published. A
        /// portfolio with no assets gives an empty list.
        /// </summary>
        protected override async Task<List<AssetValuations>> GetComponents()
        {
            if (_portfolioModel?.Assets?.Value == null)
            {
                Log.Info("Portfolio Assets are null, expected?");
                return null;
            }

            var result = new List<AssetValuations>();

            foreach (var asset in _portfolioModel.Assets.Value)
            {
                var assetValuations = asset.HistoricalData.AssetValuationInPortfolioCurrency.Value;

                if (assetValuations == null || assetValuations.Count == 0)
                {
                    return null;
                }

                var assetValuation = new AssetValuations(asset.Name.Value, assetValuations);

                result.Add(assetValuation);
            }

            return result;
        }
    }
}
