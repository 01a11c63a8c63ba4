/*
 * Lists every stored valuation of one asset, and lets the user add, edit or delete entries.
 * Initialize reads the portfolio and asset ids from the navigation parameters, loads the
 * valuations and chooses the amount label used by the valuation popup. Creating and editing go
 * through the popup manager, and deleting is confirmed through user dialogs. The list is reloaded
 * whole whenever a ValuationModificationEvent arrives for the same asset, so the page keeps no
 * bookkeeping of its own after edits. Selection only acts once OnNavigatedTo has set IsDataInit.
 */
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Reactive.Bindings;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ValtaVik.Database.Portfolio;
using ValtaVik.Enums;
using ValtaVik.Events;
using ValtaVik.Managers.Abstract;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.Services.Logging;
using ValtaVik.Services.Session;
using ValtaVik.Utilities.StaticData;
using ValtaVik.ViewModels.Base;
using ValtaVik.ViewModels.EditAsset;

namespace ValtaVik.ViewModels
{
    public class HistoricalValuationsPageViewModel : BaseViewModel
    {
        private static readonly ILog Log = new Log<HistoricalValuationsPageViewModel>();

        private readonly IPopupManager _popupManager;
        private readonly IPortfolioDatabase _portfolioDatabase;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPortfolioRepository _portfolioRepository;
        private readonly ISessionService _sessionService;

        private PortfolioModel _portfolio;
        private AssetModel _asset;
        private ObservableCollection<ValuationModel> _valuationsList;
        private ValuationModel _selectedValuation;

        public HistoricalValuationsPageViewModel(
            INavigationService navigationService,
            NavigationHelper navigationHelper,
            IPopupManager popupManager,
            IPortfolioDatabase portfolioDatabase,
            IEventAggregator eventAggregator,
            IPortfolioRepository portfolioRepository,
            ISessionService sessionService)
            : base(navigationService, navigationHelper, Log)
        {
            _portfolioRepository = portfolioRepository;
            _sessionService = sessionService;
            _popupManager = popupManager;
            _portfolioDatabase = portfolioDatabase;
            _eventAggregator = eventAggregator;

            // Events for other assets are ignored; only changes to this page's asset reload the
            // list.
            _eventAggregator.GetEvent<ValuationModificationEvent>().Subscribe(x =>
            {
                if (x.Asset.AssetId == _asset.AssetId)
                {
                    RefreshValuations();
                }
            });

            AmountText = new ReactiveProperty<string>();
        }

        public ICommand CreateValuationCommand => new DelegateCommand(OnCreateValuationTapped);
        public ICommand ItemActionCommand => new DelegateCommand<ValuationModel>(OnItemAction);

        public ReactiveProperty<string> AmountText { get; }

        public ObservableCollection<ValuationModel> ValuationsList
        {
            get => _valuationsList;
            set
            {
                _valuationsList = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Once data is ready, selecting a row opens the editor and then clears the selection, so
        /// the same row can be tapped again. The nested set with null raises the change but does
        /// not reopen the editor.
        /// </summary>
        public ValuationModel SelectedValuation
        {
            get => _selectedValuation;
            set
            {
                _selectedValuation = value;
                RaisePropertyChanged();
                if (IsDataInit && value != null)
                {
                    OnEdit(value);
                    SelectedValuation = null;
                }
            }
        }

        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            Title.Value = "Edit historical entries";

            parameters.TryGetValue("portfolioId", out int portfolioId);
            parameters.TryGetValue("assetId", out int assetModelId);

            _portfolio = _portfolioRepository.GetPortfolio(portfolioId);
            _asset = _portfolio.GetAsset(assetModelId);

            // Initialize assigns _asset before this first await, so OnNavigatedTo can use it while
            // the valuations are still loading.
            var valuations = await _asset.GetAllValuationsAsync();

            ValuationsList = new ObservableCollection<ValuationModel>(valuations);

            var selectedAssetType = _asset.IsManual.Value ? AssetType.Manual : _asset.TradingExchangeCode == Currencies.CryptoExchange ? AssetType.Crypto : AssetType.Stock;
            // Crypto gets "Quantity", manual gets "Amount" and stock gets "Shares". The popups
            // receive this label.
            AmountText.Value = selectedAssetType == AssetType.Crypto ? "Quantity" : selectedAssetType == AssetType.Manual ? "Amount" : "Shares";
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            _sessionService.TrackEvent("Opening edit historical entries page", _asset.AssetCategory);

            IsDataInit = true;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Prism passes parameters back after back navigation, so we just put them back in
            parameters.Add("portfolioId", _asset.Portfolio.PortfolioId);
            parameters.Add("assetId", _asset.AssetId);
        }

        private void OnCreateValuationTapped()
        {
            // Passing null as the valuation opens the popup for a new entry; OnEdit passes the
            // existing one instead.
            _popupManager.OpenCreateNewValuationPopup(NavigationService, NavigationHelper, _asset, AmountText.Value, null);
        }

        private async void OnItemAction(ValuationModel valuation)
        {
            if (valuation.Action == ValuationActionEnum.Delete)
            {
                // Deleting is refused while one entry or fewer is listed.
                if (ValuationsList.Count <= 1)
                {
                    await UserDialogs.Instance.AlertAsync("You can't delete the last entry", "Attention", "Ok");
                    return;
                }

                if (await UserDialogs.Instance.ConfirmAsync("Are you sure you want to delete this entry?", "Deleting historical entry", "Delete", "Cancel"))
                {
                    // The list is not changed here; it is reloaded only by the modification event
                    // handler.
                    await valuation.Delete();
                }
            }
        }

        private void OnEdit(ValuationModel valuation)
        {
            _popupManager.OpenCreateNewValuationPopup(NavigationService, NavigationHelper, _asset, AmountText.Value, valuation);
        }

        private async void RefreshValuations()
        {
            var valuations = await _asset.GetAllValuationsAsync();
            // A new collection replaces the old one, and the setter raises the change so the bound
            // list rebinds.
            ValuationsList = new ObservableCollection<ValuationModel>(valuations);
        }
    }
}
