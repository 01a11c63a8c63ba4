/*
 * Base for navigable view models: it stores the navigation service and helper for subclasses, logs
 * each initialize and navigation callback with the concrete type name, and keeps a flag that is
 * true between OnNavigatedTo and OnNavigatedFrom.
 */
using Prism.Mvvm;
using Reactive.Bindings;
using Prism.Commands;
using Prism.Navigation;
using ValtaVik.Navigation;
using ValtaVik.Services.Logging;

namespace ValtaVik.ViewModels.Base
{
    public class BaseViewModel : BindableBase, INavigationAware, IInitialize
    {
        protected readonly INavigationService NavigationService;
        protected readonly NavigationHelper NavigationHelper;
        private readonly ILog _log;

        private bool _isDataInit;

        /// <summary>
        /// Only this class can write it. Subclasses and views read it through IsNavigatedTo, so
        /// only the navigation callbacks change it.
        /// </summary>
        private ReactiveProperty<bool> _isNavigatedTo = new ReactiveProperty<bool>();

        public BaseViewModel(
            INavigationService navigationService,
            NavigationHelper navigationHelper,
            ILog log)
        {
            NavigationService = navigationService;
            NavigationHelper = navigationHelper;
            _log = log;

            Title = new ReactiveProperty<string>();
            IsNavigatedTo = _isNavigatedTo.ToReadOnlyReactiveProperty();
            
        }

        public ReactiveProperty<string> Title { get; }
        public ReadOnlyReactiveProperty<bool> IsNavigatedTo { get; }

        /// <summary>
        /// Raises a change notification on every set, even when the value is unchanged.
        /// </summary>
        public bool IsDataInit
        {
            get => _isDataInit;
            set
            {
                _isDataInit = value;

                RaisePropertyChanged(nameof(IsDataInit));
            }
        }

        public virtual void Initialize(INavigationParameters parameters)
        {
            _log.Info($"Initializing {GetType()}", nameof(Initialize));
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            _log.Info($"NavigatedFrom {GetType()}", nameof(OnNavigatedFrom));

            _isNavigatedTo.Value = false;
        }

        /// <summary>
        /// An override that skips the base call leaves IsNavigatedTo unchanged and loses the log
        /// entry.
        /// </summary>
        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            _log.Info($"NavigatedTo {GetType()}", nameof(OnNavigatedTo));

            _isNavigatedTo.Value = true;
        }
    }
}
