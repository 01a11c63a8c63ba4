/*
 * One message with id, content, timestamp, and sender and recipient identifiers.
 */
namespace SolroTor.Shared.DTO.Sessions
{
    public class Message
    {
        public string Id { get; set; }
        public string Content { get; set; }
        public long Time { get; set; }
        public string From { get; set; }
        public string To { get; set; }
    }
}
