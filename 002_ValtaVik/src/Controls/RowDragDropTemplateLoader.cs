using Xamarin.Forms;

namespace ValtaVik.Controls
{
    /// <summary>
    /// Loads the view shown under the finger while a grid row is dragged, as compiled XAML loads a
    /// template: the page hands in the template's parents and root before the first load.
    /// </summary>
    public class RowDragDropTemplateLoader
    {
        public object[] parentValues;
        public object root;

        public object LoadDataTemplate()
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, "DisplayName");
            return label;
        }
    }
}
