using System;
using Prism.Commands;
using Prism.Navigation;
using ValtaVik.ViewModels.Base;
using ValtaVik.Models;
using Reactive.Bindings;
using ValtaVik.Services.Session;
using ValtaVik.Navigation;
using ValtaVik.Services.Logging;

namespace ValtaVik.ViewModels.Support
{
    public class AnnouncementViewModel: BaseViewModel
    {
        private static readonly ILog Log = new Log<AnnouncementViewModel>();

        /// <summary>
        /// Design-time instance built through the private constructor, so its navigation service,
        /// helper and log are all null.
        /// </summary>
        public static readonly AnnouncementViewModel Instance = new AnnouncementViewModel();

        private readonly IAnnouncementService _announcementService;

        private AnnouncementModel _announcementModel;

        private AnnouncementViewModel() : base(null, null, null) { }

        public AnnouncementViewModel(
            INavigationService navigationService,
            NavigationHelper navigationHelper,
            IAnnouncementService announcementService) : base(navigationService, navigationHelper, Log)
        {
            _announcementService = announcementService;

            DeleteCommand = new DelegateCommand(Delete);
        }

        public string Title => _announcementModel?.Title;
        public string Content => _announcementModel?.Content;

        public DelegateCommand DeleteCommand { get; }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // OnNavigatedTo is async void, so any failure in loading or marking as read is caught
            // and logged here rather than escaping the handler.
            try
            {
                var id = parameters.GetValue<string>("id");
                _announcementModel = _announcementService.GetAnnouncement(id);

                // The announcement is marked as read as soon as it is opened, before its text is
                // shown.
                await _announcementModel.MarkAsRead();
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception, nameof(OnNavigatedTo));
            }
            finally
            {
                // A null property name notifies every binding at once, which refreshes both Title
                // and Content, even when marking as read failed.
                RaisePropertyChanged(null);
            }

        }

        /// <summary>
        /// Deletes the announcement first, then goes back, so the previous page no longer finds it.
        /// Being async void, a failure is logged here rather than escaping the handler.
        /// </summary>
        private async void Delete()
        {
            try
            {
                await _announcementModel.Delete();
                await NavigationService.GoBackAsync();
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception, nameof(Delete));
            }
        }
    }
}
