/*
 * Holds no state and no behavior; its constructor does nothing.
 */
using Prism.Navigation;
using Prism.Mvvm;
using ValtaVik.Models;
using ValtaVik.Navigation;
using ValtaVik.Utilities;
using ValtaVik.Services.Logging;
using ValtaVik.Managers.Abstract;

namespace ValtaVik.ViewModels
{
    internal class MainPageViewModel : BindableBase
    {
        public MainPageViewModel()
        {
        }  
    }
}
