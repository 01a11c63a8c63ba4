/*
 * Drives the screen for one portfolio. On each forward navigation it loads a portfolio by id, or
 * falls back to the first one, wraps its assets in AssetViewModel objects, and builds a title from
 * the portfolio name and valuation sum. Reactive pipelines built in the constructor turn changes
 * of the Assets collection, and of single assets, into the no-assets help flag, the
 * archived-assets link and its count text. Subscriptions made per navigation go into _disposable
 * and are disposed on the next forward navigation, while back navigation only refreshes the view
 * filter. View must be set before navigation, since several steps call into it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using ValtaVik.Events;
using ValtaVik.Models;
using ValtaVik.Models.HistoricalData;
using ValtaVik.Navigation;
using ValtaVik.Services.Backup;
using ValtaVik.Services.Logging;
using ValtaVik.Services.MarketDataService;
using ValtaVik.Services.Session;
using ValtaVik.Services.Store;
using ValtaVik.Utilities.StaticData;
using ValtaVik.ViewModels.Base;
using ValtaVik.Views;

namespace ValtaVik.ViewModels
{
    public class PortfolioViewModel : BaseViewModel, INavigationAware
    {
        private readonly IPortfolioRepository _portfolioRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly INavigationService _navigationService;
        private readonly NavigationHelper _navigationHelper;
        private readonly SettingsModel _settingsModel;
        private readonly IMarketDataService _marketDataService;
        private readonly ISessionService _sessionService;
        private readonly IBackupService _backupService;
        private readonly IStoreService _storeService;
        /// <summary>
        /// Holds the subscriptions made in OnNavigatedTo; it is replaced on every forward
        /// navigation so the previous portfolio's pipelines stop.
        /// </summary>
        private CompositeDisposable _disposable;

        public static PortfolioViewModel Instance { get; }

        public PortfolioViewModel(
            IPortfolioRepository portfolioRepository,
            IEventAggregator eventAggregator,
            INavigationService navigationService,
            NavigationHelper navigationHelper,
            SettingsModel settingsModel,
            IMarketDataService marketDataService,
            ISessionService sessionService,
            IBackupService backupService,
            IStoreService storeService)
            : base(navigationService, navigationHelper, Log)
        {
            _portfolioRepository = portfolioRepository;
            _eventAggregator = eventAggregator;
            _navigationService = navigationService;
            _navigationHelper = navigationHelper;
            _settingsModel = settingsModel;
            _marketDataService = marketDataService;
            _sessionService = sessionService;
            _backupService = backupService;
            _storeService = storeService;
            Assets = new ObservableCollection<AssetViewModel>();
            IsDisplayingArchivedAssets = new ReactiveProperty<bool>();

            OpenArchivedAssetsPageCommand = new DelegateCommand(OpenArchivedAssets);
            AddAssetCommand = new DelegateCommand(OpenAddAsset);
            PullToRefreshCommand = new DelegateCommand(RefreshPrices);

            // Subscribed for the object's whole lifetime and not added to _disposable, so it keeps
            // running across navigations.
            eventAggregator.GetEvent<AssetModificationEvent>().Subscribe(OnAssetModified);
            // True only while Assets is empty and the latest IsNavigatedTo value is true;
            // StartWith supplies the first emptiness value before any collection change happens.
            ShowNoAssetsHelp = Assets
                .CollectionChangedAsObservable()
                .Select(x => !Assets.Any())
                .StartWith(!Assets.Any())
                .CombineLatest(IsNavigatedTo, (noAssets, navigatedTo) => noAssets && navigatedTo)
                .ToReadOnlyReactiveProperty();

            // Recounts archived assets whenever the collection changes or OnAssetModified pushes
            // an asset, because archiving an asset does not change the collection itself. The null
            // StartWith lets the first collection change emit a count without waiting for a
            // modification; nothing is emitted before that first change. For example, five assets
            // with two archived give 2.
            var archivedAssetsCount = Assets
                .CollectionChangedAsObservable()
                .CombineLatest(_assetModified.StartWith((AssetViewModel)null), (a, b) => Assets.Count(y => y.IsArchived));

            // Shown only when at least one asset is archived and the page is not already listing
            // archived assets.
            ShowArchivedAssetsLink = archivedAssetsCount
                .CombineLatest(IsDisplayingArchivedAssets, (count, showingArchived) => count > 0 && !showingArchived)
                .ToReadOnlyReactiveProperty();

            // With two archived assets the text is "Archived assets (2)".
            ArchivedAssetsLinkText = archivedAssetsCount
                .Select(x => $"Archived assets ({x})")
                .ToReadOnlyReactiveProperty();

            // Created here so that the first OnNavigatedTo has something to dispose.
            _disposable = new CompositeDisposable();
        }

        public ReadOnlyReactiveProperty<bool> ShowArchivedAssetsLink { get; }
        public ReadOnlyReactiveProperty<string> ArchivedAssetsLinkText { get; }

        public string Name
        {
            // Null until OnNavigatedTo has set PortfolioModel.
            get { return PortfolioModel?.Name.Value; }
        }

        /// <summary>
        /// Rebuilt on each forward navigation; the RaisePropertyChanged(null) call in OnNavigatedTo
        /// makes bindings pick up the new instance.
        /// </summary>
        public ReadOnlyReactiveProperty<string> Title { get; private set; }

        public Views.Portfolio View { get; set; }

        private NewPortfolioViewModel _editPortfolioViewModel;

        public NewPortfolioViewModel EditPortfolioViewModel
        {
            get { return _editPortfolioViewModel; }
            set { SetProperty(ref _editPortfolioViewModel, value); }
        }

        public PortfolioModel PortfolioModel { get; private set; }
        public ReactiveProperty<PortfolioChartHistoricalData> HistoricalData { get; } = new ReactiveProperty<PortfolioChartHistoricalData>();
        private static readonly ILog Log = new Log<PortfolioViewModel>();

        public DelegateCommand AddAssetCommand { get; }

        public DelegateCommand PullToRefreshCommand { get; }
        public DelegateCommand OpenArchivedAssetsPageCommand { get; }
        public ObservableCollection<AssetViewModel> Assets { get; }
        /// <summary>
        /// Fed by OnAssetModified so the archived count is recomputed when an asset changes in
        /// place.
        /// </summary>
        private readonly Subject<AssetViewModel> _assetModified = new Subject<AssetViewModel>();
        public ReadOnlyReactiveProperty<bool> ShowNoAssetsHelp { get; }
        public ReactiveProperty<bool> IsDisplayingArchivedAssets { get; set; }

        /// <summary>
        /// Cleared by the first selection and set again only by OnNavigatedTo, so only one tapped
        /// asset per visit opens its editor.
        /// </summary>
        private bool _canNavigateAway = true;

        public object SelectedItem
        {
            get
            {
                // Always reads as null; the setter acts only on the first selection after a
                // navigation.
                return null;
            }
            set
            {
                if (_canNavigateAway == false) return;
                _canNavigateAway = false;
                if (value is AssetViewModel vm)
                {
                    vm.EditCommand.Execute();
                }
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Clears the list selection before the page is left.
            View.ClearSelection();
        }
        
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            _canNavigateAway = true;
            var navMode = parameters.GetNavigationMode();
            // Returning from a child page keeps the current portfolio, assets and subscriptions,
            // and only reapplies the view filter.
            if (navMode == NavigationMode.Back)
            {
                View.RefreshFilter();
                return;
            }
            _disposable?.Dispose();
            _disposable = new CompositeDisposable();

            // If no portfolioId is passed, the PortfolioModel from an earlier visit is kept. If
            // GetPortfolio returns null, the fallback below applies.
            if (parameters.TryGetValue("portfolioId", out int id))
            {
                PortfolioModel = _portfolioRepository.GetPortfolio(id);
            }

            // Falls back to the first portfolio only when no portfolio is set yet.
            if (PortfolioModel == null)
            {
                PortfolioModel = _portfolioRepository.GetPortfolios().FirstOrDefault();
            }

            // True only when the parameter exists and is true.
            IsDisplayingArchivedAssets.Value = parameters.TryGetValue("showArchivedAssets", out bool showArchivedAssets) && showArchivedAssets;

            if (PortfolioModel != null)
            {
                EditPortfolioViewModel = NewPortfolioViewModel.CreateEditPortfolioViewModel(PortfolioModel, _portfolioRepository,
                    _sessionService, _navigationService, _navigationHelper, _settingsModel, _backupService, _storeService, View);

                // Null emissions are skipped, and the collection is rebuilt on the UI dispatcher
                // because Assets is bound to the view.
                PortfolioModel.Assets
                    .Where(x => x != null)
                    .ObserveOnUIDispatcher()
                    .Subscribe(assets =>
                    {
                        // Skips the rebuild when the same AssetModel sequence, compared item by
                        // item in order, is already wrapped, so the existing view models are kept.
                        if (Assets.Select(x => x.Asset).SequenceEqual(assets))
                        {
                            return;
                        }
                        // Clearing and re-adding raises collection changes, which recompute the
                        // no-assets flag and the archived count.
                        Assets.Clear();
                        foreach (AssetModel assetModel in assets)
                        {
                            AssetViewModel assetViewModel = new AssetViewModel(_navigationService, _navigationHelper, _sessionService,
                                _eventAggregator, _portfolioRepository, View, assetModel);
                            Assets.Add(assetViewModel);
                        }
                        View.RefreshFilter();
                    })
                    .AddTo(_disposable);

                // Emits once all three sources have produced a value, then again on each change of
                // any of them. Archived mode takes precedence over the name. With a name and a
                // valuation sum, the title is the name followed by the sum in brackets, formatted
                // by Currencies.ToUserPresentationText in the portfolio currency. Without a sum,
                // it is just the name.
                Title = IsDisplayingArchivedAssets
                    .CombineLatest(
                        PortfolioModel.ValuationSum,
                        EditPortfolioViewModel.Name,
                        (isDisplayingArchivedAssets, portfolioSum, name) => new
                        {
                            IsDisplayingArchivedAssets = isDisplayingArchivedAssets,
                            PortfolioSum = portfolioSum,
                            Name = name
                        }
                    )
                    .Select(x =>
                    {
                        if (x.IsDisplayingArchivedAssets) return "Archived assets";
                        if (x.PortfolioSum.HasValue)
                        {
                            var formattedSum = Currencies.ToUserPresentationText(x.PortfolioSum.Value, PortfolioModel.Currency.Value);
                            return $"{x.Name} ({formattedSum})";
                        }
                        return x.Name;
                    })
                    .ToReadOnlyReactiveProperty()
                    .AddTo(_disposable);
                // These raise a Title change notification whenever the sum or the portfolio name
                // changes.
                PortfolioModel.ValuationSum.Subscribe(x => RaisePropertyChanged(nameof(Title))).AddTo(_disposable);
                PortfolioModel.Name.Subscribe(x => RaisePropertyChanged(nameof(Title))).AddTo(_disposable);
                HistoricalData.Value = PortfolioModel.HistoricalData;
                // A null property name tells bindings that every property may have changed,
                // including the newly assigned Title, PortfolioModel and EditPortfolioViewModel.
                RaisePropertyChanged(null);
                _sessionService.TrackEvent("Opening Portfolio", PortfolioModel.Name.Value);
            }
            else
            {
                // Reached only when neither the id lookup nor the fallback found a portfolio.
                throw new Exception("No portfolios found");
            }
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        private async void OpenAddAsset()
        {
            // Depends on PortfolioModel having been set by OnNavigatedTo.
            string path = _navigationHelper.GetNewAssetUri(PortfolioModel.PortfolioId);
            await _navigationService.NavigateAsync(path);
        }

        private void OnAssetModified(ModelModification<AssetModel> assetModification)
        {
            // Matches by AssetId. Events for assets not in this list are ignored, so new assets
            // arrive through the PortfolioModel.Assets subscription instead.
            AssetViewModel viewModel = Assets.FirstOrDefault(x => x.Asset.AssetId == assetModification.Model.AssetId);
            if (assetModification.ChangeType == CollectionModificationType.Deleted && viewModel != null)
                Assets.Remove(viewModel);
            // A deleted asset is still pushed to _assetModified, so the archived count is
            // recomputed after its removal.
            if (viewModel != null)
            {
                _assetModified.OnNext(viewModel);
                View.RefreshFilter();
            }
        }

        private async void RefreshPrices()
        {
            // Logs the pull-to-refresh before asking the market data service to refresh every
            // price.
            _sessionService.TrackEvent("Portfolio pull to refresh");
            await _marketDataService.RefreshAllPrices(true);
        }

        private async void OpenArchivedAssets()
        {
            await _navigationService.NavigateAsync(_navigationHelper.GetArchivedAssetsPortfolioUri(PortfolioModel.PortfolioId));
        }
    }
}
