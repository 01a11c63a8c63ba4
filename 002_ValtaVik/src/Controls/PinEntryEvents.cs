/*
 * Two argument carriers for PIN entry, one for a changed PIN and one for a submitted PIN, each
 * holding the sender and the PIN.
 */
using Xamarin.Forms;

namespace ValtaVik.Controls
{
    public class PinChangedEventArg
    {
        /// <summary>
        /// Stores both arguments as given, with no checks, so a null sender or pin passes through.
        /// </summary>
        public PinChangedEventArg(object sender, string pin)
        {
            Source = sender;
            Pin = pin;
        }

        public object Source { get; private set; }
        public string Pin { get; private set; }
    }

    public class PinSubmitEventArg
    {
        public PinSubmitEventArg(object sender, string pin)
        {
            Source = sender;
            Pin = pin;
        }

        public object Source { get; private set; }
        public string Pin { get; private set; }
    }
}
