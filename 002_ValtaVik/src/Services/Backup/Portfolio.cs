/*
 * Serializable portfolio copy for backups; ShowNameOrTickers holds the enum setting as an int.
 */
using System;

namespace ValtaVik.Services.Backup
{
	[Serializable]
	public class Portfolio
	{
		public string Currency { get; set; }
		public string Name { get; set; }
		public bool ExcludeFromTotal { get; set; }
		public int ShowNameOrTickers { get; set; }
		public Asset[] Assets { get; set; }
	}
}
