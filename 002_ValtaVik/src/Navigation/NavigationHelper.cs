/*
 * Builds the route strings the app navigates to. Each method returns either a fixed path or a path
 * whose query parameters are filled from its arguments. Some routes start with a slash and others
 * are relative, and the startup route is the dashboard route.
 */
using ValtaVik.Models;

namespace ValtaVik.Navigation
{
	public class NavigationHelper
	{
		public NavigationHelper()
		{
		}

		public string GetFirstTimeLaunchUri()
		{
			return "/FirstTimeLaunch";
		}

		public string GetPinCodeLoginUri()
		{
			return "/PinCodeLoginPage";
		}

		public string GetStartupUri()
		{
			return GetDashboardUri();
		}

		public string GetPortfolioUri(int portfolioId, bool showArchivedAssets = false)
		{
			// The bool is interpolated as its default text. For portfolio 7 with the default this
			// gives Portfolio?portfolioId=7&showArchivedAssets=False.
			return "Portfolio" + $"?portfolioId={portfolioId}&showArchivedAssets={showArchivedAssets}";
		}

		// Legacy archived assets view, we choose to view the normal portfolio page for all assets
		// leaving this method in case a new wants to be added in the future
		public string GetArchivedAssetsPortfolioUri(int portfolioId)
		{
			return "Portfolio" + $"?portfolioId={portfolioId}&showArchivedAssets={true}";
		}

		public string GetNewPortfolioUri()
		{
			return "NewPortfolio" + "?mode=new";
		}

		public string GetNewAssetUri(int portfolioId)
		{
			return "NewAsset" + $"?portfolioId={portfolioId}";
		}

		public string GetEditAssetUri(AssetModel asset)
		{
			// asset.Portfolio must be set, since its PortfolioId is read for the query.
			return "EditAssetPage" + $"?portfolioId={asset.Portfolio.PortfolioId}&assetId={asset.AssetId}";
		}

		public string GetDebugUri()
		{
			return "Debug";
		}

		public string GetDashboardUri()
		{
			return "/MainPage?selectedTab=Dashboard";
		}

		public string GetSettingsUri()
		{
			return "SettingsPage";
		}

		public string GetAccountUri(bool fromPremiumFeature)
		{
			// Only the premium-feature case adds the fromFeature flag, and otherwise the bare
			// Account route is returned.
			if (fromPremiumFeature)
				return "Account" + $"?fromFeature=true";

			return "Account";
		}

		public string GetBackupsUri()
		{
			return "Backups";
		}

		public string GetHelpUri()
		{
			return "Help";
		}

		public string GetAboutUri()
		{
			return "About";
		}

		public string GetAnnouncementsAndSupportUrl()
		{
			return "AnnouncementsAndSupport";
		}

		public string GetAnnouncementUrl(string announcementId)
		{
			return "Announcement" + "?id=" + announcementId;
		}

		public string GetSupport()
		{
			return "Support";
		}
	}
}
