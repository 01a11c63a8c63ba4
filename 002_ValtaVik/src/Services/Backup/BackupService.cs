/*
 * Manages backup files in a Backups folder under local application data, which the constructor
 * creates if it is missing. Backups are named from their UTC creation time in sortable form.
 * Listing reads every file in the folder through the data portability service, and creating and
 * restoring delegate to that service. Importing stores uploaded bytes under a name that does not
 * clash with existing files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ValtaVik.Services.MarketDataService;

namespace ValtaVik.Services.Backup
{
	public class BackupService : IBackupService
	{
		private const string BackupDirName = "Backups";

		private readonly IDataPortabilityService _dataPortabilityService;
		private readonly IMarketDataWebService _marketDataWebService;
		private readonly string _backupDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BackupDirName);

		public event BackupRemoved BackupRemoved;

		public BackupService(IDataPortabilityService dataPortabilityService, IMarketDataWebService marketDataWebService)
		{
			_dataPortabilityService = dataPortabilityService;
			_marketDataWebService = marketDataWebService;

			if (!Directory.Exists(_backupDir))
				Directory.CreateDirectory(_backupDir);
		}

		public IEnumerable<BackupIdentifier> GetAvailableBackups()
		{
			var backups = new List<BackupIdentifier>();
			var backupFiles = Directory.EnumerateFiles(_backupDir);
			foreach (var backupFile in backupFiles)
			{
				var backup = _dataPortabilityService.GetBackupIdentifierFromPath(backupFile);
				backups.Add(backup);
			}

			// Newest backups come first.
			return backups.OrderByDescending(x => x.CreationTimeUtc);
		}

		public async Task<BackupIdentifier> CreateBackup()
		{
			var utcNow = DateTime.UtcNow;
			// The s format has second precision, so two backups made in the same second get the
			// same name.
			var fileName = $"{utcNow:s}.xml";
			var fullPath = Path.Combine(_backupDir, fileName);
			return await _dataPortabilityService.ExportToFile(fullPath);
		}

		public async Task RestoreBackup(BackupIdentifier backupIdentifier, bool merge)
		{
			try
			{
				// It looks like the parallel requests to IEX API cause the Currency property returned in the Quote object (backup.Currency)
				// to be assigned to Cash pseudo asset. This could be not an issue in the final version since we've changed the logic of
				// negative cash handling, but keeping the hack anyway.
				_marketDataWebService.SuspendRequests();

				await _dataPortabilityService.ImportFromFile(backupIdentifier.FilePath, merge);
			}
			finally
			{
				// This runs in finally, so requests resume even when the import throws.
				_marketDataWebService.ResumeRequests();
			}
		}

		public BackupIdentifier ImportBackup(byte[] content)
		{
			// Implicitly validates uploaded content
			var backupIdentifier = _dataPortabilityService.GetBackupIdentifierFromContent(content);

			var fileName = $"{backupIdentifier.CreationTimeUtc:s}.xml";
			var fullPath = Path.Combine(_backupDir, fileName);
			var attempt = 1;
			// A counter is appended until the name is free. If the base name and _1 both exist,
			// the loop stops at _2.
			while (File.Exists(fullPath))
			{
				fileName = $"{backupIdentifier.CreationTimeUtc:s}_{attempt}.xml";
				fullPath = Path.Combine(_backupDir, fileName);
				attempt++;
			}

			File.WriteAllBytes(fullPath, content);
			// A new identifier is returned because the one read from the content carries no path.
			return new BackupIdentifier(backupIdentifier.CreationTimeUtc, backupIdentifier.PortfolioCount, backupIdentifier.AssetCount, fullPath);
		}

		public void DeleteBackup(BackupIdentifier backupIdentifier)
		{
			File.Delete(backupIdentifier.FilePath);
			// Subscribers hear of the removal only after File.Delete returns.
			BackupRemoved?.Invoke(backupIdentifier);
		}
	}
}
