/*
 * Serializable copy of one asset's fields and its valuation history, as written to and read from
 * backup files.
 */
using System;

namespace ValtaVik.Services.Backup
{
	[Serializable]
	public class Asset
	{
		public string Name { get; set; }
		public bool IsManual { get; set; }
		public string AutoKey { get; set; }
		public string Currency { get; set; }
		public bool IsArchived { get; set; }
		public string Description { get; set; }
		public Valuation[] Valuations { get; set; }
	}
}
