/*
 * Stores portfolios, their assets and each asset's dated quantity valuations in one SQLite file,
 * opened in the constructor, which blocks until the three tables exist. Assets point to their
 * portfolio by PortfolioId and valuations to their asset by AssetId. Save methods insert when Id
 * is 0 and update otherwise. Valuation queries return the newest dates first.
 */
using SQLite;
using SolroTor.Shared.Extensions;
using ValtaVik.Enums;
using ValtaVik.Services.Logging;
using ValtaVik.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValtaVik.Database.Portfolio
{
	internal class PortfolioDatabase : IPortfolioDatabase
	{
		private readonly SQLiteAsyncConnection _database;

		public PortfolioDatabase(string dbPath)
		{
			// The second argument is storeDateTimeAsTicks, so Date values compare as tick counts
			// in the queries below.
			_database = new SQLiteAsyncConnection(dbPath, true);
			this._database.CreateTableAsync<Portfolio>().Wait();
			this._database.CreateTableAsync<Asset>().Wait();
			this._database.CreateTableAsync<Valuation>().Wait();
		}

		public Task<IReadOnlyList<Portfolio>> GetPortfoliosAsync()
		{
			return _database.Table<Portfolio>().ToListAsync().Select(x => (IReadOnlyList<Portfolio>)x);
		}

		public Task<Portfolio> GetPortfolioAsync(int portfolioId)
		{
			return _database.Table<Portfolio>().Where(x => x.Id == portfolioId).OrderBy(x => x.Index).FirstOrDefaultAsync();
		}

		public Task<int> SavePortfolioAsync(Portfolio portfolio)
		{
			// Id 0 means the row was never inserted, because auto-increment ids start at 1.
			if (portfolio.Id != 0)
			{
				return _database.UpdateAsync(portfolio);
			}
			else
			{
				return _database.InsertAsync(portfolio);
			}
		}

		public Task<int> DeletePortfolioAsync(Portfolio portfolio)
		{
			return _database.DeleteAsync(portfolio);
		}

		public Task<IReadOnlyList<Asset>> GetAssetsAsync(int portfolioId)
		{
			return _database.Table<Asset>().Where(i => i.PortfolioId == portfolioId).OrderBy(x => x.Index).ToListAsync().Select(x => (IReadOnlyList<Asset>)x);
		}

		public Task<Asset> GetAssetAsync(int assetId)
		{
			return _database.Table<Asset>().Where(x => x.Id == assetId).FirstOrDefaultAsync();
		}

		public Task<int> SaveAssetAsync(Asset asset)
		{
			if (asset.Id != 0)
			{
				return _database.UpdateAsync(asset);
			}
			else
			{
				return _database.InsertAsync(asset);
			}
		}

		public Task<int> DeleteAssetAsync(Asset asset)
		{
			return _database.DeleteAsync(asset);
		}

		/// <summary>
		/// Take(count) keeps only the most recent valuations. For example, count 3 over five stored
		/// dates gives the three latest.
		/// </summary>
		public async Task<IReadOnlyList<Valuation>> GetValuationsAsync(int assetId, int count)
		{
			return await _database.Table<Valuation>().Where(x => x.AssetId == assetId)
				.OrderByDescending(x => x.Date)
				.Take(count)
				.ToListAsync().ConfigureAwait(false);
		}

		public async Task<IReadOnlyList<Valuation>> GetValuationsUntilTodayAsync(int assetId, int count)
		{
			var today = DateTime.Today;
			// today is local midnight, so a valuation stamped later today is left out, as is any
			// future-dated one.
			return await _database.Table<Valuation>().Where(x => x.AssetId == assetId && x.Date <= today)
				.OrderByDescending(x => x.Date)
				.Take(count)
				.ToListAsync().ConfigureAwait(false);
		}

		public Task<Valuation> GetLastValuationForDayAsync(int assetId, DateTime date)
		{
			// date.Date drops the time of day, so this returns the newest valuation at or before
			// midnight of that day, or null if there is none.
			return _database.Table<Valuation>().OrderByDescending(x => x.Date)
				.Where(x => x.AssetId == assetId && x.Date <= date.Date)
				.Take(1).FirstOrDefaultAsync();
		}

		public async Task<int> SaveValuationAsync(Valuation valuation)
		{
			if (valuation.Id != 0)
			{
				return await _database.UpdateAsync(valuation);
			}
			else
			{
				// Removes any valuation already stored for this asset at exactly this Date. The
				// new insert then replaces it instead of adding a second row for the same moment.
				await _database.Table<Valuation>().DeleteAsync(x => x.AssetId == valuation.AssetId && x.Date == valuation.Date);
				return await _database.InsertAsync(valuation);
			}
		}

		public Task<int> DeleteValuationAsync(Valuation valuation)
		{
			return _database.Table<Valuation>().DeleteAsync(x => x.Id == valuation.Id);
		}

		public Task DeleteAssetValuationsAsync(int assetId)
		{
			return _database.Table<Valuation>().DeleteAsync(x => x.AssetId == assetId);
		}
	}
}
