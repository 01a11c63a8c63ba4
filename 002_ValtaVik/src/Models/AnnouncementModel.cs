/*
 * Holds one announcement's fixed text, time and version range plus its read flag, and pairs
 * in-memory updates with database writes. Delete and MarkAsRead first notify the shared
 * AnnouncementService and then update the database. A database failure is logged instead of
 * thrown, so in-memory state can end up ahead of storage. IsVisible decides from the running app
 * version whether the announcement applies.
 */
using System;
using System.Threading.Tasks;
using Prism.Mvvm;
using ValtaVik.Database.Application;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Session;
using Xamarin.Essentials;

namespace ValtaVik.Models
{
    public class AnnouncementModel : BindableBase
    {
        private readonly IApplicationDatabase _database;
        private readonly AnnouncementService _service;
        private static ILog Log = new Log<AnnouncementModel>();

        public AnnouncementModel(string id, string title, string content, string minVersion,
            string maxVersion, DateTime time, bool isRead, IApplicationDatabase database,
            AnnouncementService service)
        {
            _database = database;
            _service = service;
            Id = id;
            Title = title;
            Content = content;
            Time = time;
            MinVersion = minVersion;
            MaxVersion = maxVersion;
            IsRead = isRead;
        }

        public string Id { get; }
        public string Title { get; }
        public string Content { get; }
        public DateTime Time { get; }
        public string MinVersion { get; }
        public string MaxVersion { get; }
        public bool IsRead { get; private set; }

        /// <summary>
        /// The service is told of the deletion before the database call, so it is informed even
        /// when the database delete fails; only the log entry records that failure.
        /// </summary>
        public async Task Delete()
        {
            _service.OnDeleted(Id);
            try
            {
                await _database.DeleteAnnouncement(Id);
            }
            catch (Exception e)
            {
                Log.Error("Failed to delete announcement with id " + Id, e);
            }
        }

        public async Task MarkAsRead()
        {
            // Repeat calls stop here, so the service notification and property change happen at
            // most once per instance.
            if (IsRead)
            {
                return;
            }

            // The flag is set and the change raised before the database write, and it is not
            // reverted if that write fails.
            IsRead = true;
            _service.OnMarkedAsRead();
            RaisePropertyChanged(nameof(IsRead));
            try
            {
                await _database.MarkAnnouncementAsRead(Id);
            }
            catch (Exception e)
            {
                Log.Error("Could not mark announcement as read " + Id, e);
            }
        }

        /// <summary>
        /// Both bounds are inclusive and an empty bound is ignored: with current version 2.1, a
        /// MaxVersion of 2.0 hides the announcement, while a MinVersion of 2.1 still shows it.
        /// </summary>
        public bool IsVisible()
        {
            if (!string.IsNullOrEmpty(MaxVersion) &&
                Version.Parse(VersionTracking.CurrentVersion) >
                Version.Parse(MaxVersion))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(MinVersion) &&
                Version.Parse(VersionTracking.CurrentVersion) <
                Version.Parse(MinVersion))
            {
                return false;
            }

            return true;
        }
    }
}
