/*
 * Session ids and count, Start, sleep/wake hooks, and event tracking with two optional data
 * strings and an immediate-send flag.
 */
namespace ValtaVik.Services.Session
{
    public interface ISessionService
    {
        string InstallationId { get; }
        string SessionId { get; }

        long ApplicationLifetimeSessionCount { get; }

        void Start();
        void OnSleep();
        void OnWake();

        void TrackEvent(string eventName, string data1 = null, string data2 = null, bool sendImmediately = false);
    }
}
