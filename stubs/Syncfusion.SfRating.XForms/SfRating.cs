// Stand-in for Syncfusion's SfRating (not served here): a row of five stars showing Value; a tap on
// a star sets Value to that star's number.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
    public class SfRating : ContentView
    {
        const int StarCount = 5;

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRating), 0.0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfRating)b).ShowStars());

        readonly StackLayout _stars = new StackLayout { Orientation = StackOrientation.Horizontal };

        public SfRating()
        {
            for (var i = 0; i < StarCount; i++)
            {
                _stars.Children.Add(new Label());
            }

            ShowStars();
            Content = _stars;
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>Plays the renderer's part for a tap on star <paramref name="star"/> (1 to 5).</summary>
        public void SendStarTapped(int star)
        {
            if (star < 1 || star > StarCount)
            {
                throw new ArgumentOutOfRangeException(nameof(star));
            }

            Value = star;
        }

        void ShowStars()
        {
            for (var i = 0; i < StarCount; i++)
            {
                ((Label)_stars.Children[i]).Text = i < Value ? "★" : "☆";
            }
        }
    }
}
