/*
 * Immutable menu entry that pairs a display name and an icon with the navigation target
 * MenuViewModel opens when the entry is picked. Its internal constructor means only this assembly
 * creates entries.
 */
using Prism.Mvvm;
using ValtaVik.Models;
using Xamarin.Forms;

namespace ValtaVik.ViewModels
{
    public class MenuItemViewModel : BindableBase
    {
        internal MenuItemViewModel(string name, ImageSource image, string path)
        {
            TargetUri = path;
            Image = image;
            Name = name;
        }
        public ImageSource Image { get; }
    
        public string Name { get; }
        public string TargetUri { get; }
    }
}
