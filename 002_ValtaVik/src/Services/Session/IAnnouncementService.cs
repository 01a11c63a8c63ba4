/*
 * Announcement handling: processes an array of shared announcement DTOs asynchronously, returns
 * models as a list or by string id, and exposes the unread count reactively.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Reactive.Bindings;
using SolroTor.Shared.DTO.Sessions;
using ValtaVik.Models;

namespace ValtaVik.Services.Session
{
    public interface IAnnouncementService
    {
        Task ProcessAnnouncements(Announcement[] announcements);

        IReadOnlyList<AnnouncementModel> GetAnnouncements();
        AnnouncementModel GetAnnouncement(string id);

        IReadOnlyReactiveProperty<int> UnreadAnnouncements { get; }
    }
}
