/*
 * Keeps announcements in an in-memory map keyed by id and a count of the unread, visible ones in a
 * reactive property. The map is filled from the application database on a background task that the
 * constructor starts, and the reading and adding methods block on the _initialized event until
 * that load ends. ProcessAnnouncements filters server announcements by the running app version,
 * stores them, adds the records the database returns to the map and recounts. Each model receives
 * the database and this service, and OnDeleted and OnMarkedAsRead only change the map and the
 * count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Reactive.Bindings;
using SolroTor.Shared.DTO.Sessions;
using SolroTor.Shared.Extensions;
using ValtaVik.Database.Application;
using ValtaVik.Models;
using ValtaVik.Services.Logging;
using ValtaVik.Utilities.Extensions.ReactiveProperty;
using Xamarin.Essentials;

namespace ValtaVik.Services.Session
{
    public class AnnouncementService : IAnnouncementService
    {
        private readonly IApplicationDatabase _database;
        /// <summary>
        /// Set once, after the initial load has filled the map. Wait blocks the calling thread
        /// until then; OnDeleted and OnMarkedAsRead do not wait.
        /// </summary>
        private readonly ManualResetEventSlim _initialized = new ManualResetEventSlim();
        private readonly ReactiveProperty<int> _unreadAnnouncements = new ReactiveProperty<int>();
        /// <summary>
        /// TryAdd keeps the first model stored for an id, so a duplicate id from the database or
        /// the server does not replace it.
        /// </summary>
        private readonly ConcurrentDictionary<string, AnnouncementModel> _announcementModels = new ConcurrentDictionary<string, AnnouncementModel>();
        private static ILog Log = new Log<AnnouncementService>();

        public AnnouncementService(IApplicationDatabase database)
        {
            _database = database;

            // The load runs on the thread pool, so the constructor returns before the map is
            // filled.
            Task.Run(Initialize);

            UnreadAnnouncements = _unreadAnnouncements
                .ToThreadSafeReadOnlyReactiveProperty();
        }

        private async void Initialize()
        {
            var announcements = await _database.GetAnnouncements();

            foreach (var dbAnnouncement in announcements)
            {
                _announcementModels.TryAdd(dbAnnouncement.Id, ToModel(dbAnnouncement));
            }

            // The event is set before the first count, so callers that were waiting can already
            // read the map while the count is being updated.
            _initialized.Set();
            RefreshAnnouncements();
        }

        public IReadOnlyReactiveProperty<int> UnreadAnnouncements { get; }

        public async Task ProcessAnnouncements(SolroTor.Shared.DTO.Sessions.Announcement[] announcements)
        {
            if (announcements == null || announcements.Length == 0)
            {
                return;
            }

            // Waiting here puts the stored announcements into the map before new ones are added
            // and counted.
            _initialized.Wait();

            // An empty MaxVersion means no upper limit; otherwise the announcement is kept only
            // when the running version is not above it. For example, running 1.4.0 with MaxVersion
            // 1.3 drops it. A string that Version.Parse cannot read throws out of this method.
            // MinVersion is only copied into the record.
            var dbAnnouncements = announcements
                .Where(x => string.IsNullOrEmpty(x.MaxVersion) || Version.Parse(VersionTracking.CurrentVersion) <= Version.Parse(x.MaxVersion))
                .Select(x => new ValtaVik.Database.Application.Announcement(x.Id, x.Time.ToUtcTime(), x.Title, x.Content, x.MinVersion, x.MaxVersion))
                .ToList();

            // Only the records the database returns here get a model, and for an id already in the
            // map the model already there is kept.
            var created = await _database.CreateAnnouncements(dbAnnouncements);

            foreach (var announcement in created)
            {
                _announcementModels.TryAdd(announcement.Id, ToModel(announcement));
            }

            RefreshAnnouncements();
        }

        public IReadOnlyList<AnnouncementModel> GetAnnouncements()
        {
            _initialized.Wait();

            // Returns a copied list in the dictionary's enumeration order, which is not defined.
            return _announcementModels.Select(x => x.Value).ToList();
        }

        public AnnouncementModel GetAnnouncement(string id)
        {
            _initialized.Wait();
            // Null when no announcement has this id.
            return _announcementModels.TryGetValue(id, out var value) ? value : null;
        }

        public void OnDeleted(string id)
        {
            _announcementModels.TryRemove(id, out _);
            RefreshAnnouncements();
        }

        public void OnMarkedAsRead()
        {
            RefreshAnnouncements();
        }

        private AnnouncementModel ToModel(ValtaVik.Database.Application.Announcement dbAnnouncement)
        {
            return new AnnouncementModel(dbAnnouncement.Id, dbAnnouncement.Title, dbAnnouncement.Content, dbAnnouncement.MinVersion, dbAnnouncement.MaxVersion, dbAnnouncement.Time, dbAnnouncement.IsRead, _database, this);
        }

        private void RefreshAnnouncements()
        {
            // Read models and models whose IsVisible is false are left out of the count.
            _unreadAnnouncements.Value = _announcementModels.Count(x => !x.Value.IsRead && x.Value.IsVisible());
        }
    }
}
