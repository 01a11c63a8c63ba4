/*
 * A stored subscription cache entry whose only column is the OrderId primary key.
 */
using SQLite;

namespace ValtaVik.Database.Application
{
    public class SubscriptionCache
    {
        public SubscriptionCache()
        {
        }

        public SubscriptionCache(string orderId, bool isExpired)
        {
            OrderId = orderId;
        }

        [PrimaryKey] public string OrderId { get; set; }
    }
}
