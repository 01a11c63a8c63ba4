// Stand-in for Syncfusion's SfComboBox drop-down button settings (not served here), with the enums
// the XAML names.
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    /// <summary>The look of the drop-down button; an Element so that a DynamicResource reaches it through its combo box.</summary>
    public class DropDownButtonSettings : Element
    {
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(DropDownButtonSettings), Color.Default);

        public static readonly BindableProperty HighlightedBackgroundColorProperty =
            BindableProperty.Create(nameof(HighlightedBackgroundColor), typeof(Color), typeof(DropDownButtonSettings), Color.Default);

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public Color HighlightedBackgroundColor
        {
            get => (Color)GetValue(HighlightedBackgroundColorProperty);
            set => SetValue(HighlightedBackgroundColorProperty, value);
        }
    }

    public enum SuggestionMode
    {
        StartsWith,
        Contains
    }

    public enum MultiSelectMode
    {
        None,
        Token
    }
}
