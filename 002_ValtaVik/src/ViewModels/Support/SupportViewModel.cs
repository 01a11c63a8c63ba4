/*
 * Feeds a support chat view. On construction it loads the stored messages into Messages, then
 * subscribes to new ones on the UI dispatcher. Each message becomes a text message whose author is
 * the support account when the sender is empty and the current user otherwise. Sending only
 * records a tracked event that carries the text, OnBeingShown marks all messages read, and Dispose
 * ends the subscription.
 */
using System;
using System.Linq;
using Prism.Commands;
using ValtaVik.ViewModels.Base;
using ValtaVik.Models;
using System.Collections.ObjectModel;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using ValtaVik.Services.Session;
using Syncfusion.XForms.Chat;
using System.Reactive.Linq;
using ValtaVik.Utilities;
using Xamarin.Forms;

namespace ValtaVik.ViewModels.Support
{
    public class SupportViewModel
    {
        public static readonly SupportViewModel Instance = new SupportViewModel();

        /// <summary>
        /// Shared by all instances; the avatars come from bundled image files.
        /// </summary>
        private static readonly Author SolroTor = new Author { Name = "Support", Avatar = ImageSource.FromFile("LogoTransparent512.png") };
        public static readonly Author CurrentUser = new Author { Name = "Me", Avatar = ImageSource.FromFile("Account.png") };

        private readonly IMessageService _messageService;
        private readonly ISessionService _sessionService;
        private IDisposable _subscription;

        //Used only for creating an instance for designer.
        private SupportViewModel()
        {

        }

        public SupportViewModel(
            IMessageService messageService, 
            ISessionService sessionService)
        {
            _messageService = messageService;
            _sessionService = sessionService;

            Messages = new ObservableCollection<object>();
            SendMessageCommand = new DelegateCommand<SendMessageEventArgs>(SendMessage);

            // Initialize is async void, so the constructor returns before the history is loaded.
            // _subscription stays null until then, which is why Dispose uses a null check.
            Initialize();
        }

        public void OnBeingShown()
        {
            _messageService.MarkAllAsRead();
        }

        public ObservableCollection<object> Messages { get; }
        public DelegateCommand<SendMessageEventArgs> SendMessageCommand { get; set; }

        public void Dispose()
        {
            _subscription?.Dispose();
        }

        private async void Initialize()
        {
            var messages = await _messageService.GetMessages();

            foreach (var message in messages)
            {
                Messages.Add(ToModel(message));
            }

            // Observing on the UI dispatcher keeps additions to the ObservableCollection on the
            // thread the bound chat view uses.
            _subscription = _messageService.NewMessages.ObserveOnUIDispatcher().Subscribe(OnNewMessage);
        }

        private void OnNewMessage(MessageModel message)
        {
            var model = ToModel(message);

            if (model is TextMessage textMessage)
            {
                // Only the newest item is compared, so a repeat is dropped only when nothing came
                // between. For example, A, B, A keeps all three, while A followed by A keeps one.
                var lastMessage = Messages.LastOrDefault() as TextMessage;

                if (lastMessage != null && textMessage.Text == lastMessage.Text)
                {
                    //Ignore duplicate messages
                    return;
                }
                
            }

            Messages.Add(model);
        }

        private async void SendMessage(SendMessageEventArgs args)
        {
            _sessionService.TrackEvent("CreateMessage", args.Message.Text, sendImmediately: true);
        }

        private MessageBase ToModel(MessageModel message)
        {
            return new TextMessage
            {
                Author = string.IsNullOrEmpty(message.From) ? SolroTor : CurrentUser,
                DateTime = message.Time.ToLocalTime(),
                Text = message.Content
            };
        }
    }
}
