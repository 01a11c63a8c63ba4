// Stand-in for Syncfusion's SfPopupLayout (not served here): a layout showing its Content, over which
// Show() lays a dimmed overlay holding the PopupView (header, content from its templates, and an
// optional footer); the popup's close or accept button, Dismiss() or IsOpen = false closes it.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    [ContentProperty(nameof(Content))]
    public class SfPopupLayout : Grid
    {
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(SfPopupLayout), null,
                propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnContentChanged((View)o, (View)n));

        public static readonly BindableProperty PopupViewProperty =
            BindableProperty.Create(nameof(PopupView), typeof(PopupView), typeof(SfPopupLayout), null,
                propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnPopupViewChanged((PopupView)o, (PopupView)n));

        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnIsOpenChanged((bool)n));

        readonly Grid _overlay;
        bool _fullScreen;

        public SfPopupLayout()
        {
            _overlay = new Grid { IsVisible = false, BackgroundColor = Color.FromRgba(0, 0, 0, 0.4), Padding = 20 };
            Children.Add(_overlay);
        }

        /// <summary>The page's content, shown beneath the popup.</summary>
        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public PopupView PopupView
        {
            get => (PopupView)GetValue(PopupViewProperty);
            set => SetValue(PopupViewProperty, value);
        }

        /// <summary>Whether the popup shows; setting it shows or dismisses the popup.</summary>
        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>Shows the popup view over the content, centred, or filling the layout when isFullScreen.</summary>
        public void Show(bool isFullScreen = false)
        {
            _fullScreen = isFullScreen;
            if (IsOpen)
                OnIsOpenChanged(true); // rebuilt with the new size
            else
                IsOpen = true;
        }

        /// <summary>Closes the popup.</summary>
        public void Dismiss() => IsOpen = false;

        void OnContentChanged(View oldContent, View newContent)
        {
            if (oldContent != null)
                Children.Remove(oldContent);
            if (newContent != null)
                Children.Insert(0, newContent);
        }

        void OnPopupViewChanged(PopupView oldView, PopupView newView)
        {
            if (oldView != null)
            {
                oldView.Clear();
                _overlay.Children.Remove(oldView);
            }
            if (newView != null)
            {
                _overlay.Children.Add(newView);
                if (IsOpen)
                    newView.Build(this, _fullScreen);
            }
        }

        void OnIsOpenChanged(bool isOpen)
        {
            if (isOpen)
            {
                _overlay.Padding = _fullScreen ? 0 : 20;
                PopupView?.Build(this, _fullScreen);
                _overlay.IsVisible = true;
                RaiseChild(_overlay);
            }
            else
            {
                _overlay.IsVisible = false;
                PopupView?.Clear();
                _fullScreen = false;
            }
        }
    }
}
