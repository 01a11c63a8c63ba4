/*
 * Async contract for portfolio storage in three levels: portfolios, their assets looked up by
 * portfolio id, and each asset's valuations looked up by asset id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValtaVik.Database.Portfolio
{
    public interface IPortfolioDatabase
    {
        Task<IReadOnlyList<Portfolio>> GetPortfoliosAsync();
        Task<Portfolio> GetPortfolioAsync(int portfolioId);
        Task<int> SavePortfolioAsync(Portfolio portfolio);
        Task<int> DeletePortfolioAsync(Portfolio portfolio);
        
        Task<IReadOnlyList<Asset>> GetAssetsAsync(int portfolioId);
        Task<Asset> GetAssetAsync(int assetId);
        Task<int> SaveAssetAsync(Asset asset);
        Task<int> DeleteAssetAsync(Asset asset);
        
        /// <summary>
        /// Both valuation queries take an asset id and a count that limits how many records are
        /// returned.
        /// </summary>
        Task<IReadOnlyList<Valuation>> GetValuationsAsync(int assetId, int count);
        Task<IReadOnlyList<Valuation>> GetValuationsUntilTodayAsync(int assetId, int count);
        Task<Valuation> GetLastValuationForDayAsync(int assetId, DateTime date);
        Task<int> SaveValuationAsync(Valuation valuation);
        Task<int> DeleteValuationAsync(Valuation valuation);
        /// <summary>
        /// Removes all of one asset's valuations in one call, whereas DeleteValuationAsync takes a
        /// single record.
        /// </summary>
        Task DeleteAssetValuationsAsync(int assetId);
    }
}
