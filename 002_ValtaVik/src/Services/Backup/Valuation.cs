/*
 * Serializable backup record of an asset quantity on one date.
 */
using System;

namespace ValtaVik.Services.Backup
{
	[Serializable]
	public class Valuation
	{
		public DateTime Date { get; set; }
		public double Quantity { get; set; }
	}
}
