/*
 * Builds the dashboard page's whole visual tree in code and binds each control to the page's
 * binding context by property path, so the shown data comes from that context. BuildContent stacks
 * toolbar buttons, premium, rating and feedback panels, valuation labels, a profit/loss panel, a
 * history chart and a help button into a header. It then places that header above a portfolio list
 * in a two-row grid, wrapped in a pull-to-refresh view. Many paths end in ".Value", so those bound
 * members are objects whose Value property carries the data. ProfitLossColorConverter turns a
 * profit/loss number into a label colour.
 */
using System;
using System.Globalization;
using Syncfusion.ListView.XForms;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.SfRating.XForms;
using Syncfusion.XForms.Border;
using ValtaVik.Controls;
using ValtaVik.Services.Logging;
using Xamarin.Forms;

namespace ValtaVik.Views;

public partial class Dashboard : CustomContentPage
{
	/// <summary>
	/// One logger shared by all Dashboard instances, typed by the page class.
	/// </summary>
	private static readonly ILog Log = new Log<Dashboard>();

	/// <summary>
	/// Builds the page's content in code; the constructor calls it once the page resources are loaded.
	/// </summary>
	private void BuildContent()
	{
#region Refresh

		var refreshView = new SfPullToRefresh();
		// The pull gesture and the Refresh button both run PullToRefreshCommand, while
		// IsRefreshing.Value drives the spinner.
		refreshView.SetBinding(SfPullToRefresh.IsRefreshingProperty, "IsRefreshing.Value");
		refreshView.SetBinding(SfPullToRefresh.RefreshCommandProperty, "PullToRefreshCommand");

#endregion

#region Buttons

		var settingsButton = new Button { Text = "Settings" };
		settingsButton.SetBinding(Button.CommandProperty, "OpenSettingsCommand");

		var bell = new ImageButton();
		bell.SetBinding(ImageButton.SourceProperty, "MailIcon.Value");
		bell.SetBinding(ImageButton.CommandProperty, "OpenAnnouncementsAndSupportCommand");

		var refreshButton = new Button { Text = "Refresh" };
		refreshButton.SetBinding(Button.CommandProperty, "PullToRefreshCommand");

		var addPortfolioButton = new Button { Text = "+" };
		addPortfolioButton.SetBinding(Button.CommandProperty, "AddPortfolioCommand");

		// Children are laid out left to right in the listed order and pushed to the end of the
		// row.
		var topbar = new StackLayout
		{
			Orientation = StackOrientation.Horizontal,
			HorizontalOptions = LayoutOptions.End,
			Children = { addPortfolioButton, settingsButton, bell, refreshButton }
		};

#endregion

		// Assigned to a member rather than a local, so the panel stays reachable from the rest of
		// the class after this method returns.
		premiumNag = new SfBorder();
		premiumNag.SetBinding(IsVisibleProperty, "ShowPremiumNag.Value");

		// A Label has no command of its own, so a tap gesture recognizer carries
		// OpenSubscriptionPageCommand.
		var openSubscriptionTap = new TapGestureRecognizer();
		openSubscriptionTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenSubscriptionPageCommand");
		var premiumNagText = new Label { Text = "Upgrade to premium" };
		premiumNagText.GestureRecognizers.Add(openSubscriptionTap);

		var closePremiumNagButton = new Button { Text = "Close" };
		closePremiumNagButton.SetBinding(Button.CommandProperty, "ClosePremiumNagCommand");

		premiumNag.Content = new StackLayout { Children = { premiumNagText, closePremiumNagButton } };

		RatingContainer = new SfBorder();
		RatingContainer.SetBinding(IsVisibleProperty, "ShowRatingControl.Value");

		var rating = new SfRating();
		// TwoWay lets the user's chosen rating flow back into RatingValue.Value. The Submit
		// button's IsEnabled follows CanSubmitRating.Value.
		rating.SetBinding(SfRating.ValueProperty, "RatingValue.Value", BindingMode.TwoWay);

		var submitRatingButton = new Button { Text = "Submit" };
		submitRatingButton.SetBinding(IsEnabledProperty, "CanSubmitRating.Value");
		submitRatingButton.SetBinding(Button.CommandProperty, "SubmitRatingCommand");

		RatingContainer.Content = new StackLayout { Children = { rating, submitRatingButton } };

		FeedbackContainer = new SfBorder();
		FeedbackContainer.SetBinding(IsVisibleProperty, "ShowFeedbackForm.Value");

		var closeFeedbackButton = new Button { Text = "Close" };
		closeFeedbackButton.SetBinding(Button.CommandProperty, "CloseFeedbackFormCommand");

		var feedbackEditor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };
		// TwoWay writes typed text back to Feedback.Value, which SubmitFeedbackFormCommand can
		// then read from the view model.
		feedbackEditor.SetBinding(Editor.TextProperty, "Feedback.Value", BindingMode.TwoWay);

