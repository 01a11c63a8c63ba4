using SQLite;
using System;
using ValtaVik.Enums;

namespace ValtaVik.Database.Portfolio
{
    /// <summary>
    /// A dated quantity record for an asset, and the quantity is a running total, not a change.
    /// </summary>
    public class Valuation
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Identifier of the asset
        /// </summary>
        [Indexed]
        public int AssetId { get; set; }

        /// <summary>
        /// The date the quantity is valid until
        /// </summary>
        [Indexed]
        public DateTime Date { get; set; }

        /// <summary>
        /// The quantity represents all actions that have been taken or due to
        /// have been taken that has an effect on this asset. E.g. Bought 10
        /// </summary>
        public double Quantity { get; set; }

        /// <summary>
        /// Records what was done, such as a purchase, that produced this quantity.
        /// </summary>
        public ValuationActionEnum Action { get; set; }
    }
}
