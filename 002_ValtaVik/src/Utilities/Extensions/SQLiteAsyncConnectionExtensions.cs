using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace ValtaVik.Utilities.Extensions
{
    public static class SQLiteAsyncConnectionExtensions
    {
        /// <summary>
        /// Inserts or replaces every row in one transaction, so either all rows are written or none.
        /// </summary>
        public static Task InsertOrReplaceAll<T>(this SQLiteAsyncConnection connection, List<T> rows)
        {
            return connection.RunInTransactionAsync(transaction =>
            {
                foreach (var row in rows)
                    transaction.InsertOrReplace(row);
            });
        }
    }
}
