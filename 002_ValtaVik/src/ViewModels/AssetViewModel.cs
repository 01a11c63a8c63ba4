/*
 * Presents one AssetModel to the UI. The constructor subscribes to the model's reactive values and
 * turns each change into a PropertyChanged notification for the matching property here. The Name,
 * Quantity and Index setters write back into the model and save it. All of those subscriptions go
 * into one CompositeDisposable that OnNavigatedFrom disposes, after which model changes no longer
 * notify this view model. EditCommand navigates to the edit page for the asset, and DeleteCommand
 * asks the hosting page for confirmation before deleting the model.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Reactive.Bindings.Extensions;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.Utilities;
using ValtaVik.Utilities.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValtaVik.ViewModels
{
    public class AssetViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        private readonly INavigationService _navigationService;
        private readonly NavigationHelper _navigationHelper;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPortfolioRepository _portfolioRepository;
        private Services.Session.ISessionService _sessionService;
        private readonly Page _view;
        
        private bool _isExpanded;
        /// <summary>
        /// Collects the constructor's model subscriptions so they can be released together in
        /// OnNavigatedFrom.
        /// </summary>
        private readonly CompositeDisposable _disposable;


        public AssetViewModel(INavigationService navigationService, NavigationHelper navigationHelper,
            Services.Session.ISessionService sessionService, IEventAggregator eventAggregator, IPortfolioRepository portfolioRepository, Page view, AssetModel assetModel)
        {
            _navigationService = navigationService;
            _navigationHelper = navigationHelper;
            _eventAggregator = eventAggregator;
            _portfolioRepository = portfolioRepository;
            _sessionService = sessionService;
            _view = view;
            _portfolioRepository = portfolioRepository;
            _disposable = new CompositeDisposable();
            Asset = assetModel;
            EditCommand = new DelegateCommand(Edit);
            DeleteCommand = new DelegateCommand(Delete);
            
            NewValuation = new ValuationViewModel(_portfolioRepository, this.Asset);
            LastValuations = new ObservableCollection<ValuationViewModel>();

            // Quantity feeds both the raw value and its formatted text, so both names are raised.
            Asset.Quantity.Subscribe(x =>
            {
                RaisePropertyChanged(nameof(Quantity));
                RaisePropertyChanged(nameof(QuantityDescription));
            }).AddTo(_disposable);
            // Currency only affects QuantityDescription, which uses it when formatting manual
            // assets.
            Asset.Currency.AsObservable().Subscribe(x =>
                RaisePropertyChanged(nameof(QuantityDescription))).AddTo(_disposable);

            Asset.Name.Subscribe(x =>
                RaisePropertyChanged(nameof(Name))).AddTo(_disposable);
            Asset.DisplayName.Subscribe(x =>
                RaisePropertyChanged(nameof(DisplayName))).AddTo(_disposable);
            // The notification is posted to the main thread instead of being raised on the thread
            // that produced the value, so bindings are updated from the UI thread.
            assetModel.ValuationInPortfolioCurrencyDisplayText.AsObservable().Subscribe(x =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    RaisePropertyChanged(nameof(ValuationInPortfolioCurrencyDisplayText));
                });
            }).AddTo(_disposable);
        }

        public ValuationViewModel NewValuation { get; }
        public ObservableCollection<ValuationViewModel> LastValuations { get; }
        public AssetModel Asset { get; }
        public DelegateCommand EditCommand { get; }
        public DelegateCommand DeleteCommand { get; }

        public string Name
        {
            get => Asset.Name.Value;
            set
            {
                Asset.Name.Value = value;
                _sessionService.TrackEvent("Updating asset name");
                // The save is not awaited; the continuation given to ThenOnUiThread calls
                // RaisePropertyChanged with no argument, which raises "Name" through the
                // caller-member name.
                _ = Asset.Save(false).ThenOnUiThread(() => RaisePropertyChanged());
            }
        }

        public string DisplayName => Asset.DisplayName.Value;

        public double Quantity
        {
            get => Asset.Quantity.Value;
            set
            {
                Asset.Quantity.Value = value;
                // Unlike the name change, the quantity change is tracked with the asset category
                // and saved with true rather than false.
                _sessionService.TrackEvent("Updating asset quantity", Asset.AssetCategory);
                _ = Asset.Save(true).ThenOnUiThread(() => RaisePropertyChanged());
            }
        }

        public string QuantityDescription
        {
            // Manual assets show the quantity as currency text. Otherwise crypto keeps up to six
            // decimals and everything else up to three, with trailing zeros dropped: 1.23456789
            // shows as 1.234568 for crypto and 1.235 otherwise, and 2.5 stays 2.5.
            get
            {
                if (Asset.IsManual.Value)
                {
                    return Utilities.StaticData.Currencies.ToUserPresentationText(Quantity, Asset.Currency.Value);
                }

                if (Asset.IsCrypto)
                {
                    return Quantity.ToString("0.######");
                }

                return Quantity.ToString("0.###");
            }
        }

        public int Index
        {
            get => Asset.Index.Value;
            set
            {
                Log.Info($"Setting index of {Name} to {value}");
                // Writes the new position into the model and starts a save without awaiting it or
                // raising a change notification.
                Asset.Index.Value = value;
                Asset.Save(false);
            }
        }

        public string ValuationInPortfolioCurrencyDisplayText => Asset.ValuationInPortfolioCurrencyDisplayText.Value;

        public bool IsArchived => Asset.IsArchived.Value;
        
        private async void Delete()
        {
            // The alert is shown on the page given to the constructor; choosing "No" leaves the
            // asset untouched.
            var isDeleting = await _view.DisplayAlert("Delete " + Name + "?",
                "Are you sure you want to delete " + Name +
                "? This action cannot be undone.", "Delete", "No");
            if (isDeleting)
            {
                _sessionService.TrackEvent("Deleting asset", Asset.AssetCategory);

                await Asset.Delete();
            }
        }

        private async void Edit()
        {
            // The edit page address is built by NavigationHelper from this asset.
            var editAssetUri = _navigationHelper.GetEditAssetUri(Asset);
            await _navigationService.NavigateAsync(editAssetUri);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Releases every model subscription, so leaving the page stops all further
            // notifications from this instance.
            _disposable.Dispose();
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        private static readonly Services.Logging.ILog Log =
            new Services.Logging.Log<AssetViewModel>();
    }
}
