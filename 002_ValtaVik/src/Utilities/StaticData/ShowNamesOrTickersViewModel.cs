/*
 * Pairs a ShowNameOrTickers value with its display text; both are fixed at construction.
 */
using ValtaVik.Models.Settings;

namespace ValtaVik.Utilities.StaticData
{
    public class ShowNamesOrTickersViewModel
    {
        /// <summary>
        /// Name is stored as given, even when it is null.
        /// </summary>
        public ShowNamesOrTickersViewModel(ShowNameOrTickers value, string name)
        {
            Value = value;
            Name = name;
        }

        public ShowNameOrTickers Value { get; }

        public string Name { get; }
    }
}
