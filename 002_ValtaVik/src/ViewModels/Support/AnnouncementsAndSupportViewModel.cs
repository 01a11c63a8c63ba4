/*
 * Puts the announcements and support view models on one page and builds its tab titles from the
 * unread counts of the announcement and message services. Each visit reloads the announcements and
 * logs the page opening with both counts, and leaving the page disposes the support view model.
 * Instance is made with the private constructor, so its services, child view models and titles are
 * null.
 */
using System.Reactive.Linq;
using Prism.Navigation;
using Reactive.Bindings;
using ValtaVik.Navigation;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Session;
using ValtaVik.ViewModels.Base;

namespace ValtaVik.ViewModels.Support
{
    public class AnnouncementsAndSupportViewModel : BaseViewModel
    {
        private readonly IAnnouncementService _announcementService;
        private readonly IMessageService _messageService;
        private readonly ISessionService _sessionService;
        private static ILog Log = new Log<AnnouncementsAndSupportViewModel>();

        public static readonly AnnouncementsAndSupportViewModel Instance = new AnnouncementsAndSupportViewModel();

        public IReadOnlyReactiveProperty<string> AnnouncementsTitle { get; }
        public IReadOnlyReactiveProperty<string> MessagesTitle { get; }
        public AnnouncementsViewModel AnnouncementsViewModel { get; }
        public SupportViewModel SupportViewModel { get; }

        private AnnouncementsAndSupportViewModel() : base(null, null, null)
        {
        }
        
        public AnnouncementsAndSupportViewModel(
            INavigationService navigationService,
            NavigationHelper navigationHelper,
            AnnouncementsViewModel announcementsViewModel, 
            SupportViewModel supportViewModel,
            IAnnouncementService announcementService,
            IMessageService messageService,
            ISessionService sessionService) : base(navigationService, navigationHelper, Log)
        {
            _announcementService = announcementService;
            _messageService = messageService;
            _sessionService = sessionService;
            AnnouncementsViewModel = announcementsViewModel;
            SupportViewModel = supportViewModel;
            // A count of 3 gives "ANNOUNCEMENTS (3)"; zero or less gives the bare label.
            AnnouncementsTitle = announcementService
                .UnreadAnnouncements
                .Select(x => x > 0 ? $"ANNOUNCEMENTS ({x})" : "ANNOUNCEMENTS")
                .ToReadOnlyReactiveProperty();
            // Same rule for messages: a count of 1 gives "CONTACT (1)".
            MessagesTitle = messageService
                .UnreadMessages
                .Select(x => x > 0 ? $"CONTACT ({x})" : "CONTACT")
                .ToReadOnlyReactiveProperty();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // The same injected SupportViewModel instance is disposed every time the page is left.
            this.SupportViewModel.Dispose();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Clears and reloads the list, so changes since the last load are shown.
            AnnouncementsViewModel.Initialize();
            // Reads the current unread counts from the services' Value properties.
            _sessionService.TrackEvent("Opening announcement and support page from dashboard", $"{_announcementService.UnreadAnnouncements.Value} unread announcements, {_messageService.UnreadMessages.Value} unread messages");
        }
    }
}
