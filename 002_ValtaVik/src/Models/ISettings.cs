/*
 * Application settings: plain properties for installation identity, counters and timestamps;
 * settable reactive properties for currency, PIN code and debug flags; and a Save method.
 */
using Reactive.Bindings;
using ValtaVik.Models.Settings;
using ValtaVik.Services.Store;

namespace ValtaVik.Models
{
    public interface ISettings
    {
        void Save();

        string InstallationId { get; set; }
        long LifetimeSessionStarts { get; set; }

        ReactiveProperty<string> Currency { get; }
        ReactiveProperty<string> PinCode { get; }
        ReactiveProperty<bool> EnableDebugMode { get; }
        ReactiveProperty<bool> IsPinCodeEnable { get; }
        SubscriptionInfo SubscriptionInfo { get; set; }
        FeedbackDetails Feedback { get; set; }

        /// <summary>
        /// Nullable, so an unrecorded installation time differs from any real date.
        /// </summary>
        System.DateTime? FirstInstallationTime { get; set; }

        long LastAnnouncementFetchTime { get; set; }
        long LastValuationTime { get; set; }
    }
}
