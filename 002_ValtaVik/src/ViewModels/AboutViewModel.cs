/*
 * View model for the About page. On each navigation to the page it records a session tracking
 * event, and navigating away does nothing.
 */
using Prism.Mvvm;
using Prism.Navigation;
using ValtaVik.Models;
using ValtaVik.Services.Session;

namespace ValtaVik.ViewModels
{
	public class AboutViewModel : BindableBase, INavigationAware, INavigatedAware
	{
		private readonly ISettings _settingsModel;
		private readonly ISessionService _sessionService;

		public AboutViewModel(
			ISettings settingsModel,
			ISessionService sessionService)
		{
			_settingsModel = settingsModel;
			_sessionService = sessionService;
		}

		public void OnNavigatedFrom(INavigationParameters parameters)
		{

		}

		public void OnNavigatedTo(INavigationParameters parameters)
		{
			_sessionService.TrackEvent("Opening settings page");
		}
	}
}
