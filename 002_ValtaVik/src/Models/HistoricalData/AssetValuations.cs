/*
 * Pairs a display name with one dated series; net worth builds one per portfolio, a portfolio
 * chart one per asset.
 */
using System.Collections.Generic;

namespace ValtaVik.Models.HistoricalData
{
    public class AssetValuations
    {
        public AssetValuations(string name, IReadOnlyList<AssetValuation> valuations)
        {
            Name = name;
            Valuations = valuations;
        }

        public string Name { get; }
        public IReadOnlyList<AssetValuation> Valuations { get; }
    }
}
