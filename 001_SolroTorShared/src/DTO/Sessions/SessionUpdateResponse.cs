/*
 * Returns announcements and messages together with a last-check timestamp.
 */
using System;

namespace SolroTor.Shared.DTO.Sessions
{
    [Serializable]
    public class SessionUpdateResponse
    {
        public Announcement[] Announcements { get; set; }
        public Message[] Messages { get; set; }
        public long LastCheckTime { get; set; }
    }
}
