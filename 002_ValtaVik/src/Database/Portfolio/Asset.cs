using SQLite;
using System;

namespace ValtaVik.Database.Portfolio
{
    /// <summary>
    /// A holding inside a portfolio, valued either from a manual currency or from a price looked up
    /// by AutoKey.
    /// </summary>
    public class Asset
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// To which portfolio this asset belongs
        /// </summary>
        [Indexed]
        public int PortfolioId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Whether or not this asset is a manual asset?
        /// </summary>
        public bool IsManual { get; set; }

        /// <summary>
        /// If manual, the currency that the quantity should be valued in
        /// </summary>
        public string ManualValuationCurrency { get; set; }

        /// <summary>
        /// If manual, how often would the next update be desired
        /// </summary>
        public int ManualDesiredUpdateDays { get; set; }

        /// <summary>
        /// If automatic, what is the key for which to get the price
        /// </summary>
        public string AutoKey { get; set; }

        /// <summary>
        /// Sort position within its portfolio, and GetAssetsAsync orders by it.
        /// </summary>
        public int Index { get; set; }

        public bool IsArchived { get; set; }
    }
}
