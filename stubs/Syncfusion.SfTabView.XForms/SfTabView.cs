// Stand-in for Syncfusion's SfTabView (not served here): a header row with one title per SfTabItem
// and, under it, the selected item's content; selecting a tab shows its content and raises
// SelectionChanged with its Index.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    /// <summary>
    /// Each change to Items, and each change to an item's Content, rebuilds all header labels and
    /// the content grid from scratch; each item is parented to the view and receives the view's
    /// BindingContext. Selection is applied only by bolding the selected header and hiding every
    /// other item's content, and SelectionChanged follows each change of SelectedIndex, whether set
    /// directly or through SendTabTapped.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class SfTabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0,
                propertyChanged: (b, o, n) => ((SfTabView)b).OnSelectedIndexChanged());

        public static readonly BindableProperty VisibleHeaderCountProperty =
            BindableProperty.Create(nameof(VisibleHeaderCount), typeof(int), typeof(SfTabView), 0);

        public static readonly BindableProperty TabHeaderPositionProperty =
            BindableProperty.Create(nameof(TabHeaderPosition), typeof(TabHeaderPosition), typeof(SfTabView), TabHeaderPosition.Top);

        public static readonly BindableProperty TabHeightProperty =
            BindableProperty.Create(nameof(TabHeight), typeof(double), typeof(SfTabView), -1.0);

        public static readonly BindableProperty EnableSwipingProperty =
            BindableProperty.Create(nameof(EnableSwiping), typeof(bool), typeof(SfTabView), true);

        public static readonly BindableProperty OverflowModeProperty =
            BindableProperty.Create(nameof(OverflowMode), typeof(OverflowMode), typeof(SfTabView), OverflowMode.Scroll);

        public static readonly BindableProperty TabWidthModeProperty =
            BindableProperty.Create(nameof(TabWidthMode), typeof(TabWidthMode), typeof(SfTabView), TabWidthMode.Default);

        public static readonly BindableProperty DisplayModeProperty =
            BindableProperty.Create(nameof(DisplayMode), typeof(TabDisplayMode), typeof(SfTabView), TabDisplayMode.Text);

        public static readonly BindableProperty TabHeaderBackgroundColorProperty =
            BindableProperty.Create(nameof(TabHeaderBackgroundColor), typeof(Color), typeof(SfTabView), Color.Default);

        /// <summary>
        /// The settings are only parented so that resources reach them: Color, StrokeThickness and
        /// Position are never drawn here, and the selected header is made bold instead, unlike
        /// Syncfusion's tab view, which draws an indicator line.
        /// </summary>
        public static readonly BindableProperty SelectionIndicatorSettingsProperty =
            BindableProperty.Create(nameof(SelectionIndicatorSettings), typeof(SelectionIndicatorSettings), typeof(SfTabView), null,
                propertyChanged: (b, o, n) =>
                {
                    if (n is SelectionIndicatorSettings settings)
                    {
                        settings.Parent = (SfTabView)b;
                    }
                });

        readonly StackLayout _headers = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly Grid _contents = new Grid();

        public SfTabView()
        {
            _headers.SetBinding(BackgroundColorProperty, new Binding(nameof(TabHeaderBackgroundColor), source: this));
            _headers.SetBinding(HeightRequestProperty, new Binding(nameof(TabHeight), source: this));
            Items.CollectionChanged += (s, e) => ShowItems();
            Content = new StackLayout { Spacing = 0, Children = { _headers, _contents } };
        }

        public ObservableCollection<SfTabItem> Items { get; } = new ObservableCollection<SfTabItem>();

        /// <summary>The index in Items of the tab whose content shows.</summary>
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>Held for the code that sets it; all titles are in the header row here.</summary>
        public int VisibleHeaderCount
        {
            get => (int)GetValue(VisibleHeaderCountProperty);
            set => SetValue(VisibleHeaderCountProperty, value);
        }

        /// <summary>Held for the code that sets it; the header row is on top here.</summary>
        public TabHeaderPosition TabHeaderPosition
        {
            get => (TabHeaderPosition)GetValue(TabHeaderPositionProperty);
            set => SetValue(TabHeaderPositionProperty, value);
        }

        public double TabHeight
        {
            get => (double)GetValue(TabHeightProperty);
            set => SetValue(TabHeightProperty, value);
        }

        /// <summary>Held for the code that sets it; a tab is selected through <see cref="SendTabTapped"/> here.</summary>
        public bool EnableSwiping
        {
            get => (bool)GetValue(EnableSwipingProperty);
            set => SetValue(EnableSwipingProperty, value);
        }

        /// <summary>Held for the code that sets it.</summary>
        public OverflowMode OverflowMode
        {
            get => (OverflowMode)GetValue(OverflowModeProperty);
            set => SetValue(OverflowModeProperty, value);
        }

        /// <summary>Held for the code that sets it.</summary>
        public TabWidthMode TabWidthMode
        {
            get => (TabWidthMode)GetValue(TabWidthModeProperty);
            set => SetValue(TabWidthModeProperty, value);
        }

        /// <summary>Held for the code that sets it; headers show their titles here.</summary>
        public TabDisplayMode DisplayMode
        {
            get => (TabDisplayMode)GetValue(DisplayModeProperty);
            set => SetValue(DisplayModeProperty, value);
        }

        public Color TabHeaderBackgroundColor
        {
            get => (Color)GetValue(TabHeaderBackgroundColorProperty);
            set => SetValue(TabHeaderBackgroundColorProperty, value);
        }

        public SelectionIndicatorSettings SelectionIndicatorSettings
        {
            get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty);
            set => SetValue(SelectionIndicatorSettingsProperty, value);
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>Plays the renderer's part for a tap on the header of tab <paramref name="index"/> (0-based).</summary>
        public void SendTabTapped(int index)
        {
            if (index < 0 || index >= Items.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            SelectedIndex = index;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in Items)
            {
                SetInheritedBindingContext(item, BindingContext);
            }
        }

        void OnSelectedIndexChanged()
        {
            ShowSelection();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Index = SelectedIndex });
        }

        void ShowItems()
        {
            _headers.Children.Clear();
            _contents.Children.Clear();
            foreach (var item in Items)
            {
                if (item.Parent != this)
                {
                    item.Parent = this;
                    item.PropertyChanged -= OnItemPropertyChanged;
                    item.PropertyChanged += OnItemPropertyChanged;
                }

                var header = new Label();
                header.SetBinding(Label.TextProperty, new Binding(nameof(SfTabItem.Title), source: item));
                _headers.Children.Add(header);

                if (item.Content != null)
                {
                    _contents.Children.Add(item.Content);
                }
            }

            ShowSelection();
        }

        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SfTabItem.Content))
            {
                ShowItems();
            }
        }

        void ShowSelection()
        {
            for (var i = 0; i < Items.Count; i++)
            {
                var selected = i == SelectedIndex;
                ((Label)_headers.Children[i]).FontAttributes = selected ? FontAttributes.Bold : FontAttributes.None;
                if (Items[i].Content != null)
                {
                    Items[i].Content.IsVisible = selected;
                }
            }
        }
    }
}
