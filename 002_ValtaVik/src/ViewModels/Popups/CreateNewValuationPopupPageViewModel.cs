/*
 * Backs a popup that adds or edits a dated quantity entry for an asset. A null valuation starts a
 * new entry dated today; otherwise the date and quantity are prefilled and the valuation's Id is
 * kept for the edit. Saving rejects a date that another valuation of the asset already has, then
 * any date before MinDate. Otherwise it saves a freshly created valuation, flags success and
 * closes the popup.
 */
using System;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Navigation;
using Reactive.Bindings;
using Rg.Plugins.Popup.Services;
using ValtaVik.Enums;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.Services.Logging;
using ValtaVik.ViewModels.Base;

namespace ValtaVik.ViewModels.Popups
{
    public class CreateNewValuationPopupPageViewModel : BaseViewModel
    {
        private static readonly ILog Log = new Log<CreateNewValuationPopupPageViewModel>();

        private ValuationModel _valuation;
        private AssetModel _asset;

        private bool _isSuccesful;

        public CreateNewValuationPopupPageViewModel(
            INavigationService navigationService, 
            NavigationHelper navigationHelper,
            AssetModel asset,
            string amountText,
            ValuationModel valuation) 
            : base(navigationService, navigationHelper, Log)
        {
            _asset = asset;

            Date = new ReactiveProperty<DateTime>();
            Quantity = new ReactiveProperty<double>();
            AmountText = new ReactiveProperty<string>(amountText);

            // MaxDate is DateTime.MaxValue, so the picker has no practical upper bound.
            MinDate = new ReactiveProperty<DateTime> (new DateTime(2020, 11, 1));
            MaxDate = new ReactiveProperty<DateTime> (DateTime.MaxValue);


            if (valuation == null)
            {
                Date.Value = DateTime.Today;
            }
            else
            {
                _valuation = valuation;

                Date.Value = valuation.Date;
                Quantity.Value = valuation.Quantity;
            }
        }

        public DelegateCommand SaveCommand => new DelegateCommand(OnSaveCommandTapped);

        public bool IsSuccesful 
        {
            get => _isSuccesful;
            set
            {
                _isSuccesful = value;

                RaisePropertyChanged(nameof(IsSuccesful));
            } 
        }

        public ReactiveProperty<string> AmountText { get; }
        public ReactiveProperty<DateTime> MinDate { get; }
        public ReactiveProperty<DateTime> MaxDate { get; }
        public ReactiveProperty<DateTime> Date { get; }
        public ReactiveProperty<double> Quantity { get; }

        private async void OnSaveCommandTapped()
        {
            // Edit mode exists only when a valuation was passed in; its Id is later copied to the
            // saved object.
            var isEdit = _valuation != null;

            var allValuations = await _asset.GetAllValuationsAsync();

            foreach (var val in allValuations)
            {
                // Only the year, month and day are compared, so two different times on the same
                // day still clash.
                if(val.Date.Year == Date.Value.Year && val.Date.Month == Date.Value.Month && val.Date.Day == Date.Value.Day)
                {
                    // When editing, the entry being edited is skipped, so saving it again on its
                    // own date is not flagged as a duplicate.
                    if(isEdit && val.Id == _valuation?.Id)
                    { 
                        continue;
                    }

                    // The first clash ends the save with nothing stored. This check runs before
                    // the MinDate check, so its alert wins when both apply.
                    await UserDialogs.Instance.AlertAsync("You can't enter the same date twice.");

                    return;
                }
            }

            // A date exactly equal to MinDate, the earliest the picker allows, is accepted.
            if (Date.Value < MinDate.Value)
            {
                await UserDialogs.Instance.AlertAsync("You can't enter the date before 1st November 2020 year.");

                return;
            }

            if (isEdit)
            {
                // A new object from the asset is filled and saved, and the fields of the passed-in
                // valuation are left as they were.
                var editedValuation = _asset.CreateEmptyValuation();
                editedValuation.Id = _valuation.Id;
                editedValuation.Date = Date.Value;
                editedValuation.Quantity = Quantity.Value;
                editedValuation.Action = ValuationActionEnum.Delete;

                await editedValuation.Save();
            }
            else
            {
                var newValuation = _asset.CreateEmptyValuation();
                newValuation.Date = Date.Value;
                newValuation.Quantity = Quantity.Value;
                newValuation.Action = ValuationActionEnum.Delete;

                await newValuation.Save();
            }

            // Set before the popup closes, so anything watching IsSuccesful sees true by the time
            // the popup is gone; the early returns above leave it false.
            IsSuccesful = true;

            await PopupNavigation.Instance.PopAsync();
        }
    }
}
