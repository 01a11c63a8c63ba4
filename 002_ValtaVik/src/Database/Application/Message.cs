/*
 * A stored inbox message keyed by a string Id, with sender, recipient, time and a read flag. The
 * parameterless constructor lets the SQLite library build rows on read.
 */
using System;
using SQLite;

namespace ValtaVik.Database.Application
{
    public class Message
    {
        public Message()
        {
        }

        public Message(string id, DateTime time, string content, string from, string to, bool isRead)
        {
            Id = id;
            Time = time;
            Content = content;
            From = from;
            To = to;
            IsRead = isRead;
        }

        [PrimaryKey]
        public string Id { get; set; }
        public DateTime Time { get; set; }
        public string Content { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public bool IsRead { get; set; }
    }
}
