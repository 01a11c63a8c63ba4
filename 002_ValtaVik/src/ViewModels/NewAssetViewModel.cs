/*
 * A Prism view model drives a three-step wizard that adds an asset to a portfolio: choose an asset
 * type, search for a market asset (skipped for manual assets), then enter the quantity. Nearly all
 * screen state is made of reactive properties wired together in the constructor. Changing
 * SelectedAssetType, Step, SearchText, Quantity or SelectedServerAsset recomputes step statuses,
 * labels, valuation text and whether saving is allowed. Search text is throttled and sent to the
 * market data service, and only the reply to the latest query reaches AssetsFound. OnNavigatedTo
 * must load the portfolio before Save runs, because Save builds the new asset from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Syncfusion.XForms.ProgressBar;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.Services.MarketDataService;
using ValtaVik.Services.Session;
using ValtaVik.Utilities.StaticData;
using ValtaVik.ViewModels.Asset;
using ValtaVik.ViewModels.EditAsset;

namespace ValtaVik.ViewModels
{
  public class NewAssetViewModel : BindableBase, INavigationAware
  {
    private readonly IPortfolioRepository _portfolioRepository;
    private readonly INavigationService _navigationService;
    private readonly ISessionService _sessionService;
    private readonly IMarketDataService _marketDataService;
    private readonly NavigationHelper _navigationHelper;

    /// <summary>
    /// Stays null until OnNavigatedTo finds a portfolioId, and Save dereferences it.
    /// </summary>
    private PortfolioModel _portfolio;

    public ReadOnlyReactivePropertySlim<string> AssetPriceSummary { get; set; }
    public ReadOnlyReactiveProperty<string> SelectedAssetInfoText { get; }
    public ReadOnlyReactiveProperty<bool> IsSearchingAssets { get; }
    public ReactiveProperty<string> CurrentlySearchingAsset { get; }

    private readonly ReactiveProperty<AssetModel> _asset = new ReactiveProperty<AssetModel>();
    /// <summary>
    /// Private flag that Save raises and clears; it feeds CanCreate so the save button is disabled
    /// while a save is pending.
    /// </summary>
    private ReactiveProperty<bool> IsSaving { get; }
    public NewAssetViewModel(
      IPortfolioRepository portfolioRepository, 
      INavigationService navigationService, 
      ISessionService sessionService,
      IMarketDataService marketDataService,
      NavigationHelper navigationHelper)
    {
      _portfolioRepository = portfolioRepository;
      _navigationService = navigationService;
      _sessionService = sessionService;
      _marketDataService = marketDataService;
      _navigationHelper = navigationHelper;

      Step = new ReactiveProperty<NewAssetScreenStep>();
      IsSaving = new ReactiveProperty<bool>();
      Name = new ReactiveProperty<string>();
      Quantity = new ReactiveProperty<double>();
      SelectedAssetType = new ReactiveProperty<AssetType>(AssetType.Stock);
      SelectedServerAsset = new ReactiveProperty<ServerAsset>();
      // With RaiseLatestValueOnSubscribe, later subscribers such as the Valuation combination
      // receive the current value as soon as they subscribe.
      IsManual = SelectedAssetType.Select(x => x == AssetType.Manual).ToReadOnlyReactiveProperty(mode: ReactivePropertyMode.RaiseLatestValueOnSubscribe);
      IsAssetSearch = SelectedAssetType.Select(x => x != AssetType.Manual).ToReadOnlyReactiveProperty();
      CurrentlySearchingAsset = new ReactiveProperty<string>();
      // True only while the marker holds text longer than MinimumSearchTextLength, so at least two
      // characters. The search pipeline sets the marker when a query starts and clears it when the
      // matching reply arrives.
      IsSearchingAssets = CurrentlySearchingAsset.Select(x => !string.IsNullOrEmpty(x) && x.Length > MinimumSearchTextLength).ToReadOnlyReactiveProperty();
      // Each of the three status projections maps the current Step onto one indicator of the step
      // view; any Step value not listed throws.
      AssetTypeSelectionStepStatus = Step.Select(x =>
      {
        switch (x)
        {
          case NewAssetScreenStep.SelectAssetType: return StepStatus.InProgress;
          case NewAssetScreenStep.FindAutoAsset:   return StepStatus.Completed;
          case NewAssetScreenStep.EnterQuantity:   return StepStatus.Completed;
          default: throw new InvalidOperationException();
        }
      }).ToReadOnlyReactiveProperty();
      AssetDetailsStepStatus = Step.Select(x =>
      {
        switch (x)
        {
          case NewAssetScreenStep.SelectAssetType: return StepStatus.NotStarted;
          case NewAssetScreenStep.FindAutoAsset:   return StepStatus.InProgress;
          case NewAssetScreenStep.EnterQuantity:   return StepStatus.Completed;
          default: throw new InvalidOperationException();
        }
      }).ToReadOnlyReactiveProperty();
      AssetAmountStepStatus = Step.Select(x =>
      {
        switch (x)
        {
          case NewAssetScreenStep.SelectAssetType: return StepStatus.NotStarted;
          case NewAssetScreenStep.FindAutoAsset:   return StepStatus.NotStarted;
          case NewAssetScreenStep.EnterQuantity:   return StepStatus.InProgress;
          default: throw new InvalidOperationException();
        }
      }).ToReadOnlyReactiveProperty();

      AssetsFound = new ReactiveProperty<IReadOnlyList<ServerAsset>>();
      SearchText = new ReactiveProperty<string>();

      // CombineLatest emits on a change to either the text or the type, and Throttle waits for 700
      // ms of quiet. Typing "T", "TS", "TSL" quickly therefore runs one query, for "TSL". Each
      // query becomes a Task that the subscriber awaits on the UI dispatcher.
      SearchText.CombineLatest(SelectedAssetType, (text, assetType) => new { text, assetType })
        .Throttle(TimeSpan.FromMilliseconds(700))
        .Select(async pair =>
        {
          try
          {
            // Records which text is in flight, so a slower reply to an older query can be
            // recognised and dropped.
            CurrentlySearchingAsset.Value = pair.text;
            // Blank text is skipped except for Crypto, where an empty query still runs so the grid
            // can list assets at once. Text of one character, such as "T", returns an empty list
            // without calling the service.
            if ((string.IsNullOrWhiteSpace(pair.text) && SelectedAssetType.Value != AssetType.Crypto) ||
                (!string.IsNullOrEmpty(pair.text) && pair.text.Length <= MinimumSearchTextLength))
            {
              return new List<ServerAsset>();
            }

            // Stock searches stocks; every other type sends a crypto search.
            var results = await _marketDataService.GetAssets(pair.text, pair.assetType == AssetType.Stock ? AssetSearchType.Stock : AssetSearchType.Crypto);

            // If the marker changed during the await, a newer query has started; returning null
            // makes the subscriber leave AssetsFound untouched.
            if (CurrentlySearchingAsset.Value == pair.text)
            {
              CurrentlySearchingAsset.Value = null;
            }
            else
            {
              return null; // Already another push.
            }

            // Results without an exchange name are dropped; the rest are mapped to ServerAsset
            // with the friendly exchange name filled in.
            return results.Where(x => x.ExchangeName != null).Select(serverAsset => new ServerAsset
            {
              AssetCode = serverAsset.AssetCode,
              LastPrice = serverAsset.LatestPrice,
              Name = serverAsset.Description,
              TradingExchangeCode = serverAsset.ExchangeName,
              TradingExchangeName = Exchanges.ExchangeCodeToFriendlyName(serverAsset.ExchangeName),
              Currency = serverAsset.Currency
            }).ToList();
          }
          catch (Exception)
          {
            // Any failure, including from the market data service, shows an empty result list and
            // does not end the stream. An exception escaping here would fault the Task and stop
            // later searches from being shown. As above, only the current search clears the
            // marker; a stale one is ignored.
            if (CurrentlySearchingAsset.Value != pair.text)
            {
              return null;
            }
            CurrentlySearchingAsset.Value = null;
            return new List<ServerAsset>();
          }
        })
        .ObserveOnUIDispatcher()
        .Subscribe(async x =>
        {
          // A null list means a stale reply, so the previous results stay on screen.
          var foundAssets = await x;
          if (foundAssets != null)
          {
            AssetsFound.Value = foundAssets;
          }
        });

        // Saving is blocked while a save runs. Manual assets need a non-empty name and a non-zero
        // quantity. Searched assets need a non-zero quantity and a selected server asset, so a
        // quantity of -3 is accepted but 0 is not.
        CanCreate = SelectedAssetType.CombineLatest(Name, Quantity, SelectedServerAsset, IsSaving, (selectedAssetType, name, quantity, selectedServerAsset, isSaving) =>
        {
          if (isSaving)
            return false;

          return selectedAssetType == AssetType.Manual
            ? !String.IsNullOrEmpty(name) && quantity != 0
            : quantity != 0 && selectedServerAsset != null;
        }).ToReadOnlyReactivePropertySlim();

        // The command can execute only while CanCreate is true, and Save(true) navigates back
        // after a successful save.
        SaveCommand = CanCreate.ToReactiveCommand();
        SaveCommand.Subscribe(() => Save(true));
        
        // Switch follows the price stream of whichever asset is newest. StartWith supplies a
        // default PricePoint so the Valuation combination can emit before any asset exists.
        var lastAssetPrice = _asset.Where(x => x != null)
          .Select(x => x.LastAssetPrice)
          .Switch()
          .StartWith(default(PricePoint));

        // Manual assets show no valuation. A creatable searched asset shows quantity times last
        // price in its currency, so 10 shares at 25.5 gives 255. Otherwise a hint asks for the
        // missing input.
        Valuation = IsManual.CombineLatest(CanCreate, Quantity, SelectedServerAsset, lastAssetPrice, (isManual, canCreate, quantity, selectedServerAsset, lastAssetPrice) =>
        {
          if (isManual)
            return "";

          if (canCreate)
          {
            if (selectedServerAsset != null)
            {
              return Currencies.ToUserPresentationText(quantity * selectedServerAsset.LastPrice, selectedServerAsset.Currency, false);
            }

            return "";
          }

          if (Quantity.Value != 0)
            return "Find and select your asset above";

          return SelectedAssetType.Value == AssetType.Stock ? "Enter amount of shares owned above" : "Enter amount of crypto owned above";
        }).ToReadOnlyReactiveProperty();

        ValuationText = Valuation.Select(x => string.IsNullOrEmpty(x) ? "" : "Valuation: " + x).ToReadOnlyReactiveProperty();

        Title = "Create new asset";

        AmountLabel = SelectedAssetType.Select(x => x == AssetType.Stock ? "Shares owned" : "Amount owned").ToReadOnlyReactiveProperty();
        AssetPlaceHolderText = SelectedAssetType.Select(x => x == AssetType.Stock ? "eg. TSLA or QQQ" : "eg. BTC, Ethereum").ToReadOnlyReactiveProperty();

        SelectAssetTypeCommand = new DelegateCommand<object>(SelectAssetType);
        StepViewTappedCommand = new DelegateCommand<StepTappedEventArgs>(StepViewTapped);

        // The visibility rule matches the search rule above: crypto always shows the grid, while
        // stocks need non-blank text.
        ShowAssetResultsGrid = SearchText.CombineLatest(SelectedAssetType, (searchText, assetType) => assetType == AssetType.Crypto || !String.IsNullOrWhiteSpace(searchText))
          .ToReadOnlyReactiveProperty();

        SelectedAssetInfoText = SelectedServerAsset.Select(x =>
        {
          if (x == null)
          {
            return "Select an asset above to proceed";
          }

          if (SelectedAssetType.Value == AssetType.Stock)
          {
            // Falls back to the raw exchange code when the code is not in the exchange table.
            var exchangeName = Exchanges.All.TryGetValue(x.TradingExchangeCode, out var name)
              ? name
              : x.TradingExchangeCode;
            
            return $"Proceed with {exchangeName} - {x.Name}";
          }

          return $"Proceed with {x.Name}";
        }).ToReadOnlyReactiveProperty(string.Empty);

        // Same lookup and fallback as above, giving an empty string when nothing is selected.
        FullExchangeName = SelectedServerAsset.Select(x => 
          x != null && Exchanges.All.TryGetValue(x.TradingExchangeCode, out var name) ? name : x?.TradingExchangeCode ?? "")
          .ToReadOnlyReactiveProperty();

        AssetPriceSummary = SelectedServerAsset.Select(x => x == null
            ? ""
            : $"{x.LastPrice} {x.Currency}")
          .ToReadOnlyReactivePropertySlim();

        // Back is enabled on the search and quantity steps. The true argument lets it start
        // enabled until the first status value arrives.
        GoBackCommand = AssetDetailsStepStatus.CombineLatest(AssetAmountStepStatus, (a, b) => a == StepStatus.InProgress || b == StepStatus.InProgress)
          .ToReactiveCommand(true);
        GoBackCommand.Subscribe(GoBack);

        // Next is enabled only once an asset is selected; StartWith(false) keeps it disabled from
        // the start.
        GoNextCommand = SelectedServerAsset.Select(x => x != null)
          .StartWith(false)
          .ToReactiveCommand(true);
        GoNextCommand.Subscribe(GoNext);

        // The two quantity inputs share the third step, and the asset type decides which one is
        // visible.
        IsAutoAssetQuantityVisible = SelectedAssetType.CombineLatest(Step, (assetType, step) => 
          step == NewAssetScreenStep.EnterQuantity && assetType != AssetType.Manual).ToReadOnlyReactiveProperty();
        IsManualQuantityVisible = SelectedAssetType.CombineLatest(Step, (assetType, step) => 
          step == NewAssetScreenStep.EnterQuantity && assetType == AssetType.Manual).ToReadOnlyReactiveProperty();
    }

    public ReactiveProperty<AssetType> SelectedAssetType { get; }
    public ReactiveProperty<NewAssetScreenStep> Step { get; }
    public ReadOnlyReactiveProperty<string> FullExchangeName { get; }
    public ReactiveProperty<ServerAsset> SelectedServerAsset { get; }
    public string Title { get; }
    public ReactiveCommand SaveCommand { get; }
    public ReadOnlyReactiveProperty<bool> IsManual { get; }
    public ReadOnlyReactiveProperty<bool> IsAssetSearch { get; }
    public ReactiveProperty<string> Name { get; }
    public ReactiveProperty<double> Quantity { get; }
    public ReadOnlyReactiveProperty<bool> IsAutoAssetQuantityVisible { get; }
    public ReadOnlyReactiveProperty<bool> IsManualQuantityVisible { get; }

    /// <summary>
    /// Turns the stored currency code into an entry of AvailableCurrencies, or null when no code is
    /// set or none matches. Setting null is ignored, so the previous code stays.
    /// </summary>
    public CurrencyViewModel Currency
    {
      get => string.IsNullOrEmpty(_currency)
        ? null
        : Currencies.AvailableCurrencies.FirstOrDefault(x => x.Code == _currency);
      set
      {
        if (value == null)
          return;

        _currency = value.Code;
      }
    }

    public ReadOnlyReactivePropertySlim<bool> CanCreate { get; }
    public ReadOnlyReactiveProperty<string> AssetPlaceHolderText { get; }
    public ReadOnlyReactiveProperty<string> Valuation { get; }
    public ReadOnlyReactiveProperty<string> ValuationText { get; }
    public ReadOnlyReactiveProperty<string> AmountLabel { get; }
    public ReactiveProperty<string> SearchText { get; }
    public ReactiveProperty<IReadOnlyList<ServerAsset>> AssetsFound { get; }
    public ICommand SelectAssetTypeCommand { get; }
    public ICommand StepViewTappedCommand { get; }
    public ReadOnlyReactiveProperty<StepStatus> AssetTypeSelectionStepStatus { get; set; }
    public ReadOnlyReactiveProperty<StepStatus> AssetDetailsStepStatus { get; set; }
    public ReadOnlyReactiveProperty<StepStatus> AssetAmountStepStatus { get; set; }
    public ReactiveCommand GoNextCommand { get; set; }
    public ReactiveCommand GoBackCommand { get; set; }
    public ReadOnlyReactiveProperty<bool> ShowAssetResultsGrid { get; }
    public static NewAssetViewModel DesignInstance{ get; }

    /// <summary>
    /// Tapping the first indicator always restarts the wizard. The second responds only after the
    /// type step is finished, and manual assets have no search step, so they return to step 1.
    /// Other indexes are ignored.
    /// </summary>
    private void StepViewTapped(StepTappedEventArgs tappedEventArgs)
    {
      if (tappedEventArgs.Index == 0)
      {
        GoToStep1();
      }
      else if (tappedEventArgs.Index == 1)
      {
        if (AssetTypeSelectionStepStatus.Value != StepStatus.InProgress)
        {
          if (SelectedAssetType.Value == AssetType.Manual)
          {
            GoToStep1();
          }
          else
          {
            GoToStep2();
          }
        }
      }
    }

    /// <summary>
    /// Steps back one stage. A manual asset skips the search step on the way back, as it does going
    /// forward.
    /// </summary>
    private void GoBack()
    {
      if (Step.Value == NewAssetScreenStep.EnterQuantity)
      {
        if (SelectedAssetType.Value == AssetType.Manual)
        {
          GoToStep1();
        }
        else
        {
          GoToStep2();
        }
      }
      else if (Step.Value == NewAssetScreenStep.FindAutoAsset)
      {
        GoToStep1();
      }
    }

    /// <summary>
    /// Clears the quantity and name but keeps SelectedServerAsset and SearchText, so the earlier
    /// pick and results are still shown.
    /// </summary>
    private void GoToStep2()
    {
      Step.Value = NewAssetScreenStep.FindAutoAsset;
      Quantity.Value = 0;
      Name.Value = "";
    }

    /// <summary>
    /// Full reset: clearing SelectedServerAsset also disables Next and empties the selected-asset
    /// texts.
    /// </summary>
    private void GoToStep1()
    {
      Step.Value = NewAssetScreenStep.SelectAssetType;
      SelectedServerAsset.Value = null;
      SearchText.Value = "";
      Name.Value = "";
      Quantity.Value = 0;
    }

    /// <summary>
    /// Entering the quantity step pre-fills the name for searched assets and clears it for manual
    /// ones.
    /// </summary>
    private void GoNext()
    {
      if (SelectedAssetType.Value == AssetType.Manual)
      {
        Name.Value = "";
      }
      else
      {
        // Duplicate the chosen search name.
        Name.Value = SelectedServerAsset.Value?.Name ?? "";
      }

      Step.Value = NewAssetScreenStep.EnterQuantity;
    }

    /// <summary>
    /// The command parameter must be a boxed AssetType, or the cast throws. Manual assets go
    /// straight to the quantity step.
    /// </summary>
    private async void SelectAssetType(object assetTypeObj)
    {
      SelectedAssetType.Value = (AssetType)assetTypeObj;

      if (SelectedAssetType.Value == AssetType.Manual)
      {
        Step.Value = NewAssetScreenStep.EnterQuantity;
      }
      else
      {
        Step.Value = NewAssetScreenStep.FindAutoAsset;
      }
    }

    /// <summary>
    /// IsSaving is set first so CanCreate disables SaveCommand during the await. It is reset when
    /// the save fails, so the user can try again.
    /// </summary>
    private async void Save(bool navigateAway)
    {
      IsSaving.Value = true;
      
      var newAsset = _portfolio.CreateEmptyAsset();
      newAsset.IsManual.Value = SelectedAssetType.Value == AssetType.Manual;
      newAsset.Quantity.Value = Quantity.Value;

      // IsManual is derived from SelectedAssetType, so this branch matches the flag set above. A
      // manual asset takes the typed name and the portfolio's currency code.
      if (IsManual.Value)
      {
        newAsset.Name.Value = Name.Value;
        newAsset.Currency.Value = _currency;
      }
      else
      {
        // The key joins exchange code and asset code with a colon, so exchange "XNAS" and code
        // "TSLA" give "XNAS:TSLA".
        newAsset.AutoKey.Value = SelectedServerAsset.Value.TradingExchangeCode + ":" + SelectedServerAsset.Value.AssetCode;
        newAsset.Currency.Value = SelectedServerAsset.Value.Currency;
        newAsset.Name.Value = SelectedServerAsset.Value.Name;
        newAsset.InitialLastPrice = SelectedServerAsset.Value.LastPrice;
      }

      // Navigation happens only when the save succeeds and navigateAway is true; in every other
      // case IsSaving is cleared, which re-enables SaveCommand.
      if (await newAsset.Save(true) && navigateAway)
      {
        await _navigationService.GoBackAsync();
      }
      else
      {
        IsSaving.Value = false;
      }
    }

    /// <summary>
    /// Search text of this length or shorter never reaches the market data service.
    /// </summary>
    private const int MinimumSearchTextLength = 1;

    // These need to be overriden if IsManual is false
    private string _currency;

    public async void OnNavigatedFrom(INavigationParameters parameters)
    {
    }

    /// <summary>
    /// Without a portfolioId the page sends the user to the dashboard. Otherwise it loads the
    /// portfolio and copies its currency as the default for manual assets.
    /// RaisePropertyChanged(null) tells bindings that every property changed, so plain properties
    /// such as Currency are read again.
    /// </summary>
    public async void OnNavigatedTo(INavigationParameters parameters)
    {
      if (!parameters.TryGetValue<int>("portfolioId", out var portfolioId))
      {
        await _navigationService.NavigateAsync(_navigationHelper.GetDashboardUri());
        return;
      }

      _portfolio = _portfolioRepository.GetPortfolio(portfolioId);
      _currency = _portfolio.Currency.Value;

      _sessionService.TrackEvent("Opening new asset page");

      RaisePropertyChanged(null);
    }

    /// <summary>
    /// Nothing is prepared here; all setup waits for OnNavigatedTo.
    /// </summary>
    public void OnNavigatingTo(INavigationParameters parameters)
    {
    }
  }
}
