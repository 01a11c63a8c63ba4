/*
 * Holds the action-name strings for creating a message and marking one as read.
 */
namespace SolroTor.Shared.DTO.Sessions
{
    public static class KnownMessageActions
    {
        public const string CreateMessage = "CreateMessage";
        public const string MarkMessageAsRead = "MarkMessageAsRead";
    }
}
