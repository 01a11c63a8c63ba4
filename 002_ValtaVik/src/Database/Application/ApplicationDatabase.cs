/*
 * Keeps the app's local SQLite store of subscription cache entries, inbox messages and
 * announcements, all through one async connection opened in the constructor. The constructor
 * blocks until all three tables exist, so every later call can rely on them. Writes catch and log
 * failures instead of throwing: saves report false, batch inserts return only the rows that went
 * in, and flag updates do nothing. Announcements are hidden through IsDeleted rather than removed,
 * while messages are only inserted and marked read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValtaVik.Database.Prices;
using ValtaVik.Services.Logging;

namespace ValtaVik.Database.Application
{
    internal class ApplicationDatabase : IApplicationDatabase
    {
        private static ILog Log = new Log<PriceDatabase>();
        private readonly SQLite.SQLiteAsyncConnection _database;

        public ApplicationDatabase(string dbPath)
        {
            // storeDateTimeAsTicks keeps DateTime columns as tick counts, so Time values compare
            // and sort as plain integers.
            _database = new SQLite.SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);
            _database.CreateTableAsync<SubscriptionCache>().Wait();
            _database.CreateTableAsync<Message>().Wait();
            _database.CreateTableAsync<Announcement>().Wait();
        }

        public async Task<SubscriptionCache> GetSubscriptionCache(string orderId)
        {
            // Gives null when no row has this OrderId.
            return await _database.Table<SubscriptionCache>().Where(x => x.OrderId == orderId).FirstOrDefaultAsync();
        }

        public async Task<bool> SaveSubscriptionCache(SubscriptionCache subscriptionCache)
        {
            try
            {
                // OrderId is the primary key, so saving an existing OrderId overwrites that row
                // instead of failing.
                await _database.InsertOrReplaceAsync(subscriptionCache);
            }
            catch(Exception ex)
            {
                Log.Error("Error saving subscription cache", ex);
                return false;
            }
            return true;
        }

        public async Task ClearSubscriptionCache()
        {
            try
            {
                // Errors are logged and swallowed, so callers cannot tell whether the table was
                // emptied.
                await _database.DeleteAllAsync<SubscriptionCache>();
            }
            catch(Exception ex)
            {
                Log.Error("Error clearing subscription cache", ex);
            }
        }

        public async Task<IReadOnlyList<Announcement>> GetAnnouncements()
        {
            // Soft-deleted rows are left out here, but GetAnnouncement still returns them.
            return await _database.Table<Announcement>().Where(x => !x.IsDeleted).ToListAsync();
        }

        public async Task<Announcement> GetAnnouncement(string id)
        {
            return (await _database.Table<Announcement>().Where(x => x.Id == id).ToListAsync()).FirstOrDefault();
        }

        /// <summary>
        /// Any Id already in the table, including a soft-deleted one, fails the primary-key insert
        /// and is logged and skipped. A deleted announcement therefore cannot come back this way.
        /// Gives only the rows that were inserted.
        /// </summary>
        public async Task<IEnumerable<Announcement>> CreateAnnouncements(IReadOnlyList<Announcement> announcements)
        {
            var added = new List<Announcement>();
            foreach(var announcement in announcements)
            {
                try
                {
                    await _database.InsertAsync(announcement);
                    added.Add(announcement);
                }
                catch (Exception ex)
                {
                    Log.Error("Error saving subscription cache", ex);
                }
            }
            return added;
        }

        public async Task MarkAnnouncementAsRead(string id)
        {
            try
            {
                // Id is the primary key, so this finds at most one row. An unknown Id gives an
                // empty list, and the update then writes nothing.
                var updates = await _database.Table<Announcement>().Where(x => x.Id == id).ToListAsync();
                foreach(var update in updates)
                {
                    update.IsRead = true;
                }
                await _database.UpdateAllAsync(updates);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to mark messages read", ex);
            }
        }

        public async Task DeleteAnnouncement(string id)
        {
            try
            {
                var updates = await _database.Table<Announcement>().Where(x => x.Id == id).ToListAsync();
                foreach(var update in updates)
                {
                    // The row stays in the table with IsDeleted set, which hides it from
                    // GetAnnouncements.
                    update.IsDeleted = true;
                }
                await _database.UpdateAllAsync(updates);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to delete announcement " + id, ex);
            }
        }

        public async Task<IReadOnlyList<Message>> GetMessages()
        {
            return await _database.Table<Message>().ToListAsync();
        }

        /// <summary>
        /// A failed insert, such as a duplicate Id, is logged and skipped; the other messages in
        /// the list are still saved. Gives the messages that were saved.
        /// </summary>
        public async Task<IEnumerable<Message>> CreateMessages(IReadOnlyList<Message> messages)
        {
            var added = new List<Message>();
            foreach(var message in messages)
            {
                try
                {
                    await _database.InsertAsync(message);
                    added.Add(message);
                }
                catch(Exception ex)
                {
                    Log.Error("Failed to create db message", ex);
                }
            }
            return added;
        }

        public async Task MarkMessagesAsRead()
        {
            try
            {
                // Only unread rows are loaded, so already-read messages are not rewritten.
                var updates = await _database.Table<Message>().Where(x => !x.IsRead).ToListAsync();
                foreach (var update in updates)
                {
                    update.IsRead = true;
                }
                await _database.UpdateAllAsync(updates);
            }
            catch(Exception ex)
            {
                Log.Error("Failed to mark messages read", ex);
            }
        }

        public async Task<int> GetUnreadMessageCount()
        {
            try
            {
                return (await _database.Table<Message>().Where(x => !x.IsRead).CountAsync());
            }
            catch (Exception ex)
            {
                Log.Error("Failed to mark messages read", ex);
            }
            // A failed count also gives 0, so callers cannot tell a failure from an empty inbox.
            return 0;
        }
    }
}
