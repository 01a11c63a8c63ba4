// Stand-in for Syncfusion's SfSwitch (not served here): a Xamarin.Forms Switch whose state is IsOn
// (two-way by default); a toggle flips IsOn.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfSwitch : ContentView
    {
        public static readonly BindableProperty IsOnProperty =
            BindableProperty.Create(nameof(IsOn), typeof(bool), typeof(SfSwitch), false, BindingMode.TwoWay);

        public SfSwitch()
        {
            var view = new Switch();
            view.SetBinding(Switch.IsToggledProperty, new Binding(nameof(IsOn), BindingMode.TwoWay, source: this));
            Content = view;
        }

        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        /// <summary>Plays the renderer's part for a tap on the switch: flips IsOn.</summary>
        public void SendToggled()
        {
            IsOn = !IsOn;
        }
    }
}