		var submitFeedbackButton = new Button { Text = "Submit" };
		submitFeedbackButton.SetBinding(Button.CommandProperty, "SubmitFeedbackFormCommand");

		FeedbackContainer.Content = new StackLayout { Children = { closeFeedbackButton, feedbackEditor, submitFeedbackButton } };

		var priceComparisonCheckBox = new CheckBox();
		// The check box and the profit/loss panel share EnablePriceComparison.Value. Ticking the
		// box writes true back, and the panel's one-way visibility binding then shows it.
		priceComparisonCheckBox.SetBinding(CheckBox.IsCheckedProperty, "EnablePriceComparison.Value", BindingMode.TwoWay);

		var profitLossPanel = new StackLayout();
		profitLossPanel.SetBinding(IsVisibleProperty, "EnablePriceComparison.Value");

		// One converter instance serves both coloured labels, because it keeps no state.
		var profitLossColor = new ProfitLossColorConverter();

		var pnlLabel = new Label();
		pnlLabel.SetBinding(Label.TextProperty, "PnL1Display");
		// The colour binds to the raw PnL1Value rather than the display text, since the converter
		// only recognises a double.
		pnlLabel.SetBinding(Label.TextColorProperty, "PnL1Value", converter: profitLossColor);

		var pnlPercentLabel = new Label();
		pnlPercentLabel.SetBinding(Label.TextProperty, "PnL1DisplayPercent");
		pnlPercentLabel.SetBinding(Label.TextColorProperty, "PnL1Value", converter: profitLossColor);

		var pnlDescriptionLabel = new Label();
		pnlDescriptionLabel.SetBinding(Label.TextProperty, "PnL1Description");

		profitLossPanel.Children.Add(pnlLabel);
		profitLossPanel.Children.Add(pnlPercentLabel);
		profitLossPanel.Children.Add(pnlDescriptionLabel);

		var netWorthLabel = new Label();
		netWorthLabel.SetBinding(Label.TextProperty, "TotalValuationText.Value");

		var subHeader = new Label();
		subHeader.SetBinding(Label.TextProperty, "AsOfString.Value");

		var chart = new SfChart
		{
			PrimaryAxis = new CategoryAxis(),
			SecondaryAxis = new NumericalAxis(),
			HeightRequest = 200
		};
		chart.SetBinding(IsVisibleProperty, "ShowChart.Value");

		// Each item in the bound collection must expose Date for the category axis and Value for
		// the numerical axis.
		var series = new LineSeries { XBindingPath = "Date", YBindingPath = "Value" };
		series.SetBinding(ChartSeries.ItemsSourceProperty, "HistoricalData.HistoricalData.Value");
		chart.Series.Add(series);

        #region Binding Commands

		var addPortfolioHelpButton = new Button { Text = "Add portfolio" };
		addPortfolioHelpButton.SetBinding(Button.CommandProperty, "AddPortfolioCommand");
		addPortfolioHelpButton.SetBinding(IsVisibleProperty, "ShowNoPortfoliosHelp.Value");

        #endregion

        #region Portfolio Tiles

		// With OnHold, dragging starts only after a long press, so a short tap still reaches
		// PortfolioTapCommand.
		ListView = new SfListView { DragStartMode = DragStartMode.OnHold };
		ListView.SetBinding(SfListView.ItemsSourceProperty, "Portfolios");
		ListView.SetBinding(SfListView.TapCommandProperty, "PortfolioTapCommand");

#endregion

		var header = new StackLayout
		{
			Children =
			{
				topbar,
				premiumNag,
				RatingContainer,
				FeedbackContainer,
				netWorthLabel,
				subHeader,
				priceComparisonCheckBox,
				profitLossPanel,
				chart,
				addPortfolioHelpButton
			}
		};

		// The Auto row sizes to the header, and the Star row gives the portfolio list all
		// remaining height.
		Grid = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition { Height = GridLength.Auto },
				new RowDefinition { Height = GridLength.Star }
			}
		};
		Grid.Children.Add(header, 0, 0);
		Grid.Children.Add(ListView, 0, 1);

		// The grid becomes the pullable content, and the refresh view becomes the page's root
		// content.
		refreshView.PullableContent = Grid;
		Content = refreshView;
    }

	internal sealed class ProfitLossColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Example: -12.5 gives Orange, while 0 or 3.2 gives Green. A value that is not a
			// double, such as null or an int, also gives Green because the pattern fails.
			return value is double pnl && pnl < 0 ? Color.Orange : Color.Green;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The converter is only used for one-way colour bindings, so converting back throws.
			throw new NotSupportedException();
		}
	}
}
