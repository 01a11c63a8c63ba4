// Stand-in for Syncfusion's SfTabView selection indicator settings, selection event arguments and
// enums (not served here).
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    /// <summary>The look of the selected tab's underline; an Element so that a DynamicResource reaches it through its tab view.</summary>
    public class SelectionIndicatorSettings : Element
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public double StrokeThickness { get; set; }

        public SelectionIndicatorPosition Position { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        /// <summary>The index in SfTabView.Items of the newly selected tab.</summary>
        public int Index { get; set; }
    }

    public enum TabHeaderPosition
    {
        Top
    }

    public enum OverflowMode
    {
        Scroll
    }

    public enum TabWidthMode
    {
        Default,
        BasedOnText
    }

    public enum TabDisplayMode
    {
        Text
    }

    public enum SelectionIndicatorPosition
    {
        Bottom
    }
}
