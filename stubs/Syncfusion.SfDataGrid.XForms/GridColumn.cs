// Stand-in for Syncfusion's SfDataGrid columns (not served here): a column has a header title and
// makes the cell of each row, bound to the row's item through MappingName.
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public abstract class GridColumn : BindableObject
    {
        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(GridColumn));

        public string HeaderText
        {
            get => (string)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        /// <summary>The property of a row's item that the cell shows.</summary>
        public string MappingName { get; set; }

        /// <summary>Held for the code that sets it; no cell is edited here.</summary>
        public bool AllowEditing { get; set; }

        /// <summary>Held for the code that sets it; no widths are measured here.</summary>
        public ColumnSizer ColumnSizer { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public Thickness Padding { get; set; }

        public double CellTextSize { get; set; } = 14;

        public TextAlignment HeaderTextAlignment { get; set; }

        public double HeaderCellTextSize { get; set; } = 14;

        internal View CreateHeaderCell(Color textColor)
        {
            var title = new Label
            {
                FontSize = HeaderCellTextSize,
                HorizontalTextAlignment = HeaderTextAlignment,
                TextColor = textColor
            };
            title.SetBinding(Label.TextProperty, new Binding(nameof(HeaderText), source: this));
            return title;
        }

        /// <summary>The cell of one row; it takes the row's item as its BindingContext.</summary>
        internal virtual View CreateCell(Color textColor) => CreateTextCell(textColor, null);

        protected View CreateTextCell(Color textColor, string stringFormat)
        {
            var cell = new Label
            {
                FontSize = CellTextSize,
                HorizontalTextAlignment = TextAlignment,
                Padding = Padding,
                TextColor = textColor
            };
            cell.SetBinding(Label.TextProperty, new Binding(MappingName, stringFormat: stringFormat));
            return cell;
        }
    }

    public class GridTextColumn : GridColumn
    {
    }

    /// <summary>A column of dates, shown in the short date form of the current culture.</summary>
    public class GridDateTimeColumn : GridColumn
    {
        internal override View CreateCell(Color textColor) => CreateTextCell(textColor, "{0:d}");
    }

    /// <summary>A column whose cells are made from CellTemplate.</summary>
    public class GridTemplateColumn : GridColumn
    {
        public DataTemplate CellTemplate { get; set; }

        internal override View CreateCell(Color textColor) =>
            CellTemplate?.CreateContent() as View ?? base.CreateCell(textColor);
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        /// <summary>The column whose MappingName is <paramref name="mappingName"/>, or null.</summary>
        public GridColumn this[string mappingName] => this.FirstOrDefault(column => column.MappingName == mappingName);
    }
}
