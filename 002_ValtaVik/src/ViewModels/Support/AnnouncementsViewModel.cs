/*
 * Lists the announcements that apply to the running app version, newest first, and opens an
 * announcement's page when it is tapped. The list is filled in the constructor and refilled by
 * every call to Initialize, which the parent page makes on each visit.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Navigation;
using Syncfusion.ListView.XForms;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Session;
using Xamarin.Essentials;

namespace ValtaVik.ViewModels.Support
{
    public class AnnouncementsViewModel
    {
        private readonly IAnnouncementService _announcementService;
        private readonly INavigationService _navigationService;
        private readonly NavigationHelper _navigationHelper;
        private static ILog Log = new Log<AnnouncementsViewModel>();

        /// <summary>
        /// Built with the private constructor, so its services, command and collection are null.
        /// </summary>
        public static readonly AnnouncementsViewModel Instance = new AnnouncementsViewModel();
        
        public ObservableCollection<AnnouncementModel> Announcements { get; set; }

        public DelegateCommand<ItemTappedEventArgs> AnnouncementTapCommand { get; set; }

        private AnnouncementsViewModel()
        {
        }
        
        public AnnouncementsViewModel(
            IAnnouncementService announcementService,
            INavigationService navigationService,
            NavigationHelper navigationHelper)
        {
            _announcementService = announcementService;
            _navigationService = navigationService;
            _navigationHelper = navigationHelper;
            AnnouncementTapCommand = new DelegateCommand<ItemTappedEventArgs>(OnAnnouncementTapped);
            Announcements = new ObservableCollection<AnnouncementModel>();
            // Loads once at construction; later calls to Initialize clear the list and load it
            // again.
            Initialize();
        }

        public void Initialize()
        {
            try
            {
                // Cleared first so that repeated calls do not duplicate items.
                Announcements.Clear();
                // Keeps announcements with no MinVersion or a MinVersion at or below the app
                // version, newest first. For example, "1.2" is shown on 1.10 because the
                // comparison is numeric; one with a MinVersion that does not parse is left out.
                foreach (var model in _announcementService
                    .GetAnnouncements()
                    .Where(x => string.IsNullOrEmpty(x.MinVersion) || (Version.TryParse(x.MinVersion, out var minVersion) && minVersion <= Version.Parse(VersionTracking.CurrentVersion)))
                    .OrderByDescending(x => x.Time)
                    .ToList())
                {
                    // ToList runs the whole query before any item is added, so an exception while
                    // reading or filtering leaves the list empty.
                    Announcements.Add(model);
                }
            }
            catch (Exception e)
            {
                // Failures are logged instead of thrown, leaving the page with an empty list.
                Log.Error("Failed to get announcements from database", e);
            }
        }

        private async void OnAnnouncementTapped(ItemTappedEventArgs args)
        {
            // ItemData is cast to AnnouncementModel, and its Id builds the navigation path.
            var path = _navigationHelper.GetAnnouncementUrl(((AnnouncementModel) args.ItemData).Id);
            await _navigationService.NavigateAsync(path);
        }
    }
}
