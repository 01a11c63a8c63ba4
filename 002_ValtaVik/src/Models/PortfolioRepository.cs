/*
 * Loads every stored portfolio into a PortfolioModel, caches the models by id, and hands them out
 * once the first load has finished. InitializeAsync builds all models concurrently, then signals a
 * ManualResetEventSlim that GetPortfolios waits on. After that the cache follows
 * PortfolioModificationEvent: Created adds a model and Deleted removes it. Net-worth history is
 * built over this repository and initialized once the portfolios are loaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using ValtaVik.Database.Portfolio;
using ValtaVik.Events;
using ValtaVik.Models.HistoricalData;
using ValtaVik.Models.Settings;
using ValtaVik.Services.Logging;
using ValtaVik.Services.MarketDataService;
using ValtaVik.Services.Session;

namespace ValtaVik.Models
{
    internal class PortfolioRepository : IPortfolioRepository
    {
        private static readonly ILog Log = new Log<PortfolioRepository>();

        private readonly IPortfolioDatabase _portfolioDatabase;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMarketDataService _marketDataService;
        private readonly ISettings _settingsModel;
        private readonly ISessionService _sessionService;
        private readonly IMarketDataWebService _marketDataWebService;
        /// <summary>
        /// Keyed by PortfolioId and filled both by InitializeAsync and by Created events.
        /// </summary>
        private readonly ConcurrentDictionary<int, PortfolioModel> _portfolioCache;
        /// <summary>
        /// Set once at the end of the first load; GetPortfolios blocks until then.
        /// </summary>
        private readonly ManualResetEventSlim _portfoliosInitialized;
        private readonly NetWorthHistoricalData _netWorthHistoricalData;

        public PortfolioRepository(
            IPortfolioDatabase portfolioDatabase,
            IEventAggregator eventAggregator,
            IMarketDataService marketDataService,
            ISettings settingsModel,
            ISessionService sessionService,
            IMarketDataWebService marketDataWebService)
        {
            _portfolioDatabase = portfolioDatabase;
            _eventAggregator = eventAggregator;
            _marketDataService = marketDataService;
            _settingsModel = settingsModel;
            _sessionService = sessionService;
            _marketDataWebService = marketDataWebService;
            _portfolioCache = new ConcurrentDictionary<int, PortfolioModel>();
            _portfoliosInitialized = new ManualResetEventSlim();
            // The subscription is active from construction, so Created and Deleted events raised
            // at any time after this point update the cache.
            _eventAggregator.GetEvent<PortfolioModificationEvent>().Subscribe(OnPortfolioModified);
            _netWorthHistoricalData = new NetWorthHistoricalData(_eventAggregator, this, _settingsModel, _marketDataService);
        }

        public INetWorthHistoricalData NetWorthHistoricalData => _netWorthHistoricalData;

        public async Task InitializeAsync()
        {
            // Market data requests are held back while all portfolios and their assets are
            // created, and resumed once net-worth history is initialized.
            _marketDataWebService.SuspendRequests();
            var sw = Stopwatch.StartNew();
            // Each model is created and its assets loaded in parallel, and a model enters the
            // cache only after its own InitializeAsync finishes. ConfigureAwait(false) lets the
            // rest of this method continue on a thread-pool thread.
            await Task.WhenAll((await _portfolioDatabase.GetPortfoliosAsync().ConfigureAwait(false)).Select(CreatePortfolioModel).ToList());
            _portfoliosInitialized.Set();

            _netWorthHistoricalData.Initialize();
            
            // Enable web requests again
            _marketDataWebService.ResumeRequests();
            sw.Stop();
            Log.Info($"Portfolio repository initialized in { sw.ElapsedMilliseconds }ms");
        }

        /// <summary>
        /// The new model's index is the current cache size, which places it after the existing
        /// ones: with three portfolios cached it gets 3. It is not cached until its first notified
        /// save publishes Created.
        /// </summary>
        public PortfolioModel CreateEmptyPortfolio()
        {
            return new PortfolioModel(
                _portfolioDatabase, 
                _eventAggregator, 
                this, 
                _marketDataService, 
                _settingsModel, 
                _sessionService, 
                true, 
                _portfolioCache.Count, 
                false, 
                ShowNameOrTickers.ShowNames); 
        }

        /// <summary>
        /// Blocks the calling thread until InitializeAsync has set the event, then returns a
        /// snapshot ordered by Index.
        /// </summary>
        public IEnumerable<PortfolioModel> GetPortfolios()
        {
            _portfoliosInitialized.Wait();
            return _portfolioCache.Select(x => x.Value).OrderBy(x => x.Index.Value).ToList();
        }

        /// <summary>
        /// Does not wait for initialization; an id not in the cache is logged and raises an
        /// Exception.
        /// </summary>
        public PortfolioModel GetPortfolio(int portfolioId)
        {
            if (!_portfolioCache.TryGetValue(portfolioId, out var portfolio))
            {
                Log.Error($"Portfolio id {portfolioId} not found");
                throw new Exception($"Portfolio id {portfolioId} not found");
            }
            return portfolio;
        }

        private async Task CreatePortfolioModel(Portfolio portfolio)
        {
            var portfolioModel = new PortfolioModel(_portfolioDatabase, _eventAggregator, this, _marketDataService, _settingsModel, _sessionService,
                portfolio.Id, portfolio.Name, portfolio.Description, portfolio.Currency, portfolio.Index,
                portfolio.HideFromTotal, (ShowNameOrTickers)portfolio.ShowNameOrTickers);

            await portfolioModel.InitializeAsync();

            // TryAdd keeps any model already cached under the same id.
            _portfolioCache.TryAdd(portfolio.Id, portfolioModel);
        }

        private void OnPortfolioModified(ModelModification<PortfolioModel> modelModification)
        {
            // Modified needs no action because the cache holds the same instance that was changed.
            switch (modelModification.ChangeType)
            {
                case CollectionModificationType.Created:
                    _portfolioCache.TryAdd(modelModification.Model.PortfolioId, modelModification.Model);
                    break;
                case CollectionModificationType.Deleted:
                    _portfolioCache.TryRemove(modelModification.Model.PortfolioId, out var removed);
                    break;
            }
        }
    }
}
