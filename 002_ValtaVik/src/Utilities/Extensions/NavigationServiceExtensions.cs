using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;

namespace ValtaVik.Utilities.Extensions
{
    public static class NavigationServiceExtensions
    {
        /// <summary>
        /// Navigates to the uri in place of the last pops pages, so going back from it leads where
        /// going back from them led. Each "../" removes one page, as Prism reads the uri.
        /// </summary>
        public static Task<INavigationResult> NavigateWithPop(this INavigationService navigationService, string uri, int pops = 1)
        {
            return navigationService.NavigateAsync(string.Concat(Enumerable.Repeat("../", pops)) + uri);
        }
    }
}
