/*
 * Checks a new PIN and its confirmation. Each failed check shows one alert through UserDialogs,
 * waits for it to be dismissed, and then returns false. IsPinCodeValid runs the checks in this
 * order: new PIN present, new PIN long enough, confirmation present, then both equal.
 */
using Acr.UserDialogs;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValtaVik.Utilities
{
    public static class AppValidator
    {
        public static async Task<bool> IsPinCodeValid(string newPinCode, string confirmNewPinCode)
        {
            bool newCodeValid = await IsNewPinCodeValid(newPinCode);
            if (!newCodeValid)
                return false;

            // This is reached only with a non-empty new PIN, which IsPinCodeMatch needs because it
            // calls Equals on that value.
            bool codeMatch = await IsPinCodeMatch(newPinCode, confirmNewPinCode);
            if (!codeMatch)
                return false;

            return true;
        }

        public static async Task<bool> IsNewPinCodeValid(string pinCode)
        {
            if (string.IsNullOrEmpty(pinCode))
            {
                await UserDialogs.Instance.AlertAsync("Please enter PIN code");
                return false;
            }

            bool correctLength = await IsPinCodeCorrectLength(pinCode);
            if (!correctLength)
                return false;

            return true;
        }

        static async Task<bool> IsPinCodeCorrectLength(string pinCode)
        {
            // Only the character count is compared against AppConstants.PinCodeMinLenght. A null
            // pin would throw here, which is why IsNewPinCodeValid tests for emptiness first.
            if (pinCode.Length < AppConstants.PinCodeMinLenght)
            {
                await UserDialogs.Instance.AlertAsync("Minimum PIN code length is 4 digits");
                return false;
            }

            return true;
        }

        public static async Task<bool> IsPinCodeMatch(string newPinCode, string confirmNewPinCode)
        {
            if (string.IsNullOrEmpty(confirmNewPinCode))
            {
                await UserDialogs.Instance.AlertAsync("Please enter PIN code confirmation");
                return false;
            }

            // string.Equals(string) compares ordinally and is case-sensitive.
            if (!(newPinCode.Equals(confirmNewPinCode)))
            {
                await UserDialogs.Instance.AlertAsync("PIN codes do not match");
                return false;
            }
            return true;
        }
    }
}
