/*
 * Builds a PIN entry control in code: a centred row of dots above a three-column keypad grid.
 * Every keypad press goes through OnKeyClicked, which edits Pin. The Pin property's change
 * callback then redraws the dots and raises PinChanged. When a digit completes the PIN, the
 * control raises Submitted and runs PinSubmitCommand. Colours, sizes and spacings are bindable,
 * and the dot properties redraw the row when they change.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ValtaVik.Controls
{
    /// <summary>
    /// A row of dots showing how many digits of the PIN are in, over a keypad of digit buttons and a
    /// delete button. A digit is appended to Pin up to PinLength; a full PIN runs PinSubmitCommand.
    /// </summary>
    public class PinCodeView : StackLayout
    {
        /// <summary>
        /// Two-way, so a page that binds Pin sees every keypress and can clear it; setting it from
        /// either side redraws the dots and raises PinChanged.
        /// </summary>
        public static readonly BindableProperty PinProperty =
            BindableProperty.Create(nameof(Pin), typeof(string), typeof(PinCodeView), string.Empty, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((PinCodeView)b).OnPinChanged());

        /// <summary>
        /// Decides both how many dots are drawn and when the PIN counts as complete; changing it
        /// redraws the row.
        /// </summary>
        public static readonly BindableProperty PinLengthProperty =
            BindableProperty.Create(nameof(PinLength), typeof(int), typeof(PinCodeView), 4,
                propertyChanged: (b, o, n) => ((PinCodeView)b).ShowDots());

        public static readonly BindableProperty IsErrorProperty =
            BindableProperty.Create(nameof(IsError), typeof(bool), typeof(PinCodeView), false, BindingMode.TwoWay);

        public static readonly BindableProperty PinSubmitCommandProperty =
            BindableProperty.Create(nameof(PinSubmitCommand), typeof(ICommand), typeof(PinCodeView));

        public static readonly BindableProperty ButtonColorProperty =
            BindableProperty.Create(nameof(ButtonColor), typeof(Color), typeof(PinCodeView), Color.Default);

        public static readonly BindableProperty ButtonTextColorProperty =
            BindableProperty.Create(nameof(ButtonTextColor), typeof(Color), typeof(PinCodeView), Color.Default);

        /// <summary>
        /// The two button spacings and DotSpacing have no change callback because the constructor
        /// binds them directly to the keypad grid and the dot row.
        /// </summary>
        public static readonly BindableProperty ButtonHorizontalSpacingProperty =
            BindableProperty.Create(nameof(ButtonHorizontalSpacing), typeof(double), typeof(PinCodeView), 6d);

        public static readonly BindableProperty ButtonVerticalSpacingProperty =
            BindableProperty.Create(nameof(ButtonVerticalSpacing), typeof(double), typeof(PinCodeView), 6d);

        public static readonly BindableProperty DotBorderColorProperty =
            BindableProperty.Create(nameof(DotBorderColor), typeof(Color), typeof(PinCodeView), Color.Default,
                propertyChanged: (b, o, n) => ((PinCodeView)b).ShowDots());

        public static readonly BindableProperty DotColorProperty =
            BindableProperty.Create(nameof(DotColor), typeof(Color), typeof(PinCodeView), Color.Default,
                propertyChanged: (b, o, n) => ((PinCodeView)b).ShowDots());

        public static readonly BindableProperty DotCornerRadiusProperty =
            BindableProperty.Create(nameof(DotCornerRadius), typeof(float), typeof(PinCodeView), 0f,
                propertyChanged: (b, o, n) => ((PinCodeView)b).ShowDots());

        public static readonly BindableProperty DotSizeProperty =
            BindableProperty.Create(nameof(DotSize), typeof(double), typeof(PinCodeView), 10d,
                propertyChanged: (b, o, n) => ((PinCodeView)b).ShowDots());

        public static readonly BindableProperty DotSpacingProperty =
            BindableProperty.Create(nameof(DotSpacing), typeof(double), typeof(PinCodeView), 6d);

        /// <summary>
        /// Container for the dot frames, emptied and refilled by ShowDots.
        /// </summary>
        readonly StackLayout _dots = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };

        public PinCodeView()
        {
            _dots.SetBinding(SpacingProperty, new Binding(nameof(DotSpacing), source: this));

            var keypad = new Grid { HorizontalOptions = LayoutOptions.Center };
            keypad.SetBinding(Grid.ColumnSpacingProperty, new Binding(nameof(ButtonHorizontalSpacing), source: this));
            keypad.SetBinding(Grid.RowSpacingProperty, new Binding(nameof(ButtonVerticalSpacing), source: this));
            // Digits 1 to 9 fill rows 0 to 2 from left to right. Digit d goes to column (d - 1) %
            // 3 and row (d - 1) / 3, so 5 lands at column 1, row 1 and 7 at column 0, row 2.
            for (var digit = 1; digit <= 9; digit++)
                keypad.Children.Add(KeypadButton(digit.ToString()), (digit - 1) % 3, (digit - 1) / 3);
            // The last row holds 0 in the middle and Delete on the right, leaving its first cell
            // empty.
            keypad.Children.Add(KeypadButton("0"), 1, 3);
            keypad.Children.Add(KeypadButton("Delete"), 2, 3);

            Children.Add(_dots);
            Children.Add(keypad);
            // Draws the empty row for the default length before any property is set.
            ShowDots();
        }

        /// <summary>
        /// Raised after every change of Pin, whether it comes from a keypress or from the binding.
        /// </summary>
        public event EventHandler<PinChangedEventArg> PinChanged;

        /// <summary>
        /// Raised when a keypress makes the PIN reach PinLength, before PinSubmitCommand runs.
        /// </summary>
        public event EventHandler<PinSubmitEventArg> Submitted;

        public string Pin
        {
            get => (string)GetValue(PinProperty);
            set => SetValue(PinProperty, value);
        }

        public int PinLength
        {
            get => (int)GetValue(PinLengthProperty);
            set => SetValue(PinLengthProperty, value);
        }

        /// <summary>
        /// Held for the page that binds it; the view does not set it.
        /// </summary>
        public bool IsError
        {
            get => (bool)GetValue(IsErrorProperty);
            set => SetValue(IsErrorProperty, value);
        }

        public ICommand PinSubmitCommand
        {
            get => (ICommand)GetValue(PinSubmitCommandProperty);
            set => SetValue(PinSubmitCommandProperty, value);
        }

        public Color ButtonColor
        {
            get => (Color)GetValue(ButtonColorProperty);
            set => SetValue(ButtonColorProperty, value);
        }

        public Color ButtonTextColor
        {
            get => (Color)GetValue(ButtonTextColorProperty);
            set => SetValue(ButtonTextColorProperty, value);
        }

        public double ButtonHorizontalSpacing
        {
            get => (double)GetValue(ButtonHorizontalSpacingProperty);
            set => SetValue(ButtonHorizontalSpacingProperty, value);
        }

        public double ButtonVerticalSpacing
        {
            get => (double)GetValue(ButtonVerticalSpacingProperty);
            set => SetValue(ButtonVerticalSpacingProperty, value);
        }

        public Color DotBorderColor
        {
            get => (Color)GetValue(DotBorderColorProperty);
            set => SetValue(DotBorderColorProperty, value);
        }

        public Color DotColor
        {
            get => (Color)GetValue(DotColorProperty);
            set => SetValue(DotColorProperty, value);
        }

        public float DotCornerRadius
        {
            get => (float)GetValue(DotCornerRadiusProperty);
            set => SetValue(DotCornerRadiusProperty, value);
        }

        public double DotSize
        {
            get => (double)GetValue(DotSizeProperty);
            set => SetValue(DotSizeProperty, value);
        }

        public double DotSpacing
        {
            get => (double)GetValue(DotSpacingProperty);
            set => SetValue(DotSpacingProperty, value);
        }

        /// <summary>
        /// Colours are bound rather than copied, so a later change of ButtonColor or
        /// ButtonTextColor reaches every button. The click handler captures the button's text as
        /// its key.
        /// </summary>
        Button KeypadButton(string text)
        {
            var button = new Button { Text = text };
            button.SetBinding(BackgroundColorProperty, new Binding(nameof(ButtonColor), source: this));
            button.SetBinding(Button.TextColorProperty, new Binding(nameof(ButtonTextColor), source: this));
            button.Clicked += (s, e) => OnKeyClicked(text);
            return button;
        }

        void OnKeyClicked(string key)
        {
            // A null Pin is treated as empty.
            var pin = Pin ?? string.Empty;
            if (key == "Delete")
            {
                // Delete on an empty PIN does nothing.
                if (pin.Length > 0)
                    Pin = pin.Substring(0, pin.Length - 1);
                return;
            }

            // Once the PIN is full, further digits are ignored until Delete is pressed or Pin is
            // reset from outside.
            if (pin.Length >= PinLength)
                return;

            Pin = pin + key;
            // Setting Pin above has already redrawn the dots. With PinLength 4 and Pin "123",
            // pressing 7 makes "1237", which raises Submitted and then runs the command with
            // "1237".
            if (Pin.Length == PinLength)
            {
                Submitted?.Invoke(this, new PinSubmitEventArg(this, Pin));
                // A missing command, or one whose CanExecute returns false, is skipped.
                if (PinSubmitCommand?.CanExecute(Pin) == true)
                    PinSubmitCommand.Execute(Pin);
            }
        }

        void OnPinChanged()
        {
            ShowDots();
            PinChanged?.Invoke(this, new PinChangedEventArg(this, Pin));
        }

        /// <summary>
        /// One dot for each place of the PIN; the places already typed are filled.
        /// </summary>
        void ShowDots()
        {
            // The whole row is rebuilt on every call, so a new PinLength or dot style takes effect
            // at once. With PinLength 4 and Pin "12", two frames get DotColor and two stay
            // transparent.
            _dots.Children.Clear();
            for (var i = 0; i < PinLength; i++)
            {
                _dots.Children.Add(new Frame
                {
                    Padding = 0,
                    HasShadow = false,
                    WidthRequest = DotSize,
                    HeightRequest = DotSize,
                    CornerRadius = DotCornerRadius,
                    BorderColor = DotBorderColor,
                    BackgroundColor = i < (Pin ?? string.Empty).Length ? DotColor : Color.Transparent
                });
            }
        }
    }
}
