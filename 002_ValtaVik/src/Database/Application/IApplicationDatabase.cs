/*
 * Async contract for local app storage of a subscription cache looked up by order id,
 * announcements looked up by string id, and messages, with read state kept for announcements and
 * messages.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValtaVik.Database.Application
{
    public interface IApplicationDatabase
    {
        Task<SubscriptionCache> GetSubscriptionCache(string orderId);
        Task<bool> SaveSubscriptionCache(SubscriptionCache subscriptionCache);
        Task ClearSubscriptionCache();

        Task<IReadOnlyList<Announcement>> GetAnnouncements();
        Task<Announcement> GetAnnouncement(string id);
        Task<IEnumerable<Announcement>> CreateAnnouncements(IReadOnlyList<Announcement> announcements);
        Task MarkAnnouncementAsRead(string id);
        Task DeleteAnnouncement(string id);

        Task<IReadOnlyList<Message>> GetMessages();
        Task<IEnumerable<Message>> CreateMessages(IReadOnlyList<Message> messages);
        /// <summary>
        /// Takes no id, so it covers messages as a whole, unlike MarkAnnouncementAsRead, which
        /// targets one announcement.
        /// </summary>
        Task MarkMessagesAsRead();
        Task<int> GetUnreadMessageCount();
    }
}
