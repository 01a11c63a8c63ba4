/*
 * Builds the item template for the portfolio list and resolves the styling resources it uses. Each
 * card is a frame holding a grid whose two labels bind to the item's name and valuation.
 * FindResource checks the page's resources first, then the application's.
 */
using System.Reactive.Linq;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.Border;
using ValtaVik.Controls;
using ValtaVik.Events;
using ValtaVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    public partial class Dashboard : CustomContentPage
    {
        /// <summary>
        /// Builds the card template for each portfolio in the list: a bordered frame around a
        /// two-column grid, name on the left and valuation on the right.
        /// </summary>
        private DataTemplate CreatePlainPortfolioItemTemplate()
        {
            // The factory runs for each item the list creates, so every card gets its own views
            // and looks up its resources again at that moment.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    CornerRadius = 6f,
                    HasShadow = false,
                    Margin = new Thickness(0, 2, 3, 2),
                    Padding = new Thickness(0),
                    BackgroundColor = (Color)FindResource("Level2Background")
                };
                // A dynamic resource keeps the border in step with later changes to this key,
                // unlike the background, which stays fixed.
                frame.SetDynamicResource(Frame.BorderColorProperty, "ItemBorderColor");

                var grid = new Grid
                {
                    Padding = new Thickness(7)
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The Auto column sizes to the valuation text, and the star column gives the name
                // all the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var nameLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindResource("SettingsLabelStyle"),
                    Margin = new Thickness(14, 0, 0, 0)
                };
                // The path resolves against each item's binding context and reads the Value member
                // of its Name property.
                nameLabel.SetBinding(Label.TextProperty, "Name.Value");
                grid.Children.Add(nameLabel);

                var valuationLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Style = (Style)FindResource("SettingsLabelStyle")
                };
                // Column 1 is the Auto column. The name label stays in the default column 0.
                Grid.SetColumn(valuationLabel, 1);
                valuationLabel.SetBinding(Label.TextProperty, "ValuationDisplay.Value");
                grid.Children.Add(valuationLabel);

                frame.Content = grid;
                return frame;
            });
        }

        private object FindResource(string key)
        {
            // Checking the page first lets a page-level key override an application-wide one with
            // the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // Returns null when neither dictionary has the key.
            return null;
        }
    }
}
