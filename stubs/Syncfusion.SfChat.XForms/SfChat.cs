// Stand-in for Syncfusion's SfChat (not served here): Messages shown in order (author, text, time as
// the Show… settings say, a date line where the day changes), under them an entry and a send button.
// Sending runs SendMessageCommand with a TextMessage from CurrentUser, then adds that message to
// Messages when it is a list.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Chat
{
    public class SfChat : ContentView
    {
        public static readonly BindableProperty MessagesProperty =
            BindableProperty.Create(nameof(Messages), typeof(IEnumerable), typeof(SfChat), null,
                propertyChanged: (b, o, n) => ((SfChat)b).OnMessagesChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty CurrentUserProperty =
            BindableProperty.Create(nameof(CurrentUser), typeof(Author), typeof(SfChat), null, propertyChanged: Refresh);

        public static readonly BindableProperty SendMessageCommandProperty =
            BindableProperty.Create(nameof(SendMessageCommand), typeof(ICommand), typeof(SfChat), null);

        public static readonly BindableProperty ShowTimeBreakProperty =
            BindableProperty.Create(nameof(ShowTimeBreak), typeof(bool), typeof(SfChat), false, propertyChanged: Refresh);

        public static readonly BindableProperty ShowTypingIndicatorProperty =
            BindableProperty.Create(nameof(ShowTypingIndicator), typeof(bool), typeof(SfChat), false);

        public static readonly BindableProperty ShowIncomingMessageTimestampProperty =
            BindableProperty.Create(nameof(ShowIncomingMessageTimestamp), typeof(bool), typeof(SfChat), true, propertyChanged: Refresh);

        public static readonly BindableProperty ShowOutgoingMessageTimestampProperty =
            BindableProperty.Create(nameof(ShowOutgoingMessageTimestamp), typeof(bool), typeof(SfChat), true, propertyChanged: Refresh);

        public static readonly BindableProperty ShowIncomingMessageAuthorNameProperty =
            BindableProperty.Create(nameof(ShowIncomingMessageAuthorName), typeof(bool), typeof(SfChat), true, propertyChanged: Refresh);

        public static readonly BindableProperty ShowOutgoingMessageAuthorNameProperty =
            BindableProperty.Create(nameof(ShowOutgoingMessageAuthorName), typeof(bool), typeof(SfChat), true, propertyChanged: Refresh);

        public static readonly BindableProperty ShowOutgoingMessageAvatarProperty =
            BindableProperty.Create(nameof(ShowOutgoingMessageAvatar), typeof(bool), typeof(SfChat), true, propertyChanged: Refresh);

        readonly StackLayout _messageList;
        readonly Entry _editor;
        readonly Button _sendButton;

        public SfChat()
        {
            _messageList = new StackLayout { Spacing = 6, Padding = 8 };
            _editor = new Entry { Placeholder = "Type a message", HorizontalOptions = LayoutOptions.FillAndExpand };
            _editor.Completed += (s, e) => Send();
            _sendButton = new Button { Text = "Send" };
            _sendButton.Clicked += (s, e) => Send();

            Content = new StackLayout
            {
                Children =
                {
                    new ScrollView { Content = _messageList, VerticalOptions = LayoutOptions.FillAndExpand },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _editor, _sendButton } }
                }
            };
        }

        public IEnumerable Messages
        {
            get => (IEnumerable)GetValue(MessagesProperty);
            set => SetValue(MessagesProperty, value);
        }

        public Author CurrentUser
        {
            get => (Author)GetValue(CurrentUserProperty);
            set => SetValue(CurrentUserProperty, value);
        }

        public ICommand SendMessageCommand
        {
            get => (ICommand)GetValue(SendMessageCommandProperty);
            set => SetValue(SendMessageCommandProperty, value);
        }

        public bool ShowTimeBreak
        {
            get => (bool)GetValue(ShowTimeBreakProperty);
            set => SetValue(ShowTimeBreakProperty, value);
        }

        /// <summary>Kept for the XAML; nothing here reports that another author is typing.</summary>
        public bool ShowTypingIndicator
        {
            get => (bool)GetValue(ShowTypingIndicatorProperty);
            set => SetValue(ShowTypingIndicatorProperty, value);
        }

        public bool ShowIncomingMessageTimestamp
        {
            get => (bool)GetValue(ShowIncomingMessageTimestampProperty);
            set => SetValue(ShowIncomingMessageTimestampProperty, value);
        }

        public bool ShowOutgoingMessageTimestamp
        {
            get => (bool)GetValue(ShowOutgoingMessageTimestampProperty);
            set => SetValue(ShowOutgoingMessageTimestampProperty, value);
        }

        public bool ShowIncomingMessageAuthorName
        {
            get => (bool)GetValue(ShowIncomingMessageAuthorNameProperty);
            set => SetValue(ShowIncomingMessageAuthorNameProperty, value);
        }

        public bool ShowOutgoingMessageAuthorName
        {
            get => (bool)GetValue(ShowOutgoingMessageAuthorNameProperty);
            set => SetValue(ShowOutgoingMessageAuthorNameProperty, value);
        }

        public bool ShowOutgoingMessageAvatar
        {
            get => (bool)GetValue(ShowOutgoingMessageAvatarProperty);
            set => SetValue(ShowOutgoingMessageAvatarProperty, value);
        }

        /// <summary>The view shown for each message, in the order of Messages.</summary>
        public StackLayout MessageList => _messageList;

        /// <summary>The text typed and not yet sent.</summary>
        public string EditorText => _editor.Text;

        /// <summary>
        /// Plays the user's part: types the text into the entry and taps send. Empty or blank text
        /// is not sent.
        /// </summary>
        public void SendMessage(string text)
        {
            _editor.Text = text;
            _sendButton.SendClicked();
        }

        void Send()
        {
            var text = _editor.Text;
            if (string.IsNullOrWhiteSpace(text))
                return;

            var message = new TextMessage { Author = CurrentUser, DateTime = DateTime.Now, Text = text };
            var args = new SendMessageEventArgs { Message = message };
            _editor.Text = string.Empty;

            // No SendMessage event is raised here, so nothing can set Handled as in Syncfusion's
            // SfChat. The command runs, and then the message is added whenever Messages is a list
            // that can grow.
            var command = SendMessageCommand;
            if (command != null && command.CanExecute(args))
                command.Execute(args);

            if (Messages is IList list && !list.IsReadOnly && !list.IsFixedSize)
                list.Add(message);
        }

        void OnMessagesChanged(IEnumerable oldMessages, IEnumerable newMessages)
        {
            if (oldMessages is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnCollectionChanged;
            if (newMessages is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Dispatcher.IsInvokeRequired)
                Dispatcher.BeginInvokeOnMainThread(Rebuild);
            else
                Rebuild();
        }

        static void Refresh(BindableObject bindable, object oldValue, object newValue) => ((SfChat)bindable).Rebuild();

        void Rebuild()
        {
            _messageList.Children.Clear();
            if (Messages == null)
                return;

            DateTime? lastDay = null;
            foreach (var item in Messages)
            {
                if (!(item is IMessage message))
                    continue;

                if (ShowTimeBreak && lastDay != message.DateTime.Date)
                {
                    _messageList.Children.Add(new Label
                    {
                        Text = message.DateTime.ToString("D"),
                        HorizontalOptions = LayoutOptions.Center,
                        FontSize = 12
                    });
                }
                lastDay = message.DateTime.Date;

                _messageList.Children.Add(CreateMessageView(message));
            }
        }

        View CreateMessageView(IMessage message)
        {
            var outgoing = message.Author != null && ReferenceEquals(message.Author, CurrentUser);
            var showName = outgoing ? ShowOutgoingMessageAuthorName : ShowIncomingMessageAuthorName;
            var showTime = outgoing ? ShowOutgoingMessageTimestamp : ShowIncomingMessageTimestamp;
            var showAvatar = !outgoing || ShowOutgoingMessageAvatar;

            var bubble = new StackLayout { Spacing = 2 };
            if (showName && message.Author != null)
                bubble.Children.Add(new Label { Text = message.Author.Name, FontAttributes = FontAttributes.Bold, FontSize = 12 });
            bubble.Children.Add(new Label { Text = message.Text });
            if (showTime)
                bubble.Children.Add(new Label { Text = message.DateTime.ToString("t"), FontSize = 10 });

            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = outgoing ? LayoutOptions.End : LayoutOptions.Start,
                BindingContext = message
            };
            if (showAvatar && message.Author?.Avatar != null)
                row.Children.Add(new Image { Source = message.Author.Avatar, WidthRequest = 32, HeightRequest = 32 });
            row.Children.Add(bubble);
            return row;
        }
    }
}
