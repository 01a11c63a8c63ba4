/*
 * Holds a currency code and description, fixed once the constructor sets them.
 */
namespace ValtaVik.Utilities.Currencies
{
    public class CurrencyInfo
    {
        public CurrencyInfo(string code, string description)
        {
            Code = code;
            Description = description;
        }

        public string Code { get; }

        public string Description { get; }
    }
}
