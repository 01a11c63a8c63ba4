/*
 * Converts the stored portfolios into an XML backup file and back. Export maps each portfolio's
 * assets and valuations concurrently into the plain Backup classes and serializes the result.
 * Import deserializes a file and recreates portfolios, then their assets, then their valuations,
 * saving each one before creating its children. The identifier methods read a backup only to count
 * its portfolios and assets, from either a file path or raw bytes.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using ValtaVik.Models;

namespace ValtaVik.Services.Backup
{
	public class BackupSerializer : IDataPortabilityService
	{
		private readonly IPortfolioRepository _portfolioRepository;
		private readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(Backup));

		public BackupSerializer(IPortfolioRepository portfolioRepository)
		{
			_portfolioRepository = portfolioRepository;
		}

		public async Task<BackupIdentifier> ExportToFile(string filePath)
		{
			// Each portfolio is mapped by its own async task, and Task.WhenAll returns the results
			// in the repository's order.
			var portfolios = await Task.WhenAll(_portfolioRepository.GetPortfolios().Select(PortfolioFromPortfolioModel).ToArray());
			var backup = new Backup { CreationTimeUtc = System.DateTime.UtcNow, Portfolios = portfolios };

			var backupSerializer = new XmlSerializer(typeof(Backup));
			// Create truncates an existing file, so a backup made within the same second as the
			// last one, and given its timestamped name, leaves no trailing bytes of it.
			using (var outputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
			using (var writer = XmlWriter.Create(outputStream))
			{
				backupSerializer.Serialize(writer, backup);
			}

			return GetBackupIdentifierFromBackup(backup, filePath);
		}

		public async Task ImportFromFile(string filePath, bool merge)
		{
			// Without merge, every existing portfolio is deleted first so the restored set
			// replaces them.
			if (!merge)
			{
				// ToList fixes the list before the deletes start.
				var portfolios = _portfolioRepository.GetPortfolios().ToList();
				foreach (var portfolio in portfolios)
				{
					await portfolio.Delete();
				}
			}

			// New portfolios get indexes after those already present. With three left, restored
			// ones get 3, 4, 5 and onward.
			var index = _portfolioRepository.GetPortfolios().Count();

			var backup = GetBackup(filePath);
			foreach (var backupPortfolio in backup.Portfolios)
			{
				var portfolio = _portfolioRepository.CreateEmptyPortfolio();
				portfolio.Name.Value = backupPortfolio.Name;
				portfolio.Currency.Value = backupPortfolio.Currency;
				portfolio.Index.Value = index++;
				portfolio.ExcludeFromTotal.Value = backupPortfolio.ExcludeFromTotal;
				// The stored int is cast back to the enum it was written from in
				// PortfolioFromPortfolioModel.
				portfolio.ShowNameOrTickers.Value = (Models.Settings.ShowNameOrTickers)backupPortfolio.ShowNameOrTickers;
				await portfolio.Save(fireUpdateNotifications: true);

				foreach (var backupAsset in backupPortfolio.Assets)
				{
					var asset = portfolio.CreateEmptyAsset();
					asset.Currency.Value = backupAsset.Currency;
					asset.Name.Value = backupAsset.Name;
					asset.IsManual.Value = backupAsset.IsManual;
					asset.AutoKey.Value = backupAsset.AutoKey;
					asset.IsArchived.Value = backupAsset.IsArchived;
					asset.Description.Value = backupAsset.Description;
					await asset.Save(updateTodayValuation: false);

					foreach (var backupValuation in backupAsset.Valuations)
					{
						var valuation = asset.CreateEmptyValuation();
						valuation.Date = backupValuation.Date;
						valuation.Quantity = backupValuation.Quantity;
						await valuation.Save();
					}
				}
			}
		}

		public BackupIdentifier GetBackupIdentifierFromPath(string filePath)
		{
			var backup = GetBackup(filePath);
			return GetBackupIdentifierFromBackup(backup, filePath);
		}

		public BackupIdentifier GetBackupIdentifierFromContent(byte[] content)
		{
			// These reader settings apply only to uploaded content, while GetBackup reads files
			// with default settings.
			var settings = new XmlReaderSettings
			{
				IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true,
                CheckCharacters = false
			};
			using (var inputStream = new MemoryStream(content))
			using (var reader = XmlReader.Create(inputStream, settings))
			{
				var backup = (Backup)_xmlSerializer.Deserialize(reader);
				// Uploaded bytes have no file path yet, so the identifier's FilePath is null.
				return GetBackupIdentifierFromBackup(backup, null);
			}
		}

		/// <summary>
		/// Opens the file read-only and returns the whole deserialized backup. It is used by
		/// ImportFromFile and GetBackupIdentifierFromPath.
		/// </summary>
		public Backup GetBackup(string filePath)
		{
			using (var inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			using (var reader = XmlReader.Create(inputStream))
			{
				return (Backup)_xmlSerializer.Deserialize(reader);
			}
		}

		private BackupIdentifier GetBackupIdentifierFromBackup(Backup backup, string filePath)
		{
			// The asset count sums over all portfolios, so two portfolios with 3 and 4 assets give
			// 7.
			return new BackupIdentifier(
				backup.CreationTimeUtc,
				backup.Portfolios.Length,
				backup.Portfolios.Select(x => x.Assets.Length).Sum(),
				filePath);
		}

		private async Task<Portfolio> PortfolioFromPortfolioModel(PortfolioModel portfolioModel)
		{
			// Assets are mapped concurrently, each loading its valuations asynchronously.
			var assets = await Task.WhenAll(portfolioModel.Assets.Value.Select(AssetFromAssetModel).ToArray());
			return new Portfolio
			{
				Currency = portfolioModel.Currency.Value,
				Name = portfolioModel.Name.Value,
				ExcludeFromTotal = portfolioModel.ExcludeFromTotal.Value,
				ShowNameOrTickers = (int)portfolioModel.ShowNameOrTickers.Value,
				Assets = assets
			};
		}

		private async Task<Asset> AssetFromAssetModel(AssetModel assetModel)
		{
			return new Asset
			{
				Name = assetModel.Name.Value,
				Currency = assetModel.Currency.Value,
				AutoKey = assetModel.AutoKey.Value,
				IsManual = assetModel.IsManual.Value,
				IsArchived = assetModel.IsArchived.Value,
				Description = assetModel.Description.Value,
				Valuations = (await assetModel.GetAllValuationsAsync()).Select(ValuationFromValuationModel).ToArray()
			};
		}

		/// <summary>
		/// Only the date and quantity of each valuation are kept.
		/// </summary>
		private Valuation ValuationFromValuationModel(ValuationModel valuationModel)
		{
			return new Valuation
			{
				Date = valuationModel.Date,
				Quantity = valuationModel.Quantity
			};
		}
	}
}
