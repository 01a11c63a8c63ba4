/*
 * Builds the portfolio page's UI in code: an add button plus four tabs whose asset grid, charts
 * and settings view bind to the auto-wired view model.
 */
using Prism.Mvvm;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.XForms.TabView;
using ValtaVik.Controls;
using ValtaVik.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValtaVik.Views
{
    public partial class Portfolio : CustomContentPage
    {
        #region Private methods

        private void InitializeComponent()
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            ViewModelLocator.SetAutowireViewModel(this, true);
            SetBinding(TitleProperty, new Binding("Title.Value", BindingMode.OneWay));
            IsBusy = false;
            SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, true);

            // Toolbar
            var addAssetToolbarItem = new ToolbarItem
            {
                Text = "Test",
                IconImageSource = "AddNewToolBar.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };
            addAssetToolbarItem.SetBinding(MenuItem.CommandProperty, "AddAssetCommand");
            ToolbarItems.Add(addAssetToolbarItem);

            var rootGrid = new Grid();
            rootGrid.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");

            // Tab view
            TabView = new SfTabView
            {
                VisibleHeaderCount = 4,
                TabHeaderPosition = TabHeaderPosition.Top,
                TabHeight = 40,
                EnableSwiping = true,
                OverflowMode = OverflowMode.Scroll,
                TabWidthMode = TabWidthMode.BasedOnText,
                DisplayMode = TabDisplayMode.Text
            };
            TabView.SetDynamicResource(SfTabView.TabHeaderBackgroundColorProperty, "NavigationBarBackgroundcolor");
            TabView.SelectionChanged += TabView_OnSelectionChanged;

            var selectionIndicatorSettings = new SelectionIndicatorSettings
            {
                StrokeThickness = 2,
                Position = SelectionIndicatorPosition.Bottom
            };
            selectionIndicatorSettings.SetDynamicResource(SelectionIndicatorSettings.ColorProperty, "PrimaryColor");
            TabView.SelectionIndicatorSettings = selectionIndicatorSettings;

            // Assets tab
            var assetsTab = new SfTabItem
            {
                Title = "ASSETS",
                Style = (Style)GetStaticResource("TabItemStyle")
            };

            var assetsGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
            assetsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            assetsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var assetsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill
            };
            assetsLayout.SetBinding(IsVisibleProperty,
                new Binding("ShowNoAssetsHelp.Value", converter: (IValueConverter)GetStaticResource("BooleanInvertConverter")));
            Grid.SetRowSpan(assetsLayout, 2);

            dataGrid = new SfDataGrid
            {
                AutoGenerateColumns = false,
                ColumnSizer = ColumnSizer.Star,
                AllowSwiping = false,
                AllowEditing = false,
                AllowDeleting = true,
                AllowPullToRefresh = true,
                NavigationMode = NavigationMode.Row,
                SelectionMode = Syncfusion.SfDataGrid.XForms.SelectionMode.Single,
                SelectionUnit = SelectionUnit.Row,
                HeaderRowHeight = 30,
                AllowDraggingRow = true,
                GridStyle = (DataGridStyle)GetStaticResource("DarkDataGridStyle"),
                Style = (Style)GetStaticResource("DataGridStyle"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            dataGrid.SetBinding(SfDataGrid.ItemsSourceProperty, "Assets");
            dataGrid.SetBinding(SfDataGrid.SelectedItemProperty, "SelectedItem");
            dataGrid.SetBinding(SfDataGrid.PullToRefreshCommandProperty, "PullToRefreshCommand");
            dataGrid.QueryRowDragging += DataGrid_OnQueryRowDragging;

            dataGrid.Columns.Add(new GridTextColumn
            {
                HeaderText = "Name",
                MappingName = "DisplayName",
                AllowEditing = false,
                ColumnSizer = ColumnSizer.LastColumnFill,
                TextAlignment = TextAlignment.Start,
                Padding = new Thickness(10, 0, 6, 0),
                HeaderCellTextSize = 13,
                HeaderTextAlignment = TextAlignment.Center,
                CellTextSize = 15
            });
            dataGrid.Columns.Add(new GridTextColumn
            {
                HeaderText = "Quantity",
                MappingName = "QuantityDescription",
                AllowEditing = false,
                Padding = new Thickness(4, 0, 4, 0),
                ColumnSizer = ColumnSizer.Auto,
                HeaderCellTextSize = 13,
                HeaderTextAlignment = TextAlignment.Center,
                CellTextSize = 15
            });
            dataGrid.Columns.Add(new GridTextColumn
            {
                HeaderText = "Valuation",
                MappingName = "ValuationInPortfolioCurrencyDisplayText",
                AllowEditing = false,
                Padding = new Thickness(4, 0, 4, 0),
                TextAlignment = TextAlignment.End,
                ColumnSizer = ColumnSizer.Auto,
                HeaderCellTextSize = 13,
                HeaderTextAlignment = TextAlignment.Center,
                CellTextSize = 15
            });

            var rowDragDropTemplateLoader = new RowDragDropTemplateLoader();
            var rowDragDropTemplate = new DataTemplate(rowDragDropTemplateLoader.LoadDataTemplate);
            rowDragDropTemplateLoader.parentValues = new object[]
            {
                rowDragDropTemplate, dataGrid, assetsLayout, assetsGrid, assetsTab, TabView, rootGrid, this
            };
            rowDragDropTemplateLoader.root = this;
            dataGrid.RowDragDropTemplate = rowDragDropTemplate;

            assetsLayout.Children.Add(dataGrid);

            var archivedAssetsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 10, 10),
                Style = (Style)GetStaticResource("InfoLabelStyle")
            };
            archivedAssetsLabel.SetBinding(Label.TextProperty, "ArchivedAssetsLinkText.Value");
            archivedAssetsLabel.SetBinding(IsVisibleProperty, "ShowArchivedAssetsLink.Value");

            var openArchivedAssetsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            openArchivedAssetsTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenArchivedAssetsPageCommand");
            archivedAssetsLabel.GestureRecognizers.Add(openArchivedAssetsTap);

            assetsLayout.Children.Add(archivedAssetsLabel);
            assetsGrid.Children.Add(assetsLayout);

            var noAssetsHelpLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(20),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            noAssetsHelpLayout.SetBinding(IsVisibleProperty, "ShowNoAssetsHelp.Value");
            noAssetsHelpLayout.Children.Add(new Label
            {
                Text = "This is the portfolio page.",
                Style = (Style)GetStaticResource("InfoLabelStyle")
            });
            noAssetsHelpLayout.Children.Add(new Label
            {
                Text = "This portfolio currently has no assets.",
                Style = (Style)GetStaticResource("InfoLabelStyle")
            });
            noAssetsHelpLayout.Children.Add(new Label
            {
                Text = "Click on the plus button above to add an asset or press the back button to go back to the dashboard page.",
                Style = (Style)GetStaticResource("InfoLabelStyle")
            });
            assetsGrid.Children.Add(noAssetsHelpLayout);

            assetsTab.Content = assetsGrid;
            TabView.Items.Add(assetsTab);

            // Charts tab
            var chartsTab = new SfTabItem
            {
                Title = "CHARTS",
                Style = (Style)GetStaticResource("TabItemStyle")
            };

            var chartsGrid = new Grid();
            chartsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            chartsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var allocationChart = new SfChart
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 20, 0, 20),
                Legend = new ChartLegend
                {
                    IsVisible = true,
                    DockPosition = LegendPlacement.Bottom,
                    OverflowMode = ChartLegendOverflowMode.Scroll,
                    Margin = new Thickness(0, 0, 0, 0)
                }
            };
            Grid.SetRow(allocationChart, 0);

            var allocationPrimaryAxis = new CategoryAxis();
            allocationPrimaryAxis.SetDynamicResource(ChartAxis.LabelStyleProperty, "AxisLabelStyle");
            allocationChart.PrimaryAxis = allocationPrimaryAxis;

            var allocationAxisTitle = new ChartAxisTitle();
            allocationAxisTitle.SetDynamicResource(ChartAxisTitle.TextColorProperty, "ChartOnPrimary");
            var allocationSecondaryAxis = new NumericalAxis { Title = allocationAxisTitle };
            allocationSecondaryAxis.SetDynamicResource(ChartAxis.LabelStyleProperty, "AxisLabelStyle");
            allocationChart.SecondaryAxis = allocationSecondaryAxis;

            var allocationSeries = new PieSeries
            {
                XBindingPath = "Name",
                YBindingPath = "Value",
                IsVisibleOnLegend = true,
                EnableDataPointSelection = true,
                EnableTooltip = true,
                CircularCoefficient = 0.65,
                ExplodeOnTouch = true,
                DataMarkerPosition = CircularSeriesDataMarkerPosition.Outside,
                DataMarker = new ChartDataMarker
                {
                    ShowMarker = true,
                    LabelContent = LabelContent.Percentage,
                    LabelStyle = new DataMarkerLabelStyle
                    {
                        LabelPosition = DataMarkerLabelPosition.Center,
                        Margin = new Thickness(2),
                        LabelFormat = "#.#"
                    }
                }
            };
            allocationSeries.SetBinding(ChartSeries.ItemsSourceProperty, "HistoricalData.Value.HistoricalDataAllocation.Value");
            allocationChart.Series.Add(allocationSeries);
            chartsGrid.Children.Add(allocationChart);

            var historyChart = new SfChart
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 20)
            };
            Grid.SetRow(historyChart, 1);

            var historyPrimaryAxis = new CategoryAxis();
            historyPrimaryAxis.SetDynamicResource(ChartAxis.LabelStyleProperty, "AxisLabelStyle");
            historyChart.PrimaryAxis = historyPrimaryAxis;

            var historyAxisTitle = new ChartAxisTitle();
            historyAxisTitle.SetDynamicResource(ChartAxisTitle.TextColorProperty, "ChartOnPrimary");
            var historySecondaryAxis = new NumericalAxis { Title = historyAxisTitle };
            historySecondaryAxis.SetDynamicResource(ChartAxis.LabelStyleProperty, "AxisLabelStyle");
            historyChart.SecondaryAxis = historySecondaryAxis;

            var historySeries = new LineSeries
            {
                XBindingPath = "Date",
                YBindingPath = "Value",
                IsVisibleOnLegend = true,
                EnableDataPointSelection = true,
                EnableTooltip = true
            };
            historySeries.SetBinding(ChartSeries.ItemsSourceProperty, "HistoricalData.Value.HistoricalData.Value");
            historySeries.SetDynamicResource(ChartSeries.ColorProperty, "PrimaryColor");
            historyChart.Series.Add(historySeries);
            chartsGrid.Children.Add(historyChart);

            chartsTab.Content = chartsGrid;
            TabView.Items.Add(chartsTab);

            // Settings tab
            var settingsTab = new SfTabItem
            {
                Title = "SETTINGS",
                Style = (Style)GetStaticResource("TabItemStyle")
            };
            EditPortfolioView = new EditPortfolioView();
            EditPortfolioView.SetBinding(BindingContextProperty, "EditPortfolioViewModel");
            settingsTab.Content = EditPortfolioView;
            TabView.Items.Add(settingsTab);

            // Help tab
            var helpTab = new SfTabItem
            {
                Title = "HELP",
                Style = (Style)GetStaticResource("TabItemStyle")
            };

            var helpLayout = new StackLayout
            {
                Margin = new Thickness(10),
                Padding = new Thickness(10)
            };
            helpLayout.Children.Add(new Label
            {
                Text = "What is the portfolio page?",
                Style = (Style)GetStaticResource("Bold")
            });
            helpLayout.Children.Add(new Label
            {
                Text = "Here you see the assets for a specific portfolio.",
                Style = (Style)GetStaticResource("Text")
            });
            helpLayout.Children.Add(new Label
            {
                Text = "How to add an asset",
                Style = (Style)GetStaticResource("Bold")
            });
            helpLayout.Children.Add(new Label
            {
                Text = "Click on the + button on the navigation bar above.",
                Style = (Style)GetStaticResource("Text")
            });
            helpLayout.Children.Add(new Label
            {
                Text = "How to delete an asset",
                Style = (Style)GetStaticResource("Bold")
            });
            helpLayout.Children.Add(new Label
            {
                Text = "Click on the asset name to go to the asset details page. There you can click the red Delete button.",
                Style = (Style)GetStaticResource("Text")
            });
            helpLayout.Children.Add(new Label
            {
                Text = "How to reorder the assets",
                Style = (Style)GetStaticResource("Bold")
            });
            helpLayout.Children.Add(new Label
            {
                Text = "Do a long tap on an asset name, then drag and drop to desired location.",
                Style = (Style)GetStaticResource("Text")
            });

            helpTab.Content = helpLayout;
            TabView.Items.Add(helpTab);

            rootGrid.Children.Add(TabView);
            Content = rootGrid;
        }

        private static object GetStaticResource(string key)
        {
            // Reads only application-level resources; a missing key makes the indexer throw.
            return Xamarin.Forms.Application.Current.Resources[key];
        }

        #endregion
    }
}
