/*
 * Records one named action within a session, with a timestamp and two free-form data strings.
 */
namespace SolroTor.Shared.DTO.Sessions
{
    public class UserAction
    {
        public string SessionId { get; set; }
        public long Time { get; set; }
        public string ActionName { get; set; }
        public string Data1 { get; set; }
        public string Data2 { get; set; }
    }
}
