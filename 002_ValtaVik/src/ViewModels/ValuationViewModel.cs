/*
 * Edits one valuation of an asset, either a new one started from an asset or an existing
 * ValuationModel, with a date and a quantity entered as text. Save copies Quantity and Date into
 * the existing model, or into a new empty valuation from the asset, and saves it. Delete removes
 * the existing model.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Globalization;
using SolroTor.Shared.Extensions;
using ValtaVik.Models;

namespace ValtaVik.ViewModels
{
    public class ValuationViewModel : BindableBase
    {
        private readonly IPortfolioRepository _portfolioRepository;
        private readonly ValuationModel _existingModel;

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand DeleteCommand { get; }

        public int Id { get; set; }
        public AssetModel Asset { get; set; }

        public DateTime Date { get; set; }
        public double Quantity { get; set; }


        public string ManualValuationText
        {
            // Formatted with the current culture, which the parsing below also uses, so the
            // round trip keeps the value.
            get => Quantity.ToString(CultureInfo.CurrentCulture);
            set
            {
                // Text that does not parse leaves Quantity at its last valid value. For example,
                // "12,5" parses to 12.5 under a culture whose decimal separator is a comma.
                if (double.TryParse(value, out double val))
                {
                    Quantity = val;
                }
            }
        }

        public string DateText => Date.ToUserDate();

        public ValuationViewModel(IPortfolioRepository portfolioRepository, AssetModel asset)
        {
            _portfolioRepository = portfolioRepository;
            Asset = asset;
            // New valuations default to today's date.
            Date = DateTime.Today;
            
            SaveCommand = new DelegateCommand(Save);
            DeleteCommand = new DelegateCommand(Delete);
        }
        
        public ValuationViewModel(IPortfolioRepository portfolioRepository, ValuationModel model)
            :this(portfolioRepository, model.Asset)
        {
            _existingModel = model;
            Id = model.Id;
            Quantity = model.Quantity;
            Date = model.Date;
        }

        public async void Save()
        {
            // Reuses the existing model when editing; otherwise it creates an empty valuation from
            // the asset.
            var model = _existingModel ?? Asset.CreateEmptyValuation();
            model.Quantity = Quantity;
            model.Date = Date;

            await model.Save();
        }

        public async void Delete()
        {
            await _existingModel.Delete();
        }
    }
}
