/*
 * Backs the page for editing one asset. On first arrival it loads a portfolio and an asset by id,
 * then binds the name, description, quantity, currency, price and chart series to that asset model
 * through UpdateForModel. Save copies the page's name, quantity and description into the model and
 * persists it. A quantity change saves at once, and leaving the page saves everything. Delete and
 * archive ask for confirmation through alerts on the attached View; delete, archive and unarchive
 * then act on the model and navigate away. A move to another portfolio rebinds the page to the
 * asset model that the move returns.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using SolroTor.Shared.Extensions;
using ValtaVik.Models;
using ValtaVik.Models.HistoricalData;
using ValtaVik.Navigation;
using ValtaVik.Services.Backup;
using ValtaVik.Services.Session;
using ValtaVik.Utilities.Extensions;
using ValtaVik.Utilities.StaticData;
using ValtaVik.ViewModels.EditAsset;
using Xamarin.Forms;

namespace ValtaVik.ViewModels
{
    public class EditAssetPageViewModel : BindableBase, INavigationAware, IDestructible
    {
        public static EditAssetPageViewModel Instance { get; }

        /// <summary>
        /// Subscriptions that last as long as the page; Destroy disposes them.
        /// </summary>
        private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();
        /// <summary>
        /// Subscriptions tied to the current asset; UpdateForModel replaces this set each time it
        /// runs.
        /// </summary>
        private CompositeDisposable _assetSubscriptions;

        /// <summary>
        /// The outer property holds a reference to one of the asset's series, so the chart binding
        /// follows the outer value and picks up the new asset's series after a move.
        /// </summary>
        public ReactiveProperty<ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>> AssetValuationInAssetCurrency { get; } = new ReactiveProperty<ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>>();

        public ReactiveProperty<ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>> AssetValuationInPortfolioCurrency { get; } = new ReactiveProperty<ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>>();

        public ReactiveProperty<ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>> AssetPrice { get; } = new ReactiveProperty<ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>>();

        public ReactiveProperty<ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>> AssetHolding { get; } = new ReactiveProperty<ReadOnlyReactiveProperty<IReadOnlyList<AssetValuation>>>();

        private readonly IPortfolioRepository _portfolioRepository;
        private readonly ISessionService _sessionService;
        private readonly IBackupService _backupService;
        private readonly INavigationService _navigationService;
        private readonly NavigationHelper _navigationHelper;

        /// <summary>
        /// The portfolio and asset the page is bound to; both stay null until the first
        /// OnNavigatedTo runs.
        /// </summary>
        private PortfolioModel _portfolio;
        private AssetModel _asset;
        private AssetType _selectedAssetType;
        /// <summary>
        /// The asset's currency code, captured when the page binds; the valuation text formats with
        /// this copy.
        /// </summary>
        private string _currency;

        public EditAssetPageViewModel(INavigationService navigationService,
            NavigationHelper navigationHelper,
            IPortfolioRepository portfolioRepository,
            ISessionService sessionService,
            IBackupService backupService)
        {
            _portfolioRepository = portfolioRepository;
            _sessionService = sessionService;
            _backupService = backupService;
            _navigationService = navigationService;
            _navigationHelper = navigationHelper;

            SaveCommand = new ReactiveCommand();
            // The command saves with navigateAway set to true, the same call OnNavigatedFrom
            // makes.
            SaveCommand.Subscribe(() => Save(true));

            DeleteCommand = new ReactiveCommand();
            DeleteCommand.Subscribe(Delete);

            ArchiveCommand = new ReactiveCommand();
            ArchiveCommand.Subscribe(Archive);

            UnarchiveCommand = new ReactiveCommand();
            UnarchiveCommand.Subscribe(Unarchive);

            IsSaving = new ReactiveProperty<bool>();
            Quantity = new ReactiveProperty<double>();

            ChartValuationInPortfolioLabelText = new ReactiveProperty<string>();
            ChartValuationInAssetLabelText = new ReactiveProperty<string>();
            AssetCurrencyDifferentThanPortfolioCurrency = new ReactiveProperty<bool>();

            Name = new ReactiveProperty<string>();
            Description = new ReactiveProperty<string>();
            Title = new ReactiveProperty<string>();

            // The portfolio list for the picker is read once, when the page is constructed.
            Portfolios = _portfolioRepository.GetPortfolios().ToList();
            SelectedPortfolio = new ReactiveProperty<PortfolioModel>();
            // The move is allowed only when a portfolio is selected and it is not the current one;
            // the comparison uses object references.
            MoveToPortfolioCommand = new DelegateCommand(MoveToPortfolio, () => SelectedPortfolio.Value != _portfolio && SelectedPortfolio.Value != null);
            // ReactiveProperty also emits its current value on subscription, so this re-checks the
            // move command once immediately and then on every change of selection.
            SelectedPortfolio.Subscribe(x => MoveToPortfolioCommand.RaiseCanExecuteChanged()).AddTo(_compositeDisposable);
        }

        public ReactiveCommand SaveCommand { get; }

        public ReactiveCommand ArchiveCommand { get; }

        public ReactiveCommand UnarchiveCommand { get; }

        public ReactiveCommand DeleteCommand { get; }

        public DelegateCommand OpenHistoricalValuationsCommand => new DelegateCommand(OnOpenHistoricalValuations);

        public ReactiveProperty<string> Name { get; private set; }

        public ReactiveProperty<string> Description { get; private set; }

        public ReactiveProperty<double> Quantity { get; }

        public static EditAssetPageViewModel DesignInstance { get; }

        // Other properties

        public bool IsManual { get; private set; }

        public bool ShowStocks { get; private set; }

        public bool ShowManual { get; private set; }

        /// <summary>
        /// This is false until an asset has been loaded.
        /// </summary>
        public bool IsArchived => _asset != null && _asset.IsArchived.Value;

        public string AmountLabel { get; private set; }

        public string FullExchangeName { get; set; }

        // Manual asset text properties

        public ReadOnlyReactiveProperty<string> Valuation { get; private set; }

        public ReadOnlyReactiveProperty<string> ValuationText { get; private set; }

        public ReadOnlyReactivePropertySlim<string> AssetPriceSummary { get; set; }

        public ReactiveProperty<string> Title { get; }

        // Chart properties

        private ReactiveProperty<bool> IsSaving { get; }

        public ReactiveProperty<string> ChartValuationInPortfolioLabelText { get; }

        public ReactiveProperty<string> ChartValuationInAssetLabelText { get; }

        public ReactiveProperty<bool> AssetCurrencyDifferentThanPortfolioCurrency { get; }

        public ReadOnlyReactiveProperty<bool> ShowOpenHistoricValuationsButton { get; private set; }

        // Move to Portfolio Picker

        public DelegateCommand MoveToPortfolioCommand { get; }
        public List<PortfolioModel> Portfolios { get; }
        public ReactiveProperty<PortfolioModel> SelectedPortfolio { get; }

        // Helper properties

        public string AssetCode { get; private set; }

        public CurrencyViewModel Currency { get; private set; }

        public ContentPage View { get; set; }

        // Interface methods

        public void Destroy()
        {
            _compositeDisposable.Dispose();
            _assetSubscriptions?.Dispose();
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Leaving the page always saves, so edits to name and note persist without an explicit
            // save; a deleted asset is not saved again, which would write a valuation for it.
            if (_portfolio.GetAsset(_asset.AssetId) != null)
                Save(true);
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // On a return to an already loaded page, only the quantity is re-read from the model.
            // If it differs from the page's value, the quantity subscription saves it back.
            if (_portfolio != null)
            {
                Quantity.Value = _asset.Quantity.Value;
                return;
            }

            // A missing key leaves the id at 0, the default of the out variable.
            parameters.TryGetValue("portfolioId", out int portfolioId);
            parameters.TryGetValue("assetId", out int assetModelId);
            PortfolioModel portfolioModel = _portfolioRepository.GetPortfolio(portfolioId);
            AssetModel assetModel = portfolioModel.GetAsset(assetModelId);
            UpdateForModel(portfolioModel, assetModel, true);
        }

        /// <summary>
        /// Points every bound property at the given portfolio and asset. It runs on first
        /// navigation and again after a move. The save and currency subscriptions made here are
        /// released on the next run and when the page is destroyed.
        /// </summary>
        private void UpdateForModel(PortfolioModel portfolioModel, AssetModel assetModel, bool fromNavigation)
        {
            // Drops the subscriptions tied to the previous asset before building new ones.
            _assetSubscriptions?.Dispose();
            _assetSubscriptions = new CompositeDisposable();
            _portfolio = portfolioModel;
            _asset = assetModel;
            // Selecting the current portfolio keeps the move command disabled until the user picks
            // a different one.
            SelectedPortfolio.Value = _portfolio;
            if (fromNavigation)
            {
                _sessionService.TrackEvent($"Initializing edit asset page fromNavigation={fromNavigation}", _asset.AssetCategory);
            }

            Name.Value = _asset.Name.Value;
            Description.Value = _asset.Description.Value;
            Quantity.Value = _asset.Quantity.Value;

            _currency = _asset.Currency.Value;
            // This is null when the asset has no currency, or when its code is not in the
            // available currency list.
            Currency = string.IsNullOrEmpty(_currency) ? null : Currencies.AvailableCurrencies.FirstOrDefault(x => x.Code == _currency);
            // The manual flag decides first. A non-manual asset on the crypto exchange code counts
            // as Crypto, and any other asset counts as Stock.
            _selectedAssetType = _asset.IsManual.Value ? AssetType.Manual : _asset.TradingExchangeCode == Currencies.CryptoExchange ? AssetType.Crypto : AssetType.Stock;
            IsManual = _selectedAssetType == AssetType.Manual;

            ShowStocks = !IsManual;
            ShowManual = IsManual;
            // Only stocks get "Shares owned"; crypto and manual assets both get "Amount owned".
            AmountLabel = _selectedAssetType == AssetType.Stock ? "Shares owned" : "Amount owned";

            Title.Value = Name.Value;

            if (!IsManual)
            {
                // If the exchange code is not in the lookup table, the raw code is shown instead.
                FullExchangeName = Exchanges.All.TryGetValue(_asset.TradingExchangeCode, out string exchangeName) ? exchangeName : _asset.TradingExchangeCode;
                // The summary is empty while there is no last price. Otherwise it shows the
                // formatted price in the asset currency, followed by its date or time in
                // parentheses.
                AssetPriceSummary = _asset.LastAssetPrice
                    .Select(lastPrice => lastPrice == null ? "" : Currencies.ToUserPresentationText(lastPrice.Price, _asset.Currency.Value, true) + " (" + lastPrice.PriceDate.ToUserDateOrTime() + ")")
                    .ToReadOnlyReactivePropertySlim();
                AssetCode = _asset.AssetCode;
            }

            AssetValuationInAssetCurrency.Value = _asset.HistoricalData.AssetValuationInAssetCurrency;
            AssetPrice.Value = _asset.HistoricalData.AssetPrice;
            AssetValuationInPortfolioCurrency.Value = _asset.HistoricalData.AssetValuationInPortfolioCurrency;
            AssetHolding.Value = _asset.HistoricalData.AssetHolding;

            // These labels are set once per bind, whereas the currency-difference flag below
            // tracks currency changes as they happen.
            ChartValuationInPortfolioLabelText.Value = "Valuation (" + _asset.Portfolio.Currency.Value + ")";
            ChartValuationInAssetLabelText.Value = "Valuation (" + _asset.Currency.Value + ")";

            _asset.Currency
                .CombineLatest(_asset.Portfolio.Currency, (first, second) => first != second)
                .Subscribe(x => AssetCurrencyDifferentThanPortfolioCurrency.Value = x)
                .AddTo(_assetSubscriptions);

            // Skip(1) drops the value that is emitted on subscription, so binding does not save
            // right away. Each later change of quantity saves the asset without navigating.
            Quantity
                .Skip(1)
                .Subscribe(x => Save(false))
                .AddTo(_assetSubscriptions);

            // For a non-manual asset the valuation is quantity × last price, formatted in the
            // asset currency. For example, 10 × 25.5 gives 255. The text is empty for manual
            // assets or when there is no price yet.
            Valuation = Quantity.CombineLatest(_asset.LastAssetPrice,
                (quantity, lastAssetPrice) => !IsManual
                    ? lastAssetPrice == null
                        ? ""
                        : Currencies.ToUserPresentationText(quantity * lastAssetPrice.Price, _currency, false)
                    : "").ToReadOnlyReactiveProperty();

            ValuationText = Valuation.Select(x => string.IsNullOrEmpty(x) ? "" : "Valuation: " + x).ToReadOnlyReactiveProperty();

            // The button appears only when the asset has more than one past valuation.
            ShowOpenHistoricValuationsButton = _asset.LastValuations
                .Select(x => x != null && x.Count > 1)
                .ToReadOnlyReactiveProperty();

            // A null property name signals that every property changed, which refreshes plain
            // properties such as IsManual, Currency and AssetCode that raise no notifications of
            // their own.
            RaisePropertyChanged(null);
        }

        /// <summary>
        /// Being async void, this returns at the first await, so the quantity subscription and the
        /// navigation handler do not wait for the save to finish.
        /// </summary>
        private async void Save(bool navigateAway)
        {
            IsSaving.Value = true;

            _asset.Name.Value = Name.Value;
            _asset.Quantity.Value = Quantity.Value;
            _asset.Description.Value = Description.Value;

            await _asset.Save(true);
        }

        private async void Delete()
        {
            string backupWarning = "";
            // Only the creation times of the backups are needed, to date the latest one in the
            // warning.
            var availableBackups = _backupService.GetAvailableBackups().Select(x => x.CreationTimeUtc).ToList();
            if (availableBackups.Count == 0)
            {
                backupWarning = "You have no backups, consider doing a backup before deleting.\n";
            }
            else
            {
                DateTime latestBackupTime = availableBackups.Max();
                backupWarning = "Your latest backup was on " + latestBackupTime.ToUserDate() + ", consider doing a backup before deleting.\n";
            }

            // View has to be assigned before this runs. DisplayAlert returns true when the user
            // picks "Delete".
            bool yes = await View.DisplayAlert("Deleting asset", backupWarning + "Are you sure you want to delete this asset (" + Name.Value + ") and all of its historical prices from your net worth? Consider archiving the asset instead of deleting to maintain the historical values.", "Delete", "Cancel");
            if (yes)
            {
                await _asset.Delete();
                await _navigationService.GoBackAsync();
            }
        }

        private async void Archive()
        {
            _sessionService.TrackEvent("Archiving asset");

            bool yes = await View.DisplayAlert("Archiving asset", "Are you sure you want to archive this asset (" + Name.Value + "). Current value will be set to zero, but historical prices will remain in your charts and you will be able to unarchive it in the future.", "Archive", "Cancel");
            if (yes)
            {
                // Setting the quantity to zero fires the quantity subscription, so the zero is
                // saved before the asset is archived.
                Quantity.Value = 0;
                await _asset.Archive();
                await _navigationService.GoBackAsync();
            }
        }

        private async void Unarchive()
        {
            _sessionService.TrackEvent("Unarchiving asset");

            await _asset.Unarchive();
            // Goes to the portfolio page whose URI the navigation helper builds from the current
            // portfolio id.
            await _navigationService.NavigateWithPop(_navigationHelper.GetPortfolioUri(_portfolio.PortfolioId, false), 3);
        }

        private async void OnOpenHistoricalValuations()
        {
            // These keys match the ones HistoricalValuationsPageViewModel reads in Initialize.
            NavigationParameters navigationParameters = new NavigationParameters
            {
                { "portfolioId", _asset.Portfolio.PortfolioId },
                { "assetId", _asset.AssetId }
            };

            await _navigationService.NavigateAsync("HistoricalValuationsPage", navigationParameters);
        }

        private async void MoveToPortfolio()
        {
            // This repeats the command's can-execute check, in case the command runs while the
            // current portfolio is still selected.
            if (_portfolio == SelectedPortfolio.Value)
            {
                return;
            }

            _sessionService.TrackEvent("Moving asset to another portfolio");

            AssetModel newAssetModel = await _asset.MoveToPortfolio(SelectedPortfolio.Value);
            // If the move returns no new model, the page stays bound to the old asset.
            if (newAssetModel == null)
                return;
            UpdateForModel(SelectedPortfolio.Value, newAssetModel, true);
            _portfolio = SelectedPortfolio.Value;
            // The selection now equals the current portfolio, so re-checking disables the move
            // command.
            MoveToPortfolioCommand.RaiseCanExecuteChanged();
        }
    }
}
