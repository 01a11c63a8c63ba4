/*
 * Drives a portfolio form in two modes held by IsCreate. Create mode starts from navigation with
 * mode "new", which fills defaults from settings and the repository; SaveCommand then creates a
 * portfolio through the repository and navigates to it. Edit mode comes from
 * CreateEditPortfolioViewModel, which copies an existing portfolio into the reactive fields and
 * then clears IsCreate. From then on any change to Name, Currency, Index, ShowNameOrTickers or
 * ExcludeFromTotal saves straight into that portfolio. Delete works on the edited portfolio,
 * reminding the user of the newest backup before asking for confirmation.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Reactive.Bindings;
using Serilog;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.Services.Backup;
using ValtaVik.Services.Store;
using ValtaVik.Utilities;
using ValtaVik.Utilities.Extensions;
using ValtaVik.Utilities.StaticData;
using Xamarin.Forms;
using SolroTor.Shared.Extensions;

namespace ValtaVik.ViewModels
{
    public class NewPortfolioViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        private readonly IPortfolioRepository _portfolioRepository;
        private readonly INavigationService _navigationService;
        private readonly Services.Session.ISessionService _sessionService;
        private readonly NavigationHelper _navigationHelper;
        private readonly ISettings _settings;
        private readonly IBackupService _backupService;
        private readonly IStoreService _storeService;
        /// <summary>
        /// The portfolio being edited; it is set only by CreateEditPortfolioViewModel, and Save
        /// uses it in edit mode while Delete always uses it.
        /// </summary>
        private PortfolioModel _editModel;
        /// <summary>
        /// Kept as a plain field rather than a reactive property, so it is not part of the
        /// auto-save stream and ExcludeFromTotal saves on its own.
        /// </summary>
        private bool _excludeFromTotal;

        public static NewPortfolioViewModel Instance { get; }

        public static NewPortfolioViewModel CreateEditPortfolioViewModel(PortfolioModel portfolio,
            IPortfolioRepository portfolioRepository,
            Services.Session.ISessionService sessionService, INavigationService navigationService,
            NavigationHelper navigationHelper, ISettings settings,
           IBackupService backupService, IStoreService storeService,
            Page view)
        {
            // Nested initializers such as Name = {Value = ...} set Value on the properties the
            // constructor already created. IsCreate is still true while they run, so these copies
            // pass through the auto-save stream without saving.
            var vm = new NewPortfolioViewModel(portfolioRepository,
                navigationService, sessionService, navigationHelper,
                settings, backupService, storeService)
            {
                _editModel = portfolio,
                Name = {Value = portfolio.Name.Value},
                Currency = {Value = portfolio.Currency.Value},
                Index = {Value = portfolio.Index.Value},
                _excludeFromTotal = portfolio.ExcludeFromTotal.Value,
                ShowNameOrTickers = {Value = portfolio.ShowNameOrTickers.Value},
            };
            vm.RaisePropertyChanged(nameof(SelectedCurrency));
            // Switching to edit mode only after the copy matters. IsCreate is not a source of the
            // auto-save stream, so this change saves nothing, but the next edit to any of the four
            // sources does.
            vm.IsCreate.Value = false;
            vm.View = view;
            return vm;
        }

        public NewPortfolioViewModel(IPortfolioRepository portfolioRepository,
            INavigationService navigationService,
            Services.Session.ISessionService sessionService, NavigationHelper navigationHelper, ISettings settings,
            IBackupService backupService, IStoreService storeService)
        {
            _portfolioRepository = portfolioRepository;
            _navigationService = navigationService;
            _sessionService = sessionService;
            _navigationHelper = navigationHelper;
            _settings = settings;
            _backupService = backupService;
            _storeService = storeService;

            IsCreate = new ReactiveProperty<bool>(true);
            
            Name = new ReactiveProperty<string>();
            Currency = new ReactiveProperty<string>();
            ShowNameOrTickers = new ReactiveProperty<Models.Settings.ShowNameOrTickers>();
            Index = new ReactiveProperty<int>();
            IsSaving = new ReactiveProperty<bool>();

            Currency.Subscribe(x => RaisePropertyChanged(nameof(SelectedCurrency)));
            ShowNameOrTickers.Subscribe(x => RaisePropertyChanged(nameof(SelectedShowNameOrTickersViewModel)));

            // Auto-save for edit mode: each change of the four sources emits the current IsCreate,
            // and only false passes on to Save. In create mode, typing a name emits true and is
            // dropped.
            Observable
                .CombineLatest(Name, Currency, Index, ShowNameOrTickers,
                    (name, currency, index, showNamesOrTicker) => IsCreate.Value)
                .Where(isCreate => !isCreate)
                .Subscribe(isCreate => Save());

            // Enables SaveCommand only while the name is non-empty and no save is running. An
            // empty name gives false; a name of "Home" gives false during a save and true once
            // Save clears IsSaving.
            CanSave = Observable.CombineLatest(Name, IsCreate, IsSaving,
                    (name, isCreate, isSaving) => !string.IsNullOrEmpty(name) && !isSaving)
                .ToReadOnlyReactiveProperty();

            SaveCommand = new ReactiveCommand(CanSave);
            SaveCommand.Subscribe(Save);

            DeleteCommand = new DelegateCommand(Delete);

            IsCreate.Value = true;
        }

        public Page View { get; set; }

        public string CommitText
        {
            get
            {
                if (IsCreate.Value)
                {
                    return "Create";
                }

                return "Update";
            }
        }

        public string ToolbarText
        {
            get
            {
                if (IsCreate.Value)
                {
                    return "Create portfolio";
                }

                return "Update portfolio";
            }
        }

        public ReactiveProperty<bool> IsCreate { get; }
        public ReactiveProperty<string> Name { get; }
        private ReactiveProperty<bool> IsSaving { get; }
        private ReadOnlyReactiveProperty<bool> CanSave { get; }

        public CurrencyViewModel SelectedCurrency
        {
            get
            {
                // Returns null when no currency code is set or the code is not in the
                // available-currencies dictionary. The setter stores the chosen entry's code, or
                // null when nothing is chosen.
                if (Currency.Value == null || !Utilities.StaticData.Currencies.AvailableCurrenciesDict.TryGetValue(Currency.Value, out var currency))
                {
                    return null;
                }

                return currency;
            }
            set { Currency.Value = value?.Code; }
        }

        public ShowNamesOrTickersViewModel SelectedShowNameOrTickersViewModel
        {
            // Picks the first helper entry whose value equals the current setting, or null when
            // none matches.
            get { return ShowNamesOrTickersHelper.ShowNamesOrTickersValues.FirstOrDefault(x => (x.Value == ShowNameOrTickers.Value)); }
            set { ShowNameOrTickers.Value = value.Value; }
        }

        public ReactiveProperty<string> Currency { get; }

        public ReactiveProperty<int> Index { get; }
        public ReactiveProperty<Models.Settings.ShowNameOrTickers> ShowNameOrTickers { get; }

        public bool ExcludeFromTotal
        {
            get => _excludeFromTotal;
            set
            {
                // Setting the same value returns early, so there is no save and no notification.
                if (value == _excludeFromTotal)
                {
                    return;
                }

                _excludeFromTotal = value;
                // In edit mode a change saves at once; in create mode the value is only applied
                // when the portfolio is created.
                if (!IsCreate.Value)
                {
                    Save();
                }

                RaisePropertyChanged(nameof(ExcludeFromTotal));
            }
        }

        public ReactiveCommand SaveCommand { get; }
        public DelegateCommand DeleteCommand { get; }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Only "new" mode is handled; edit instances are built through CreateEditPortfolioViewModel
        /// instead.
        /// </summary>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Without a mode parameter nothing is initialised.
            if (!parameters.TryGetValue("mode", out string mode))
            {
                return;
            }

            switch (mode)
            {
                case "new":
                    _sessionService.TrackEvent("Opening new portfolio page");
                    Currency.Value = _settings.Currency.Value;
                    IsCreate.Value = true;
                    // The new portfolio is placed after all existing ones: with three portfolios
                    // it gets index 3.
                    Index.Value = _portfolioRepository.GetPortfolios().Count();
                    _excludeFromTotal = false;
                    return;
            }

            // Any mode other than "new" is logged as an error and leaves the fields unchanged.
            Log.Error("not new mode for OnnavigatedTo on EditPortfolioViewModel");
            
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        private async void Save()
        {
            // IsSaving turns CanSave false, which disables SaveCommand until this save finishes.
            IsSaving.Value = true;
            PortfolioModel model;
            if (IsCreate.Value)
            {
                _sessionService.TrackEvent("Creating new portfolio");
                model = _portfolioRepository.CreateEmptyPortfolio();
            }
            else
            {
                _sessionService.TrackEvent("Saving portfolio");
                model = _editModel;
            }
            
            // In both modes the form values are copied into the model before a single save call.
            model.Name.Value = Name.Value;
            model.Currency.Value = Currency.Value;
            model.Index.Value = Index.Value;
            model.ExcludeFromTotal.Value = _excludeFromTotal;
            model.ShowNameOrTickers.Value = ShowNameOrTickers.Value;
            
            var wasSaved = await model.Save(true);
            // Only a successful create navigates, going to the new portfolio's page through
            // NavigateWithPop; edits stay on the form.
            if (wasSaved && IsCreate.Value)
            {
                await _navigationService.NavigateWithPop(_navigationHelper.GetPortfolioUri(model.PortfolioId, false));
            }

            // Reset whether or not the save succeeded, so the command becomes available again.
            IsSaving.Value = false;
        }

        private async void Delete()
        {
            var backupLabelLastSaved = "";
            // Only the creation times of the available backups are needed, to name the newest one
            // in the warning.
            var backups = _backupService.GetAvailableBackups().Select(x => x.CreationTimeUtc).ToList();

            if (backups.Count == 0)
            {
                backupLabelLastSaved = "You have no backups, consider doing a backup before deleting.\n";
            }
            else
            {
                // When backups exist, the newest creation time, formatted by ToUserDate, goes into
                // the message; with none, the user is told there are no backups.
                var newestBackup = backups.Max();
                backupLabelLastSaved = $"Your latest backup was on {newestBackup.ToUserDate()}, consider doing a backup before deleting.\n";
            }

            var isDeleting = await View.DisplayAlert("Delete " + Name.Value + "?",
                backupLabelLastSaved +
                "Are you sure you want to delete portfolio " + Name.Value +
                "? This will delete all assets belonging to the portfolio and all historical prices from that portfolio from the net worth charts.", "Delete", "No");
            
            
            if (isDeleting)
            {
                _sessionService.TrackEvent("Deleting portfolio");
                // After deleting the edited portfolio the app navigates to the startup address,
                // away from the deleted portfolio's pages.
                await _editModel.Delete();
                var startupPath = _navigationHelper.GetStartupUri();
                await _navigationService.NavigateAsync(startupPath);
            }
        }
    }
}
