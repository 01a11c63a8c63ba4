/*
 * Converts server messages into database records, stores them, reloads the unread count from the
 * database and pushes each message the database returns to NewMessages subscribers. No messages
 * are held in memory: GetMessages reads the database on each call and wraps the records in models.
 * Initialize only sets the _initialized event, so the waits in ProcessMessages and GetMessages
 * return as soon as the background task has run. A message counts as already read when it was sent
 * by the given installation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Reactive.Bindings;
using SolroTor.Shared.DTO.Sessions;
using SolroTor.Shared.Extensions;
using ValtaVik.Database.Application;
using ValtaVik.Models;
using ValtaVik.Services.Logging;
using ValtaVik.Utilities.Extensions.ReactiveProperty;

namespace ValtaVik.Services.Session
{
    public class MessageService : IMessageService
    {
        private readonly IApplicationDatabase _database;
        private readonly ManualResetEventSlim _initialized = new ManualResetEventSlim();
        private readonly ReactiveProperty<int> _unreadMessages = new ReactiveProperty<int>();
        /// <summary>
        /// A Subject delivers to the subscribers that exist at the time of OnNext; a late
        /// subscriber does not receive earlier messages.
        /// </summary>
        private readonly Subject<MessageModel> _newMessages = new Subject<MessageModel>();
        private static ILog Log = new Log<MessageService>();

        public MessageService(IApplicationDatabase database)
        {
            _database = database;

            // The background task only sets the event, so the first waits may block briefly until
            // the thread pool runs it.
            Task.Run(Initialize);

            UnreadMessages = _unreadMessages
                .ToThreadSafeReadOnlyReactiveProperty();
            NewMessages = _newMessages;
        }

        private void Initialize()
        {
            _initialized.Set();
        }

        public IObservable<MessageModel> NewMessages { get; }

        public async Task ProcessMessages(SolroTor.Shared.DTO.Sessions.Message[] messages, string installationId)
        {
            if (messages == null || messages.Length == 0)
            {
                return;
            }

            _initialized.Wait();

            // With installationId "A", a message whose From is "A" is stored as read and one from
            // anyone else as unread. Time is converted with ToUtcTime before it is stored.
            var dbMessages = messages
                .Select(x => new ValtaVik.Database.Application.Message
                {
                    Id = x.Id,
                    Content = x.Content,
                    From = x.From,
                    To = x.To,
                    IsRead = x.From == installationId,
                    Time = x.Time.ToUtcTime()
                })
                .ToList();

            // A message the server sends again is already stored, so its insert fails and it is not new.
            var createdMessages = await _database.CreateMessages(dbMessages);
            
            // The count comes from the whole table, not from this batch, so it also reflects
            // messages that were stored earlier.
            _unreadMessages.Value = await _database.GetUnreadMessageCount();

            // Only the messages of the batch that were not stored before are pushed to subscribers.
            foreach (var message in createdMessages)
            {
                _newMessages.OnNext(ToMessage(message));
            }
        }

        public IReadOnlyReactiveProperty<int> UnreadMessages { get; }

        public async Task<IReadOnlyList<MessageModel>> GetMessages()
        {
            // Waits for the event like ProcessMessages; MarkAllAsRead does not wait.
            _initialized.Wait();
            var messages = await _database.GetMessages();
            return messages
                .Select(ToMessage)
                .ToList();
        }

        public async Task MarkAllAsRead()
        {
            // After all messages are marked, the count is read back from the database.
            await _database.MarkMessagesAsRead();
            _unreadMessages.Value = await _database.GetUnreadMessageCount();
        }

        private MessageModel ToMessage(ValtaVik.Database.Application.Message message)
        {
            // Each model receives the database.
            return new MessageModel(message.Id, message.Time, message.Content, message.From, message.To, message.IsRead, _database);
        }
    }
}
