// Stand-in for Syncfusion's SfPicker (not served here): a list of items shown by DisplayMemberPath,
// one of which is selected, with a header and an OK footer.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public class SfPicker : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfPicker), null, propertyChanged: (b, o, n) => ((SfPicker)b).Refresh());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), null, BindingMode.TwoWay);

        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfPicker), null, propertyChanged: (b, o, n) => ((SfPicker)b).Refresh());

        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(SfPicker), null, propertyChanged: (b, o, n) => ((SfPicker)b).Refresh());

        public static readonly BindableProperty ShowFooterProperty =
            BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(SfPicker), false, propertyChanged: (b, o, n) => ((SfPicker)b).Refresh());

        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public bool ShowFooter
        {
            get => (bool)GetValue(ShowFooterProperty);
            set => SetValue(ShowFooterProperty, value);
        }

        /// <summary>Plays the user scrolling the wheel to an item.</summary>
        public void SelectItem(object item)
        {
            var old = SelectedItem;
            SelectedItem = item;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(old, item));
        }

        /// <summary>Plays the user pressing OK in the footer.</summary>
        public void SendOkClicked()
        {
            OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs(SelectedItem, SelectedItem));
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void Refresh()
        {
            var layout = new StackLayout();
            if (HeaderText != null)
                layout.Children.Add(new Label { Text = HeaderText });

            // Each item becomes one label, whereas Syncfusion's picker reads an ItemsSource made
            // of collections as several columns; this stub shows such an inner collection as a
            // single label of its ToString text.
            foreach (var item in (ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var label = new Label { BindingContext = item };
                if (DisplayMemberPath != null)
                    label.SetBinding(Label.TextProperty, DisplayMemberPath);
                else
                    label.Text = item?.ToString();
                layout.Children.Add(label);
            }

            if (ShowFooter)
            {
                var ok = new Button { Text = "OK" };
                ok.Clicked += (sender, e) => SendOkClicked();
                layout.Children.Add(ok);
            }

            Content = layout;
        }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }
}
