/*
 * Batches session records and user actions for one installation, together with a last processed
 * time. SessionDetails describes one session: app and OS version, device, locale, IP, portfolio
 * and asset counts, duration, premium status and feedback.
 */
using System;
using SolroTor.Shared.Extensions;

namespace SolroTor.Shared.DTO.Sessions
{
    /// <summary>
    /// Only this outer type is marked Serializable; SessionDetails and UserAction are not.
    /// </summary>
    [Serializable]
    public class PendingSessionsDto
    {
        public long LastProcessedTime { get; set; }
        public string InstallationId { get; set; }
        public SessionDetails[] Sessions { get; set; }
        public UserAction[] Actions { get; set; }
    }

    public class SessionDetails
    {
        public string SessionId { get; set; }
        public string InstallationId { get; set; }
        public long LifetimeSessions { get; set; }
        public string HomeCurrency { get; set; }
        /// <summary>
        /// Portfolio currencies travel as one string, not an array, unlike the counts beside them.
        /// </summary>
        public string PortfolioCurrencies { get; set; }
        public int PortfolioCount { get; set; }
        public int ManualAssetCount { get; set; }
        public int StockCount { get; set; }
        public int CryptoCurrencyCount { get; set; }
        public long SessionStartTime { get; set; }
        public int SessionDurationSeconds { get; set; }
        public string Language { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Platform is free text here, not the Platform enum used by receipt uploads.
        /// </summary>
        public string Platform { get; set; }
        public string DeviceName { get; set; }
        public string FormFactor { get; set; }
        public string Ip { get; set; }
        public string AppVersion { get; set; }
        public string OsVersion { get; set; }
        public bool DebugMode { get; set; }
        /// <summary>
        /// Nullable, so null stays distinct from false when premium status is reported.
        /// </summary>
        public bool? IsPremium { get; set; }
        public long LastValuationTime { get; set; }
        public string Feedback { get; set; }
    }
}
