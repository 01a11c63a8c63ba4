/*
 * Backs the help page. It opens links and an email draft through the platform launchers, shows a
 * contact title that carries the unread message count, and exposes the support and debug view
 * models as child properties. Setting View also hands the page to DebugViewModel, so that its
 * alerts have a page to appear on. Each arrival on the page refreshes every binding and records a
 * session event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Session;
using ValtaVik.Utilities;
using ValtaVik.ViewModels.Support;
using Prism;
using Prism.Commands;
using Prism.Services;
using Prism.Mvvm;
using Xamarin.Forms;
using Reactive.Bindings;
using Xamarin.Essentials;
using System.Reactive.Linq;
using Prism.Navigation;

namespace ValtaVik.ViewModels
{
    public class HelpViewModel : BindableBase, INavigationAware
    {
        readonly ISessionService _sessionService;
        
        public static HelpViewModel Instance { get; }

        public HelpViewModel(ISessionService sessionService, IMessageService messageService, SupportViewModel supportViewModel, DebugViewModel debugViewModel)
        {
            _sessionService = sessionService;

            SupportViewModel = supportViewModel;
            DebugViewModel = debugViewModel;

            OpenWebsiteCommand = new DelegateCommand<object>(OnLinkTap);
            SendEmailCommand = new DelegateCommand<object>(SendEmail);

            // Maps each unread count to a title: 3 gives "CONTACT (3)", and 0 gives "CONTACT".
            MessagesTitle = messageService.UnreadMessages.Select(x => x > 0 ? $"CONTACT ({x})" : "CONTACT")
                                                 .ToReadOnlyReactiveProperty();
        }

        public ICommand OpenWebsiteCommand { get; }
        public ICommand SendEmailCommand { get; }
        public IReadOnlyReactiveProperty<string> MessagesTitle { get; }

        public SupportViewModel SupportViewModel { get; }
        public DebugViewModel DebugViewModel { get; }

        Page _view;
        public Page View
        {  
            get => _view;
            set
            {
                _view = value;
                DebugViewModel.View = value;
            }
        }

        /// <summary>
        /// Expects the command parameter to be a URI string, because the cast throws on any other
        /// type.
        /// </summary>
        async void OnLinkTap(object param)
        {
            await Launcher.OpenAsync((string)param);
        }

        public void OpenContactPage()
        {

        }

        /// <summary>
        /// Opens a prefilled email draft. Every exception is caught, including the one raised on
        /// devices without email support, so the command never throws.
        /// </summary>
        public async void SendEmail(object param)
        {            
            try
            {
                await Email.ComposeAsync(new EmailMessage
                {
                    Subject = "Question or comment",
                    Body = "",
                    To = new List<string> { "support@mail.example" }
                });
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
            }
            catch (Exception ex)
            {
                // Some other exception occurred
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        { }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // A null property name tells listeners that every property changed, so each binding on
            // this object reads its value again.
            OnPropertyChanged(new PropertyChangedEventArgs(null));
            _sessionService.TrackEvent("Opening help page");
        }
    }
}
