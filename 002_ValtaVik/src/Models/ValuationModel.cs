/*
 * Models one dated quantity of an asset and persists it through IPortfolioDatabase. Save and
 * Delete build a Valuation record and publish ValuationModificationEvent with this instance. The
 * event goes out only when the database call returns a positive result, so listeners hear only
 * about writes that took effect.
 */
using Prism.Events;
using System;
using System.Threading.Tasks;
using ValtaVik.Database.Portfolio;
using ValtaVik.Enums;
using ValtaVik.Events;

namespace ValtaVik.Models
{
    public class ValuationModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IPortfolioDatabase _portfolioDatabase;

        internal ValuationModel(IEventAggregator eventAggregator, IPortfolioDatabase portfolioDatabase, AssetModel asset)
        {
            _eventAggregator = eventAggregator;
            _portfolioDatabase = portfolioDatabase;
            Asset = asset;
        }

        /// <summary>
        /// Id, Date and Quantity are copied from the record; Action is not read from it but set to
        /// ValuationActionEnum.Delete.
        /// </summary>
        internal ValuationModel(IEventAggregator eventAggregator, IPortfolioDatabase portfolioDatabase, AssetModel asset, Valuation valuation)
            : this(eventAggregator, portfolioDatabase, asset)
        {
            Id = valuation.Id;
            Date = valuation.Date;
            Quantity = valuation.Quantity;
            Action = ValuationActionEnum.Delete;
        }

        public int Id { get; set; }
        public AssetModel Asset { get; set; }
        public DateTime Date { get; set; }
        public double Quantity { get; set; }
        public ValuationActionEnum Action { get; set; }

        /// <summary>
        /// Asset must be set, since its AssetId goes into the record.
        /// </summary>
        public async Task Save()
        {
            var valuation = new Valuation
            {
                Id = Id,
                AssetId = Asset.AssetId,
                Date = Date,
                Quantity = Quantity,
                Action = Action
            };

            var result = await _portfolioDatabase.SaveValuationAsync(valuation);

            if (result > 0)
            {
                _eventAggregator.GetEvent<ValuationModificationEvent>().Publish(this);
            }
        }

        /// <summary>
        /// The record sent carries only Id, so deletion is matched by Id alone.
        /// </summary>
        public async Task Delete()
        {
            var valuation = new Valuation
            {
                Id = Id
            };

            var result = await _portfolioDatabase.DeleteValuationAsync(valuation);

            if (result > 0)
            {
                _eventAggregator.GetEvent<ValuationModificationEvent>().Publish(this);
            }
        }
    }
}
