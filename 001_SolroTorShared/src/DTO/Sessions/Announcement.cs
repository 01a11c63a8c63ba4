/*
 * Describes an announcement with title, content, timestamp, and a minimum and maximum version kept
 * as strings.
 */
namespace SolroTor.Shared.DTO.Sessions
{
    public class Announcement
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public long Time { get; set; }
        public string MinVersion { get; set; }
        public string MaxVersion { get; set; }
    }
}
