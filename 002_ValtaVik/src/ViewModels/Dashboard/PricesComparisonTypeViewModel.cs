/*
 * Describes one price-comparison choice with its display text, marking premium choices as locked
 * while the store service reports no premium subscription.
 */
using ValtaVik.Services.Store;

namespace ValtaVik.ViewModels.Dashboard
{
    public class PricesComparisonTypeViewModel
    {
        private readonly IStoreService _storeService;

        private readonly string _description;

        public PricesComparisonTypeViewModel(PricesComparisonType type, string description, bool isPremium, IStoreService storeService)
        {
            _storeService = storeService;

            ComparisonType = type;
            _description = description;
            IsPremium = isPremium;
        }

        public PricesComparisonType ComparisonType { get; }
        /// <summary>
        /// Both are recomputed on each read, so a locked choice shows the padlock suffix until the
        /// subscription becomes active.
        /// </summary>
        public string Description => IsLocked ? _description + " 🔒" : _description;
        public bool IsPremium { get; }
        public bool IsLocked => IsPremium && !_storeService.IsPremiumSubscription.Value;
    }
}
