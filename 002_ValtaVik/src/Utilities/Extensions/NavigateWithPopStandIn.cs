using System.Threading.Tasks;
using Prism.Navigation;

namespace ValtaVik.Utilities.Extensions
{
    /// <summary>
    /// Stand-in until issue 6's NavigateWithPop is merged (drop this file then): navigates to the
    /// uri but leaves the pages below it in place.
    /// </summary>
    public static class NavigationServiceExtensions
    {
        public static Task<INavigationResult> NavigateWithPop(this INavigationService navigationService, string uri, int pops = 1)
        {
            return navigationService.NavigateAsync(uri);
        }
    }
}
