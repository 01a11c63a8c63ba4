/*
 * Tracks usage sessions and user actions and posts them to the session update endpoint; each reply
 * carries announcements and messages, which go to the announcement and message services. The
 * constructor updates the lifetime counters in settings, seeds a support message when there are no
 * messages and loads sessions and actions queued in an XML file. Start has to run before
 * TrackEvent, OnSleep, OnWake or the first timer tick, because they all use _sessionDetails, which
 * CreateSession creates. Each refresh adds the elapsed time to the current session and stores it
 * in _pendingSessions, and a send removes the posted items from the queues only when the post and
 * the processing of its reply succeed. OnSleep pauses the one-minute timer and writes the queues
 * to a file, and OnWake resumes the timer and starts a new session after more than 30 minutes
 * asleep.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using SolroTor.Shared.DTO.Sessions;
using SolroTor.Shared.Extensions;
using ValtaVik.Database.Portfolio;
using ValtaVik.Models;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Store;
using ValtaVik.Services.Utilities;
using Xamarin.Essentials;

namespace ValtaVik.Services.Session
{
    public class SessionService : ISessionService
    {
        private readonly ISettings _settingsModel;
        private readonly IPortfolioDatabase _portfolioDatabase;
        private readonly IAnnouncementService _announcementService;
        private readonly IMessageService _messageService;
        private IStoreService _storeService;
        private readonly IHttpClient<PendingSessionsDto, SessionUpdateResponse> _httpClient;
        /// <summary>
        /// Keyed by session id, so refreshing the current session overwrites its entry instead of
        /// adding a new one, while sessions replaced by CreateSession stay queued under their own
        /// ids.
        /// </summary>
        private readonly ConcurrentDictionary<string, SessionDetails> _pendingSessions = new ConcurrentDictionary<string, SessionDetails>();
        /// <summary>
        /// Used as a set of actions; the values are always null.
        /// </summary>
        private readonly ConcurrentDictionary<UserAction, object> _pendingActions = new ConcurrentDictionary<UserAction, object>();
        private SessionDetails _sessionDetails;
        /// <summary>
        /// The moment up to which time has already been added to SessionDurationSeconds.
        /// </summary>
        private DateTime _lastCountTime;
        private DateTime _timeLastSleep;
        private static ILog Log = new Log<SessionService>();
        private readonly object _myLock = new object();

        public SessionService(ISettings settingsModel, IPortfolioDatabase portfolioDatabase, IHttpClientFactory httpClientFactory, IAnnouncementService announcementService, IMessageService messageService)
        {
            _settingsModel = settingsModel;
            _portfolioDatabase = portfolioDatabase;
            _announcementService = announcementService;
            _messageService = messageService;
            // A null SessionUpdateUrl is passed on as an empty string.
            _httpClient = httpClientFactory.GetHttpClient<PendingSessionsDto, SessionUpdateResponse>(Config.SessionUpdateUrl ?? "");

            // The first tick comes one minute after construction, then one each minute.
            _timer = new Timer(OnTimer, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));

            // Zero means no fetch time was ever stored, so the first request sends the install
            // time as LastProcessedTime instead of zero.
            if (_settingsModel.LastAnnouncementFetchTime == 0)
            {
                _settingsModel.LastAnnouncementFetchTime = DateTime.UtcNow.ToUnixTime();
            }

            if (!_settingsModel.FirstInstallationTime.HasValue)
            {
                _settingsModel.FirstInstallationTime = DateTime.UtcNow;
            }

            // Incremented on each construction of this service and saved right away with the other
            // settings changes.
            _settingsModel.LifetimeSessionStarts++;
            _settingsModel.Save();

            Log.Info("Session service created");

            InitializeMessages();
            LoadPendingSessions();
        }

        private void InitializeMessages()
        {
            Task.Run(async () =>
            {
                try
                {
                    var messages = await _messageService.GetMessages();
                    // The seed message has no From, so for this installation it is stored as
                    // unread and is then counted as one unread message.
                    if (messages.Count == 0)
                    {
                        await _messageService.ProcessMessages(
                            new[]
                            {
                                new Message()
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    Time = DateTime.UtcNow.ToUnixTime(),
                                    To = InstallationId,
                                    Content = "This is the support page. If you have questions, ideas or want to report some bug please let us know."
                                }
                            },
                            InstallationId);
                    }
                }
                catch (Exception)
                {
                    // Any failure is only logged; the seed is tried again at the next construction
                    // if the database still has no messages.
                    Log.Error("Couldn't initialize support message");
                }
            });
        }

        public void TrackEvent(string eventName, string data1 = null, string data2 = null, bool sendImmediately = false)
        {
            // The action gets the id of the current session and waits in the queue for the next
            // send unless sendImmediately is set.
            _pendingActions.TryAdd(new UserAction
            {
                SessionId = _sessionDetails.SessionId,
                ActionName = eventName,
                Time = DateTime.UtcNow.ToUnixTime(),
                Data1 = data1,
                Data2 = data2
            }, null);

            if (sendImmediately)
            {
                // Starts a send, with no portfolio recount, and does not wait for it.
                SendPendingSessions(false);
            }
        }

        public string SessionId { get; private set; }

        public string InstallationId
        {
            get
            {
                // Created on first use and saved at once, so every later call and every later
                // start returns the same id.
                if (_settingsModel.InstallationId == null)
                {
                    _settingsModel.InstallationId = Guid.NewGuid().ToString();
                    _settingsModel.Save();
                }

                return _settingsModel.InstallationId;
            }
        }

        public long ApplicationLifetimeSessionCount => _settingsModel.LifetimeSessionStarts;

        private const string PendingSessionsFileName = "PendingSessions.txt";
        private readonly Timer _timer;

        public void Start()
        {
            CreateSession();
        }

        /// <summary>
        /// Stopping the timer first keeps a tick from sending while the queues are written to the
        /// file.
        /// </summary>
        public void OnSleep()
        {
            // The timer is paused on sleep and started again on wake.
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
            _timeLastSleep = DateTime.UtcNow;
            // Without the portfolio count the refresh has no await, so it has written the
            // duration into the pending entry before the save below.
            RefreshCurrentSession(false);

            SavePendingSessions();

            _settingsModel.Save();
        }

        public void OnWake()
        {
            _timer?.Change(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
            // For example, 45 minutes asleep starts a new session, while 10 minutes asleep keeps
            // the current one.
            var timeSinceSleep = DateTime.UtcNow - _timeLastSleep;
            if (timeSinceSleep > TimeSpan.FromMinutes(30))
            {
                Log.Info($"Starting new session as {timeSinceSleep.TotalMinutes:N1} minutes passed since last sleep.");
                // The old session stays in _pendingSessions with the time counted up to the sleep
                // and is sent with the new one.
                CreateSession();
            }
            else
            {
                // Time spent in the background is not counted as session time.
                _lastCountTime = DateTime.UtcNow;
                Task.Run(() => SendPendingSessions(false));
            }
        }

        public void SetStoreService(IStoreService storeService)
        {
            _storeService = storeService;
        }

        private void OnTimer(object obj)
        {
            // Timer ticks are the only sends that also recount portfolios and assets.
            Task.Run(() => SendPendingSessions(true));
        }

        private async Task SendPendingSessions(bool refreshPortfolioCount)
        {
            // Awaiting the refresh first puts the current totals into the queue before it is
            // copied.
            await RefreshCurrentSession(refreshPortfolioCount);

            // Both queues are copied, so items added while the post runs are not removed
            // afterwards and go out with the next send.
            var pendingSessions = _pendingSessions.Select(x => x.Value).ToList();
            var pendingActions = _pendingActions.Select(x => x.Key).ToList();
            if (await TryPublishSession(pendingSessions, pendingActions))
            {
                foreach (var session in pendingSessions)
                {
                    _pendingSessions.TryRemove(session.SessionId, out _);
                }

                foreach (var pendingAction in pendingActions)
                {
                    _pendingActions.TryRemove(pendingAction, out _);
                }
            }
        }

        private async Task RefreshCurrentSession(bool refreshPortfolioCount)
        {
            var utcNow = DateTime.UtcNow;
            // With _lastCountTime at 10:00:00 and now 10:01:30, 90 seconds are added; the cast
            // drops parts of a second.
            _sessionDetails.SessionDurationSeconds += (int) (utcNow - _lastCountTime).TotalSeconds;

            // Becomes the FeedbackGiven value, a space and the comment, or "-" when no feedback is
            // stored.
            _sessionDetails.Feedback = _settingsModel.Feedback != null ? $"{_settingsModel.Feedback.FeedbackGiven} {_settingsModel.Feedback.FeedbackComment ?? ""}" : "-";
            _sessionDetails.LastValuationTime = _settingsModel.LastValuationTime;

            if (refreshPortfolioCount)
            {
                await UpdatePortfolioData(_sessionDetails);
            }

            // The indexer inserts the entry or replaces it.
            _pendingSessions[_sessionDetails.SessionId] = _sessionDetails;
            // utcNow was taken before the portfolio query, so time spent in the query is added by
            // the next refresh.
            _lastCountTime = utcNow;
        }

        private async Task<bool> TryPublishSession(IReadOnlyList<SessionDetails> sessionDetails, IReadOnlyList<UserAction> actions)
        {
            try
            {
                var dto = new PendingSessionsDto();

                // Empty or null lists leave Sessions and Actions unset in the request.
                if (sessionDetails != null && sessionDetails.Any())
                {
                    dto.Sessions = sessionDetails.ToArray();
                }

                if (actions != null && actions.Any())
                {
                    dto.Actions = actions.ToArray();
                }

                dto.InstallationId = InstallationId;
                dto.LastProcessedTime = _settingsModel.LastAnnouncementFetchTime;

                // Any exception from the post or from processing the reply makes this return
                // false, and the queues keep everything for the next attempt.
                var response = await _httpClient.Post(dto);
                await _announcementService.ProcessAnnouncements(response.Announcements);
                await _messageService.ProcessMessages(response.Messages, InstallationId);

                if (_sessionDetails.DebugMode)
                {
                    Log.Info("Sent session details");
                }

                // The fetch time moves forward only after both services have processed the reply,
                // so a failure there keeps the old LastProcessedTime for the next request.
                _settingsModel.LastAnnouncementFetchTime = response.LastCheckTime;

                return true;
            }
            catch (Exception e)
            {
                Log.Error("Failed to publish session details", e);
            }

            return false;
        }

        /// <summary>
        /// A missing file or one that does not parse leaves the queues empty. DTD processing and external
        /// resolution are turned off while reading.
        /// </summary>
        private void LoadPendingSessions()
        {
            if (File.Exists(PendingSessionsFilePath))
            {
                File.ReadAllText(PendingSessionsFilePath);
                try
                {
                    using (var sr = new StreamReader(PendingSessionsFilePath, Encoding))
                    using (var reader = new XmlTextReader(sr))
                    {
                        reader.DtdProcessing = DtdProcessing.Prohibit;
                        reader.XmlResolver = null;
                        var serializer = new XmlSerializer(typeof(PendingSessionsDto));
                        var dto = (PendingSessionsDto)serializer.Deserialize(reader);

                        // Loaded sessions are keyed by their own id, so one with the id of a
                        // queued session replaces it.
                        if (dto?.Sessions != null)
                        {
                            foreach (var session in dto.Sessions)
                            {
                                _pendingSessions[session.SessionId] = session;
                            }
                        }

                        if (dto?.Actions != null)
                        {
                            foreach (var action in dto.Actions)
                            {
                                _pendingActions.TryAdd(action, null);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Error reading pending Sessions", e);
                }
            }
        }

        private void SavePendingSessions()
        {
            // At most six sessions and fifteen actions are written; the rest are not kept in the
            // file, though they stay in memory.
            var mySessions = new PendingSessionsDto
            {
                InstallationId = InstallationId,
                Sessions = _pendingSessions.Select(x => x.Value).Take(6).ToArray(),
                Actions = _pendingActions.Select(x => x.Key).Take(15).ToArray()
            };

            try
            {
                // XmlTextWriter replaces any existing file at this path, so the file holds only
                // the latest save.
                using (var writer = new XmlTextWriter(PendingSessionsFilePath, Encoding))
                {
                    var ser = new XmlSerializer(typeof(PendingSessionsDto));
                    ser.Serialize(writer, mySessions);
                }
            }
            catch (Exception e)
            {
                Log.Error("Error saving pending sessions", e);
            }
        }

        /// <summary>
        /// The file lives in the local application data folder under PendingSessionsFileName.
        /// </summary>
        private string PendingSessionsFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PendingSessionsFileName);

        private static readonly Encoding Encoding = Encoding.UTF8;

        private void CreateSession()
        {
            // The new session starts counting from this moment, and SessionDurationSeconds starts
            // at zero.
            _lastCountTime = DateTime.UtcNow;

            SessionId = Guid.NewGuid().ToString();
            Log.Info("Created new session "+SessionId);
            _sessionDetails = new SessionDetails
            {
                SessionId = SessionId,
                InstallationId = InstallationId,
                SessionStartTime = _lastCountTime.ToUnixTime(),
                LifetimeSessions = _settingsModel.LifetimeSessionStarts, 
                HomeCurrency = _settingsModel.Currency.Value,
                DebugMode = _settingsModel.EnableDebugMode.Value,
                IsPremium = _storeService?.IsPremiumSubscription.Value
            };

            // The device and portfolio details are filled in on the thread pool, so Start returns
            // before they are set.
            Task.Run(UpdateBasicSessionDetails);
        }

        private async void UpdateBasicSessionDetails()
        {
            try
            {
                var sw = Stopwatch.StartNew();
                // These fields are written into the current session object, which the timer or
                // TrackEvent may send at the same time.
                _sessionDetails.Country = RegionInfo.CurrentRegion.ThreeLetterISORegionName;
                _sessionDetails.DeviceName = DeviceInfo.Manufacturer + " " + DeviceInfo.Model;
                _sessionDetails.FormFactor = DeviceInfo.Idiom.ToString();
                _sessionDetails.OsVersion = DeviceInfo.VersionString;
                _sessionDetails.Platform = DeviceInfo.Platform.ToString();
                _sessionDetails.Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                _sessionDetails.AppVersion = AppInfo.VersionString;
                await UpdatePortfolioData(_sessionDetails);
                sw.Stop();
                Log.Info($"Got basic session details in {sw.ElapsedMilliseconds}");
                // Starts a send without a portfolio recount, because the counts were just updated
                // above.
                SendPendingSessions(false);
            }
            catch (Exception e)
            {
                Log.Error("Exception fetching platform details " + e.Message, e);
            }
        }

        /// <summary>
        /// Each portfolio adds one to PortfolioCount and its currency to the list. Each asset lands
        /// in exactly one count: manual assets first, then assets whose AutoKey starts with "CC:"
        /// as crypto, and every other asset as a stock. For example, two portfolios in EUR and USD
        /// give PortfolioCurrencies "EUR,USD".
        /// </summary>
        private async Task UpdatePortfolioData(SessionDetails sessionDetails)
        {
            var portfolios = await _portfolioDatabase.GetPortfoliosAsync();
            var portfolioCurrencies = new List<string>();
            int portfolioCount = 0, manualAssetCount = 0, stockAssetCount = 0, cryptoAssetCount = 0;
            foreach (var portfolio in portfolios)
            {
                portfolioCount++;
                portfolioCurrencies.Add(portfolio.Currency);
                // Assets are read one portfolio after another, each with its own awaited query.
                var assets = await _portfolioDatabase.GetAssetsAsync(portfolio.Id);
                foreach (var asset in assets)
                {
                    if (asset.IsManual)
                    {
                        manualAssetCount++;
                    }
                    else if (asset.AutoKey.StartsWith("CC:"))
                    {
                        cryptoAssetCount++;
                    }
                    else
                    {
                        stockAssetCount++;
                    }
                }
            }

            sessionDetails.PortfolioCount = portfolioCount;
            sessionDetails.ManualAssetCount = manualAssetCount;
            sessionDetails.CryptoCurrencyCount = cryptoAssetCount;
            sessionDetails.StockCount = stockAssetCount;
            sessionDetails.PortfolioCurrencies = portfolioCurrencies.JoinStrings(",");
            // HomeCurrency is refreshed here as well, so a currency change in settings reaches the
            // session on the next recount.
            sessionDetails.HomeCurrency = _settingsModel.Currency.Value;
        }
    }
}
