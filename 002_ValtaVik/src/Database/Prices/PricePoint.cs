/*
 * One stored price of one asset code on one date, with a separate AsOfDate timestamp.
 */
using SQLite;
using System;

namespace ValtaVik.Database.Prices
{
    public class PricePoint
    {
        public PricePoint()
        {
        }

        public PricePoint(string assetCode, DateTime date, double price, DateTime asOfDate)
        {
            AssetCode = assetCode;
            Date = date;
            Price = price;
            AsOfDate = asOfDate;
        }

        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        /// <summary>
        /// AssetCode and Date together form the unique AssetCodeDate index, so the table holds at
        /// most one price per code and date.
        /// </summary>
        [Indexed(Name = "AssetCodeDate", Order = 1, Unique = true)]
        public string AssetCode { get; set; }
        [Indexed(Name = "AssetCodeDate", Order = 2, Unique = true)]
        public DateTime Date { get; set; }
        public DateTime AsOfDate { get; set; }
        public double Price { get; set; }
    }
}
