/*
 * Product id strings for the monthly and yearly premium subscriptions.
 */
namespace SolroTor.Shared
{
    public static class Subscriptions
    {
        public const string PREMIUM_MONTHLY_PRODUCT_ID = "premium_monthly";
        public const string PREMIUM_YEARLY_PRODUCT_ID = "premium_yearly";
    }
}
