/*
 * Holds one message as read-only values: its id, timestamp, text, sender, recipient and read flag,
 * all fixed when the object is built.
 */
using System;
using System.Linq;
using ValtaVik.Database.Application;

namespace ValtaVik.Models
{
    public class MessageModel
    {
        private readonly IApplicationDatabase _applicationDatabase;
        
        /// <summary>
        /// Every value is assigned once here and the properties only have getters, so a changed
        /// read state needs a new instance.
        /// </summary>
        public MessageModel(string id,
                            DateTime time,
                            string content,
                            string from,
                            string to,
                            bool isRead,
                            IApplicationDatabase applicationDatabase)
        {
            _applicationDatabase = applicationDatabase;
            Id = id;
            Time = time;
            Content = content;
            From = from;
            To = to;
            IsRead = isRead;
        }
        
        public string Id { get; }
        public DateTime Time { get; }
        public string Content { get; }
        public string From { get; }
        public string To { get; }
        public bool IsRead { get; }
    }
}
