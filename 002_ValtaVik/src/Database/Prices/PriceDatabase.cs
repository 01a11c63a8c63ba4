/*
 * Caches price points per asset code and date in a SQLite table created when the constructor runs.
 * Reads take a code and an inclusive date range and return results in date order. Writes go
 * through a batch insert-or-replace whose failures are logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ValtaVik.Services.Logging;
using ValtaVik.Utilities.Extensions;

namespace ValtaVik.Database.Prices
{
    internal class PriceDatabase : IPriceDatabase
    {
        private static ILog Log = new Log<PriceDatabase>();
        private readonly SQLite.SQLiteAsyncConnection _database;

        public PriceDatabase(string dbPath)
        {
            _database = new SQLite.SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);
            _database.CreateTableAsync<PricePoint>().Wait();
        }

        public async Task<List<PricePoint>> GetPrices(string assetCode, DateTime fromDate, DateTime toDate)
        {
            // Both bounds are inclusive and compared with the exact stored time. A point stamped
            // 10:00 on the last day is left out when toDate is that day's midnight.
            return await _database.Table<PricePoint>().OrderBy(x => x.Date).Where(x => x.AssetCode == assetCode && x.Date <= toDate && x.Date >= fromDate).ToListAsync();
        }

        public async Task<bool> SavePricePoints(List<PricePoint> pricePoints)
        {
            try
            {
                await _database.InsertOrReplaceAll(pricePoints);
            }
            catch (Exception ex)
            {
                Log.Error("Error saving price points", ex);
                return false;
            }
            return true;
        }

        public async Task ClearAllPrices()
        {
            // Unlike SavePricePoints, this does not catch errors, so they reach the caller.
            await _database.DeleteAllAsync<PricePoint>();
        }

        /// <summary>
        /// Counts rows per asset code and gives one "code: count" line for each. Three rows of A
        /// and one of B give "A: 3" and "B: 1", and an empty table gives an empty string.
        /// </summary>
        public async Task<string> GetStats()
        {
            var list = await _database.Table<PricePoint>().ToListAsync();
            var statsPerAssetCode = new Dictionary<string, int>();
            foreach (var item in list)
            {
                if (statsPerAssetCode.TryGetValue(item.AssetCode, out var count))
                {
                    statsPerAssetCode[item.AssetCode] = count + 1;
                }
                else
                {
                    statsPerAssetCode[item.AssetCode] = 1;
                }
            }
            var sb = new StringBuilder();
            foreach (var item in statsPerAssetCode)
            {
                sb.AppendLine($"{item.Key}: {item.Value}");
            }
            return sb.ToString();
        }
    }
}
