using SQLite;
using System;

namespace ValtaVik.Database.Portfolio
{
    /// <summary>
    /// Index gives the display order, and Currency is the currency the portfolio is shown in.
    /// </summary>
    public class Portfolio
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Currency { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// Asset total won't be updated along with the rest of the portfolios and asset
        /// </summary>
        public bool HideFromTotal { get; set; }

        public int ShowNameOrTickers { get; set; }
    }
}
