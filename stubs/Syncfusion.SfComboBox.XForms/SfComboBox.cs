// Stand-in for Syncfusion's SfComboBox (not served here): a non-editable drop-down over DataSource
// that shows the selected item's DisplayMemberPath; picking an item sets SelectedItem (two-way).
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfComboBox)b).ShowSelection());

        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfComboBox), null,
                propertyChanged: (b, o, n) => ((SfComboBox)b).ShowSelection());

        public static readonly BindableProperty ShowClearButtonProperty =
            BindableProperty.Create(nameof(ShowClearButton), typeof(bool), typeof(SfComboBox), true);

        public static readonly BindableProperty IsEditableModeProperty =
            BindableProperty.Create(nameof(IsEditableMode), typeof(bool), typeof(SfComboBox), false);

        public static readonly BindableProperty SuggestionModeProperty =
            BindableProperty.Create(nameof(SuggestionMode), typeof(SuggestionMode), typeof(SfComboBox), SuggestionMode.StartsWith);

        public static readonly BindableProperty MultiSelectModeProperty =
            BindableProperty.Create(nameof(MultiSelectMode), typeof(MultiSelectMode), typeof(SfComboBox), MultiSelectMode.None);

        public static readonly BindableProperty DropDownButtonSettingsProperty =
            BindableProperty.Create(nameof(DropDownButtonSettings), typeof(DropDownButtonSettings), typeof(SfComboBox), null,
                propertyChanged: (b, o, n) =>
                {
                    if (n is DropDownButtonSettings settings)
                    {
                        settings.Parent = (SfComboBox)b;
                    }
                });

        readonly Label _selection = new Label();

        public SfComboBox()
        {
            Content = _selection;
        }

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>The property path of an item whose value is shown; the item itself when unset.</summary>
        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        /// <summary>Held for the XAML that sets it.</summary>
        public bool ShowClearButton
        {
            get => (bool)GetValue(ShowClearButtonProperty);
            set => SetValue(ShowClearButtonProperty, value);
        }

        /// <summary>Held for the XAML that sets it; no text is typed into this stand-in.</summary>
        public bool IsEditableMode
        {
            get => (bool)GetValue(IsEditableModeProperty);
            set => SetValue(IsEditableModeProperty, value);
        }

        /// <summary>Held for the XAML that sets it; no text is typed into this stand-in.</summary>
        public SuggestionMode SuggestionMode
        {
            get => (SuggestionMode)GetValue(SuggestionModeProperty);
            set => SetValue(SuggestionModeProperty, value);
        }

        /// <summary>Held for the XAML that sets it; this stand-in always selects one item.</summary>
        public MultiSelectMode MultiSelectMode
        {
            get => (MultiSelectMode)GetValue(MultiSelectModeProperty);
            set => SetValue(MultiSelectModeProperty, value);
        }

        public DropDownButtonSettings DropDownButtonSettings
        {
            get => (DropDownButtonSettings)GetValue(DropDownButtonSettingsProperty);
            set => SetValue(DropDownButtonSettingsProperty, value);
        }

        /// <summary>Plays the renderer's part for picking <paramref name="item"/> from the drop-down list.</summary>
        public void SendItemSelected(object item)
        {
            if (DataSource == null || !DataSource.Cast<object>().Contains(item))
            {
                throw new ArgumentException("The item is not in DataSource.", nameof(item));
            }

            SelectedItem = item;
        }

        void ShowSelection()
        {
            _selection.BindingContext = SelectedItem;
            _selection.SetBinding(Label.TextProperty, string.IsNullOrEmpty(DisplayMemberPath) ? "." : DisplayMemberPath);
        }
    }
}
