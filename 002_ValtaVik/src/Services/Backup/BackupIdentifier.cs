/*
 * Immutable summary of a backup: when it was made, how many portfolios and assets it holds, and
 * its file path, which may be null.
 */
using System;

namespace ValtaVik.Services.Backup
{
	public class BackupIdentifier
	{
		public BackupIdentifier(DateTime creationTimeUtc, int portfolioCount, int assetCount, string filePath)
		{
			CreationTimeUtc = creationTimeUtc;
			PortfolioCount = portfolioCount;
			AssetCount = assetCount;
			FilePath = filePath;
		}

		public DateTime CreationTimeUtc { get; }
		public int PortfolioCount { get; }
		public int AssetCount { get; }
		public string FilePath { get; }
	}
}
