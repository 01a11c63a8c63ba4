/*
 * Portfolio access: asynchronous initialisation, creating an empty portfolio, enumerating
 * portfolios, lookup by integer id, and the net-worth history object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValtaVik.Models.HistoricalData;

namespace ValtaVik.Models
{
    public interface IPortfolioRepository
    {
        Task InitializeAsync();
        PortfolioModel CreateEmptyPortfolio();
        IEnumerable<PortfolioModel> GetPortfolios();
        PortfolioModel GetPortfolio(int portfolioId);

        INetWorthHistoricalData NetWorthHistoricalData { get; }
    }
}
