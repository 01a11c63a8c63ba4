// Stand-in for Syncfusion's PopupView and PopupStyle (not served here): the popup an SfPopupLayout
// shows; a header (HeaderTemplate, else HeaderTitle) with a close button when ShowCloseButton, the
// content from ContentTemplate, and when ShowFooter an accept button (AppearanceMode OneButton).
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public enum AnimationMode
    {
        Zoom
    }

    public enum AppearanceMode
    {
        OneButton
    }

    /// <summary>
    /// Syncfusion's AutoSizeMode also has Height and Both, which this stub leaves out.
    /// </summary>
    public enum AutoSizeMode
    {
        /// <summary>The popup takes the width of the layout.</summary>
        None,

        /// <summary>The popup is as wide as its content needs.</summary>
        Width
    }

    public class PopupStyle : BindableObject
    {
        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(PopupStyle), 1d);

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(PopupStyle), Color.Gray);

        public double BorderThickness
        {
            get => (double)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
    }

    public class PopupView : ContentView
    {
        /// <summary>
        /// Stored only: Build never reads it and plays no animation, whereas Syncfusion's popup
        /// animates its opening, with zoom by default.
        /// </summary>
        public static readonly BindableProperty AnimationModeProperty =
            BindableProperty.Create(nameof(AnimationMode), typeof(AnimationMode), typeof(PopupView), AnimationMode.Zoom);

        public static readonly BindableProperty AppearanceModeProperty =
            BindableProperty.Create(nameof(AppearanceMode), typeof(AppearanceMode), typeof(PopupView), AppearanceMode.OneButton);

        public static readonly BindableProperty AutoSizeModeProperty =
            BindableProperty.Create(nameof(AutoSizeMode), typeof(AutoSizeMode), typeof(PopupView), AutoSizeMode.None);

        public static readonly BindableProperty AcceptButtonTextProperty =
            BindableProperty.Create(nameof(AcceptButtonText), typeof(string), typeof(PopupView), "ACCEPT");

        public static readonly BindableProperty HeaderTitleProperty =
            BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(PopupView), "Title");

        public static readonly BindableProperty ShowFooterProperty =
            BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(PopupView), true);

        public static readonly BindableProperty ShowCloseButtonProperty =
            BindableProperty.Create(nameof(ShowCloseButton), typeof(bool), typeof(PopupView), false);

        public static readonly BindableProperty PopupStyleProperty =
            BindableProperty.Create(nameof(PopupStyle), typeof(PopupStyle), typeof(PopupView), null);

        public static readonly BindableProperty HeaderTemplateProperty =
            BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(PopupView), null);

        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(PopupView), null);

        SfPopupLayout _layout;

        public PopupView()
        {
            IsVisible = false;
        }

        public AnimationMode AnimationMode
        {
            get => (AnimationMode)GetValue(AnimationModeProperty);
            set => SetValue(AnimationModeProperty, value);
        }

        public AppearanceMode AppearanceMode
        {
            get => (AppearanceMode)GetValue(AppearanceModeProperty);
            set => SetValue(AppearanceModeProperty, value);
        }

        public AutoSizeMode AutoSizeMode
        {
            get => (AutoSizeMode)GetValue(AutoSizeModeProperty);
            set => SetValue(AutoSizeModeProperty, value);
        }

        public string AcceptButtonText
        {
            get => (string)GetValue(AcceptButtonTextProperty);
            set => SetValue(AcceptButtonTextProperty, value);
        }

        public string HeaderTitle
        {
            get => (string)GetValue(HeaderTitleProperty);
            set => SetValue(HeaderTitleProperty, value);
        }

        public bool ShowFooter
        {
            get => (bool)GetValue(ShowFooterProperty);
            set => SetValue(ShowFooterProperty, value);
        }

        public bool ShowCloseButton
        {
            get => (bool)GetValue(ShowCloseButtonProperty);
            set => SetValue(ShowCloseButtonProperty, value);
        }

        public PopupStyle PopupStyle
        {
            get => (PopupStyle)GetValue(PopupStyleProperty);
            set => SetValue(PopupStyleProperty, value);
        }

        public DataTemplate HeaderTemplate
        {
            get => (DataTemplate)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        /// <summary>While shown: the header's close button (when ShowCloseButton); its click dismisses the popup.</summary>
        public Button CloseButton { get; private set; }

        /// <summary>While shown: the footer's accept button (when ShowFooter); its click dismisses the popup.</summary>
        public Button AcceptButton { get; private set; }

        /// <summary>While shown: the view made from ContentTemplate.</summary>
        public View PopupContent { get; private set; }

        internal void Build(SfPopupLayout layout, bool fullScreen)
        {
            _layout = layout;

            var body = new Grid { RowSpacing = 0 };
            body.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            body.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            body.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var header = new Grid();
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.Children.Add(HeaderTemplate?.CreateContent() as View ?? new Label { Text = HeaderTitle, FontAttributes = FontAttributes.Bold });
            CloseButton = null;
            if (ShowCloseButton)
            {
                CloseButton = new Button { Text = "\u2715", BackgroundColor = Color.Transparent };
                CloseButton.Clicked += (s, e) => _layout?.Dismiss();
                header.Children.Add(CloseButton, 1, 0);
            }
            body.Children.Add(header, 0, 0);

            PopupContent = ContentTemplate?.CreateContent() as View;
            if (PopupContent != null)
                body.Children.Add(PopupContent, 0, 1);

            AcceptButton = null;
            if (ShowFooter)
            {
                AcceptButton = new Button { Text = AcceptButtonText, HorizontalOptions = LayoutOptions.End };
                AcceptButton.Clicked += (s, e) => _layout?.Dismiss();
                body.Children.Add(AcceptButton, 0, 2);
            }

            var style = PopupStyle;
            var thickness = style?.BorderThickness ?? 1d;
            // A Xamarin.Forms Frame draws only a thin outline of fixed width, so BorderThickness
            // here just sets the padding between that outline and the body, while Syncfusion's
            // popup draws a border of that width; a thickness of 0 hides the outline by making it
            // transparent.
            Content = new Frame
            {
                Content = body,
                Padding = thickness,
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                BorderColor = thickness > 0 ? style?.BorderColor ?? Color.Gray : Color.Transparent
            };

            HorizontalOptions = fullScreen ? LayoutOptions.Fill : AutoSizeMode == AutoSizeMode.Width ? LayoutOptions.Center : LayoutOptions.Fill;
            VerticalOptions = fullScreen ? LayoutOptions.Fill : LayoutOptions.Center;
            IsVisible = true;
        }

        internal void Clear()
        {
            IsVisible = false;
            Content = null;
            PopupContent = null;
            CloseButton = null;
            AcceptButton = null;
            _layout = null;
        }
    }
}
