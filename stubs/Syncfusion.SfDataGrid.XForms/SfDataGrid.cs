// Stand-in for Syncfusion's SfDataGrid (not served here): a header row with one title per column,
// then one row per item of ItemsSource that passes View.Filter, with one cell per column bound to
// the column's MappingName. A tap selects a row (unless SelectionMode is None), a row drag raises
// QueryRowDragging with 1-based row numbers (row 0 is the header), and a pull runs
// PullToRefreshCommand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public class SfDataGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid), null,
                propertyChanged: (b, o, n) => ((SfDataGrid)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfDataGrid), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfDataGrid)b).ShowRows());

        public static readonly BindableProperty CurrentItemProperty =
            BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(SfDataGrid), null, BindingMode.TwoWay);

        public static readonly BindableProperty PullToRefreshCommandProperty =
            BindableProperty.Create(nameof(PullToRefreshCommand), typeof(ICommand), typeof(SfDataGrid));

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfDataGrid), SelectionMode.None);

        public static readonly BindableProperty GridStyleProperty =
            BindableProperty.Create(nameof(GridStyle), typeof(DataGridStyle), typeof(SfDataGrid), null,
                propertyChanged: (b, o, n) => ((SfDataGrid)b).ShowRows());

        public static readonly BindableProperty RowDragDropTemplateProperty =
            BindableProperty.Create(nameof(RowDragDropTemplate), typeof(DataTemplate), typeof(SfDataGrid));

        public static readonly BindableProperty AutoGenerateColumnsProperty =
            BindableProperty.Create(nameof(AutoGenerateColumns), typeof(bool), typeof(SfDataGrid), false);

        public static readonly BindableProperty ColumnSizerProperty =
            BindableProperty.Create(nameof(ColumnSizer), typeof(ColumnSizer), typeof(SfDataGrid), ColumnSizer.None);

        public static readonly BindableProperty AllowSwipingProperty =
            BindableProperty.Create(nameof(AllowSwiping), typeof(bool), typeof(SfDataGrid), false);

        public static readonly BindableProperty AllowEditingProperty =
            BindableProperty.Create(nameof(AllowEditing), typeof(bool), typeof(SfDataGrid), false);

        public static readonly BindableProperty AllowDeletingProperty =
            BindableProperty.Create(nameof(AllowDeleting), typeof(bool), typeof(SfDataGrid), false);

        public static readonly BindableProperty AllowPullToRefreshProperty =
            BindableProperty.Create(nameof(AllowPullToRefresh), typeof(bool), typeof(SfDataGrid), false);

        public static readonly BindableProperty AllowDraggingRowProperty =
            BindableProperty.Create(nameof(AllowDraggingRow), typeof(bool), typeof(SfDataGrid), false);

        public static readonly BindableProperty NavigationModeProperty =
            BindableProperty.Create(nameof(NavigationMode), typeof(NavigationMode), typeof(SfDataGrid), NavigationMode.Row);

        public static readonly BindableProperty SelectionUnitProperty =
            BindableProperty.Create(nameof(SelectionUnit), typeof(SelectionUnit), typeof(SfDataGrid), SelectionUnit.Row);

        public static readonly BindableProperty HeaderRowHeightProperty =
            BindableProperty.Create(nameof(HeaderRowHeight), typeof(double), typeof(SfDataGrid), -1.0,
                propertyChanged: (b, o, n) => ((SfDataGrid)b).ShowRows());

        static readonly DataGridStyle DefaultStyle = new DataGridStyle();

        readonly StackLayout _rows = new StackLayout { Spacing = 0 };
        List<object> _records = new List<object>();
        bool _viewCreatedSent;

        public SfDataGrid()
        {
            View = new GridCollectionView(ShowRows);
            Columns.CollectionChanged += OnColumnsChanged;
            Content = _rows;
        }

        /// <summary>The items; an IList is needed for a row drag to move its item.</summary>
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

        public object CurrentItem
        {
            get => GetValue(CurrentItemProperty);
            set => SetValue(CurrentItemProperty, value);
        }

        /// <summary>Executed by a pull when AllowPullToRefresh is set.</summary>
        public ICommand PullToRefreshCommand
        {
            get => (ICommand)GetValue(PullToRefreshCommandProperty);
            set => SetValue(PullToRefreshCommandProperty, value);
        }

        /// <summary>None (the default): a tap selects nothing; Single: a tap selects the row.</summary>
        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        /// <summary>The colours of the header, the rows and the selected row.</summary>
        public DataGridStyle GridStyle
        {
            get => (DataGridStyle)GetValue(GridStyleProperty);
            set => SetValue(GridStyleProperty, value);
        }

        /// <summary>The view shown under the finger while a row is dragged; held only, no drag is drawn here.</summary>
        public DataTemplate RowDragDropTemplate
        {
            get => (DataTemplate)GetValue(RowDragDropTemplateProperty);
            set => SetValue(RowDragDropTemplateProperty, value);
        }

        /// <summary>Held for the code that sets it (always false); the columns are the ones in Columns.</summary>
        public bool AutoGenerateColumns
        {
            get => (bool)GetValue(AutoGenerateColumnsProperty);
            set => SetValue(AutoGenerateColumnsProperty, value);
        }

        /// <summary>Held for the code that sets it; no widths are measured here.</summary>
        public ColumnSizer ColumnSizer
        {
            get => (ColumnSizer)GetValue(ColumnSizerProperty);
            set => SetValue(ColumnSizerProperty, value);
        }

        /// <summary>Held for the code that sets it.</summary>
        public bool AllowSwiping
        {
            get => (bool)GetValue(AllowSwipingProperty);
            set => SetValue(AllowSwipingProperty, value);
        }

        /// <summary>Held for the code that sets it; no cell is edited here.</summary>
        public bool AllowEditing
        {
            get => (bool)GetValue(AllowEditingProperty);
            set => SetValue(AllowEditingProperty, value);
        }

        /// <summary>Held for the code that sets it.</summary>
        public bool AllowDeleting
        {
            get => (bool)GetValue(AllowDeletingProperty);
            set => SetValue(AllowDeletingProperty, value);
        }

        /// <summary>Whether a pull runs PullToRefreshCommand.</summary>
        public bool AllowPullToRefresh
        {
            get => (bool)GetValue(AllowPullToRefreshProperty);
            set => SetValue(AllowPullToRefreshProperty, value);
        }

        /// <summary>Whether rows can be dragged.</summary>
        public bool AllowDraggingRow
        {
            get => (bool)GetValue(AllowDraggingRowProperty);
            set => SetValue(AllowDraggingRowProperty, value);
        }

        /// <summary>Held for the code that sets it.</summary>
        public NavigationMode NavigationMode
        {
            get => (NavigationMode)GetValue(NavigationModeProperty);
            set => SetValue(NavigationModeProperty, value);
        }

        /// <summary>Held for the code that sets it; a tap selects a whole row here.</summary>
        public SelectionUnit SelectionUnit
        {
            get => (SelectionUnit)GetValue(SelectionUnitProperty);
            set => SetValue(SelectionUnitProperty, value);
        }

        public double HeaderRowHeight
        {
            get => (double)GetValue(HeaderRowHeightProperty);
            set => SetValue(HeaderRowHeightProperty, value);
        }

        public GridColumnCollection Columns { get; } = new GridColumnCollection();

        public GridColumnSizer GridColumnSizer { get; } = new GridColumnSizer();

        /// <summary>The rows' view over ItemsSource; GridViewCreated is raised once it shows ItemsSource.</summary>
        public GridCollectionView View { get; }

        public event EventHandler<GridViewCreatedEventArgs> GridViewCreated;

        public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;

        public event EventHandler<QueryRowDraggingEventArgs> QueryRowDragging;

        public void ClearSelection()
        {
            SelectedItem = null;
            CurrentItem = null;
        }

        /// <summary>
        /// Plays the renderer's part for a tap on the row that shows <paramref name="rowData"/>: unless
        /// SelectionMode is None, selects it (SelectedItem, CurrentItem) and raises SelectionChanged.
        /// </summary>
        public void SendRowTapped(object rowData)
        {
            if (!_records.Contains(rowData))
            {
                throw new ArgumentException("No row shows this item.", nameof(rowData));
            }

            if (SelectionMode == SelectionMode.None || Equals(SelectedItem, rowData))
            {
                return;
            }

            SelectedItem = rowData;
            CurrentItem = rowData;
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(new List<object> { rowData }));
        }

        /// <summary>
        /// Plays the renderer's part for a drag of row <paramref name="from"/> dropped on row
        /// <paramref name="to"/> (1-based: row 0 is the header): raises QueryRowDragging with DragStarted and
        /// then DragEnded, then moves the item in ItemsSource (an IList) to the dropped row's place. Does
        /// nothing unless AllowDraggingRow is set.
        /// </summary>
        public void SendRowDrag(int from, int to)
        {
            if (!AllowDraggingRow)
            {
                return;
            }

            if (from < 1 || from > _records.Count || to < 1 || to > _records.Count)
            {
                throw new ArgumentOutOfRangeException(from < 1 || from > _records.Count ? nameof(from) : nameof(to));
            }

            var dragged = _records[from - 1];
            var target = _records[to - 1];
            QueryRowDragging?.Invoke(this, new QueryRowDraggingEventArgs(QueryRowDraggingReason.DragStarted, dragged, from, from));
            QueryRowDragging?.Invoke(this, new QueryRowDraggingEventArgs(QueryRowDraggingReason.DragEnded, dragged, from, to));

            if (from != to && ItemsSource is IList list)
            {
                list.Remove(dragged);
                var index = list.IndexOf(target);
                list.Insert(to > from ? index + 1 : index, dragged);
            }
        }

        /// <summary>Plays the renderer's part for a pull: runs PullToRefreshCommand when AllowPullToRefresh is set.</summary>
        public void SendPull()
        {
            if (AllowPullToRefresh && PullToRefreshCommand?.CanExecute(null) == true)
            {
                PullToRefreshCommand.Execute(null);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var column in Columns)
            {
                SetInheritedBindingContext(column, BindingContext);
            }
        }

        void OnItemsSourceChanged(object oldSource, object newSource)
        {
            if (oldSource is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnItemsChanged;
            }

            if (newSource is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnItemsChanged;
            }

            ShowRows();

            // As a renderer would, the view's creation is reported on a later pass of the main thread,
            // once the page that holds this grid has been built.
            if (newSource != null && !_viewCreatedSent)
            {
                _viewCreatedSent = true;
                Device.BeginInvokeOnMainThread(() => GridViewCreated?.Invoke(this, new GridViewCreatedEventArgs()));
            }
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowRows();

        void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (GridColumn column in e.NewItems)
                {
                    SetInheritedBindingContext(column, BindingContext);
                }
            }

            ShowRows();
        }

        void ShowRows()
        {
            var style = GridStyle ?? DefaultStyle;
            var filter = View.Filter;
            _records = (ItemsSource as IEnumerable)?.Cast<object>().Where(item => filter == null || filter(item)).ToList()
                ?? new List<object>();

            _rows.Children.Clear();

            var header = NewRow(style.GetHeaderBackgroundColor());
            if (HeaderRowHeight > 0)
            {
                header.HeightRequest = HeaderRowHeight;
            }

            for (var i = 0; i < Columns.Count; i++)
            {
                var title = Columns[i].CreateHeaderCell(style.GetHeaderForegroundColor());
                Grid.SetColumn(title, i);
                header.Children.Add(title);
            }

            _rows.Children.Add(header);

            foreach (var item in _records)
            {
                var selected = SelectedItem != null && Equals(item, SelectedItem);
                var row = NewRow(selected ? style.GetSelectionBackgroundColor() : style.GetRecordBackgroundColor());
                row.BindingContext = item;
                for (var i = 0; i < Columns.Count; i++)
                {
                    var cell = Columns[i].CreateCell(selected ? style.GetSelectionForegroundColor() : style.GetRecordForegroundColor());
                    Grid.SetColumn(cell, i);
                    row.Children.Add(cell);
                }

                _rows.Children.Add(row);
            }
        }

        Grid NewRow(Color background)
        {
            var row = new Grid { BackgroundColor = background, ColumnSpacing = 0 };
            foreach (var _ in Columns)
            {
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            return row;
        }
    }
}
