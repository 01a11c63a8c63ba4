// Stand-in for Syncfusion's SfNumericTextBox (not served here): an Entry with a numeric keyboard
// whose text and two-way Value (a double, or null when empty) follow each other.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    public class SfNumericTextBox : ContentView
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfNumericTextBox)b).OnValueChanged(n));

        readonly Entry _entry;
        bool _updatingFromText;

        public SfNumericTextBox()
        {
            _entry = new Entry { Keyboard = Keyboard.Numeric };
            _entry.TextChanged += (s, e) => OnTextChanged(e.NewTextValue);
            Content = _entry;
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>The text the box shows.</summary>
        public string Text => _entry.Text;

        /// <summary>Plays the user's part: replaces the box's text as if typed on the keyboard.</summary>
        public void EnterText(string text) => _entry.Text = text;

        void OnTextChanged(string text)
        {
            if (_updatingFromText)
                return;

            object value = null;
            if (!string.IsNullOrWhiteSpace(text))
            {
                if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var parsed)
                    || double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsed))
                    value = parsed;
                else
                    return; // not a number yet: the value stays as it was
            }

            _updatingFromText = true;
            try
            {
                Value = value;
            }
            finally
            {
                _updatingFromText = false;
            }
        }

        void OnValueChanged(object value)
        {
            if (_updatingFromText)
                return;

            _updatingFromText = true;
            try
            {
                _entry.Text = value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            finally
            {
                _updatingFromText = false;
            }
        }
    }
}
