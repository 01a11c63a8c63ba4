using System;
using System.Threading.Tasks;
using Prism.Ioc;
using ValtaVik.Models;

namespace ValtaVik.Tests
{
    /// <summary>
    /// Portfolios and assets saved through the app's own models, as its pages save them.
    /// </summary>
    public static class TestData
    {
        public static Task<PortfolioModel> PortfolioAsync(TestApp app, string name, string currency) => TestApp.OnMainAsync(async () =>
        {
            var portfolio = app.App.Container.Resolve<IPortfolioRepository>().CreateEmptyPortfolio();
            portfolio.Name.Value = name;
            portfolio.Currency.Value = currency;
            await portfolio.Save(true);
            return portfolio;
        });

        /// <summary>A manual asset worth the value today, and worth the earlier value from the given days ago.</summary>
        public static Task<AssetModel> ManualAssetAsync(PortfolioModel portfolio, string name, double value, double? earlierValue = null, int daysAgo = 3) => TestApp.OnMainAsync(async () =>
        {
            var asset = NewAsset(portfolio, name, portfolio.Currency.Value);
            asset.IsManual.Value = true;
            asset.Quantity.Value = value;
            await asset.Save(true);
            if (earlierValue.HasValue)
            {
                var earlier = asset.CreateEmptyValuation();
                earlier.Date = DateTime.Today.AddDays(-daysAgo);
                earlier.Quantity = earlierValue.Value;
                await earlier.Save();
            }

            return asset;
        });

        /// <summary>A stock or crypto asset priced by the stand-in server, e.g. "NASDAQ:AAPL".</summary>
        public static Task<AssetModel> TradedAssetAsync(PortfolioModel portfolio, string name, string code, string currency, double quantity) => TestApp.OnMainAsync(async () =>
        {
            var asset = NewAsset(portfolio, name, currency);
            asset.AutoKey.Value = code;
            asset.Quantity.Value = quantity;
            await asset.Save(true);
            return asset;
        });

        static AssetModel NewAsset(PortfolioModel portfolio, string name, string currency)
        {
            var asset = portfolio.CreateEmptyAsset();
            asset.Name.Value = name;
            asset.Currency.Value = currency;
            return asset;
        }
    }
}
