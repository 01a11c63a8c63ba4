/*
 * A stored announcement row keyed by a string Id. The parameterless constructor lets the SQLite
 * library build rows on read. The other constructor fills every column except IsRead and
 * IsDeleted.
 */
using System;
using SQLite;

namespace ValtaVik.Database.Application
{
    public class Announcement
    {
        public Announcement()
        {
        }

        public Announcement(string id, DateTime time, string title, string content, string minVersion, string maxVersion)
        {
            Id = id;
            Time = time;
            Title = title;
            Content = content;
            MinVersion = minVersion;
            MaxVersion = maxVersion;
        }

        [PrimaryKey] public string Id { get; set; }
        public DateTime Time { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string MinVersion { get; set; }
        public string MaxVersion { get; set; } 
        /// <summary>
        /// Both flags start false. ApplicationDatabase sets them on the existing row and does not
        /// remove it.
        /// </summary>
        public bool IsRead { get; set; }
        public bool IsDeleted { get; set; }
    }
}
