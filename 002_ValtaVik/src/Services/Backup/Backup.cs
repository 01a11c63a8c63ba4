using System;

namespace ValtaVik.Services.Backup
{
	// This is a copy of the model classes (Portfolio, Asset, Valuation) that doesn't depend on the DB entity class
	[Serializable]
	public class Backup
	{
		public Portfolio[] Portfolios { get; set; }
		/// <summary>
		/// Read back as the backup's creation time and used to name imported backup files.
		/// </summary>
		public DateTime CreationTimeUtc { get; set; }
	}
}
