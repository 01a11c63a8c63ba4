/*
 * Message handling: processes message DTOs for an installation id, exposes the unread count and
 * new messages as observables, fetches messages asynchronously, and marks all read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Reactive.Bindings;
using SolroTor.Shared.DTO.Sessions;
using ValtaVik.Models;

namespace ValtaVik.Services.Session
{
    public interface IMessageService
    {
        Task ProcessMessages(Message[] messages, string installationId);

        IReadOnlyReactiveProperty<int> UnreadMessages { get; }
        IObservable<MessageModel> NewMessages { get; }

        Task<IReadOnlyList<MessageModel>> GetMessages();

        Task MarkAllAsRead();
    }
}
