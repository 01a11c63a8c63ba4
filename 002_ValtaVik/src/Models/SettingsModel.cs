/*
 * Keeps the app's settings in memory and persists them as XML in Settings.txt under the local
 * application data folder. A change to any of the four reactive properties saves the whole
 * snapshot. The plain properties are written only when Save runs, whether it is called directly or
 * triggered by one of those changes. Load runs once in the constructor. The _isLoaded flag is
 * guarded by the same lock as Load, Save and DeleteSettings and decides whether a save may write.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Reactive.Bindings;
using ValtaVik.Models.Settings;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Store;

namespace ValtaVik.Models
{
    public class SettingsModel : ISettings
    {
        /// <summary>
        /// Load replaces a missing stored value with a new instance.
        /// </summary>
        public SubscriptionInfo SubscriptionInfo { 
            get; 
            set;
        } = new SubscriptionInfo();
        private const string SettingsFileName = "Settings.txt";
        private static readonly System.Text.Encoding SettingsFileEncoding = System.Text.Encoding.UTF8;
        /// <summary>
        /// Turns true at the end of Load, even when reading failed, and false again in
        /// DeleteSettings.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// One lock serializes Load, Save and DeleteSettings. C# locks are re-entrant, so the Save
        /// fired by an assignment inside Load does not deadlock on the same thread.
        /// </summary>
        private readonly object _myLock = new object();

        public SettingsModel()
        {
            Currency = new ReactiveProperty<string>();
            PinCode = new ReactiveProperty<string>();
            EnableDebugMode = new ReactiveProperty<bool>();
            IsPinCodeEnable = new ReactiveProperty<bool>();
            Currency.Subscribe(x => Save());
            PinCode.Subscribe(x => Save());
            EnableDebugMode.Subscribe(x => Save());
            IsPinCodeEnable.Subscribe(x => Save());
            Load();
        }

        private void Load()
        {
            lock (_myLock)
            {
                // With no file, the defaults stay and the flag still becomes true, so the next
                // change creates the file.
                if (File.Exists(SettingsFilePath))
                {
                    try
                    {
                        using (var reader = new StreamReader(SettingsFilePath, SettingsFileEncoding))
                        using (var xmlReader = new XmlTextReader(reader))
                        {
                            // A document type declaration in the file makes reading fail; the
                            // failure is caught below and logged.
                            xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                            var serializer = new XmlSerializer(typeof(SettingsDto));
                            var settings = (SettingsDto)serializer.Deserialize(xmlReader);
                            // Each assignment that changes a value calls Save, which returns at
                            // once because _isLoaded is still false.
                            Currency.Value = settings.Currency;
                            PinCode.Value = settings.PinCode;
                            EnableDebugMode.Value = settings.EnableDebugMode;
                            IsPinCodeEnable.Value = settings.IsPinCodeEnable;
                            LifetimeSessionStarts = settings.LifetimeSessionStarts;
                            InstallationId = settings.InstallationId;
                            SubscriptionInfo = settings.SubscriptionInfo ?? new SubscriptionInfo();
                            Feedback = settings.FeedbackDetails;
                            FirstInstallationTime = settings.FirstInstallationTime;
                            LastAnnouncementFetchTime = settings.LastAnnouncementFetchTime;
                            DashboardEnablePriceComparison = settings.DashboardEnablePriceComparison;
                            DashboardPnlComparisonType = settings.DashboardPnlComparisonType;
                            DashboardHideChart = settings.DashboardHideChart;
                            LastValuationTime = settings.LastValuationTime;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Values assigned before the failure are kept and the rest keep their
                        // defaults; the error is only logged.
                        Log.Error("Error reading settings", ex);
                    }
                }
                _isLoaded = true;
            }
        }

        /// <summary>
        /// Writes every setting at once, so a change to a plain property such as LastValuationTime
        /// persists only after a call to Save.
        /// </summary>
        public void Save()
        {
            lock (_myLock)
            {
                // Skips the saves triggered during construction before Load has completed, and
                // every save after DeleteSettings.
                if (!_isLoaded)
                    return;

                var settings = new SettingsDto
                {
                    Currency = Currency.Value,
                    PinCode = PinCode.Value,
                    EnableDebugMode = EnableDebugMode.Value,
                    IsPinCodeEnable = IsPinCodeEnable.Value,
                    LifetimeSessionStarts = LifetimeSessionStarts,
                    InstallationId = InstallationId,
                    SubscriptionInfo = SubscriptionInfo,
                    FeedbackDetails = Feedback,
                    FirstInstallationTime = FirstInstallationTime,
                    LastAnnouncementFetchTime = LastAnnouncementFetchTime,
                    DashboardEnablePriceComparison = DashboardEnablePriceComparison,
                    DashboardPnlComparisonType = DashboardPnlComparisonType,
                    DashboardHideChart = DashboardHideChart,
                    LastValuationTime = LastValuationTime
                };

                try
                {
                    // XmlTextWriter opens the path for writing and replaces any existing file with
                    // the new document; a failed write is logged, not thrown.
                    using (var xmlTextWriter = new XmlTextWriter(SettingsFilePath, SettingsFileEncoding))
                    {
                        var xmlSerializer = new XmlSerializer(typeof(SettingsDto));
                        xmlSerializer.Serialize(xmlTextWriter, settings);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error saving settings", ex);
                }
            }
        }

        /// <summary>
        /// Removes the file; in-memory values stay as they are, but no later Save of this run writes
        /// them back.
        /// </summary>
        public void DeleteSettings()
        {
            lock (_myLock)
            {
                if (File.Exists(SettingsFilePath))
                    File.Delete(SettingsFilePath);
                _isLoaded = false;
            }
        }

        /// <summary>
        /// Computed on each use from the per-user local application data folder.
        /// </summary>
        private string SettingsFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SettingsFileName);

        public ReactiveProperty<string> Currency { get; }

        public ReactiveProperty<string> PinCode { get; }

        public ReactiveProperty<bool> EnableDebugMode { get; }

        public ReactiveProperty<bool> IsPinCodeEnable { get; }

        public string InstallationId { get; set; }

        public long LifetimeSessionStarts { get; set; }

        public FeedbackDetails Feedback { get; set; }

        public DateTime? FirstInstallationTime { get; set; }

        public long LastAnnouncementFetchTime { get; set; }

        public bool DashboardEnablePriceComparison { get; set; }

        public string DashboardPnlComparisonType { get; set; }

        public bool DashboardHideChart { get; set; }
        public long LastValuationTime { get; set; }

        private static readonly ILog Log = new Log<SettingsModel>();
    }

    /// <summary>
    /// XmlSerializer maps each public read/write property to an element, and an element missing
    /// from a file leaves its property at the default.
    /// </summary>
    [Serializable]
    public class SettingsDto
    {
        public string Currency { get; set; }

        public string PinCode { get; set; }

        public bool EnableDebugMode { get; set; }

        public bool IsPinCodeEnable { get; set; }

        public string InstallationId { get; set; }

        public long LifetimeSessionStarts { get; set; }

        public SubscriptionInfo SubscriptionInfo { get; set; }

        public FeedbackDetails FeedbackDetails { get; set; }

        public DateTime? FirstInstallationTime { get; set; }

        public long LastAnnouncementFetchTime { get; set; }

        public bool DashboardEnablePriceComparison { get;set; }

        public string DashboardPnlComparisonType { get; set; }

        public bool DashboardHideChart { get; set; }

        public long LastValuationTime { get; set; }
    }
}
