using System;
using System.Linq;
using System.Threading.Tasks;
using Headless;
using Prism.Navigation;
using Xamarin.Forms;

namespace ValtaVik.Example
{
    /// <summary>
    /// Starts the headless platform, loads the app as MainActivity does, and prints the page shown.
    /// </summary>
    public static class Program
    {
        public static async Task Main()
        {
            HeadlessPlatform.Start();
            var app = await HeadlessPlatform.InvokeAsync(() =>
            {
                var application = new App(new ExamplePlatformApp());
                HeadlessPlatform.LoadApplication(application);
                return application;
            });

            await HeadlessPlatform.WaitUntilAsync(() => app.MainPage != null, TimeSpan.FromSeconds(60));
            await Task.Delay(500);
            Console.WriteLine(await HeadlessPlatform.InvokeAsync(() => Describe(PageNavigationService.Top(app.MainPage))));

            // The app's workers live as long as its process, as on a phone: closing the app ends it.
            Environment.Exit(0);
        }

        /// <summary>
        /// The page's title and the texts of its labels and buttons, one a line.
        /// </summary>
        public static string Describe(Page page)
        {
            var texts = page.Descendants().Where(x => IsShown(x, page)).Select(x => x switch
            {
                Label label => label.Text,
                Button button => "[" + button.Text + "]",
                _ => null
            }).Where(x => !string.IsNullOrEmpty(x));

            return $"Page: {page.GetType().Name} \"{page.Title}\"" + Environment.NewLine + string.Join(Environment.NewLine, texts);
        }

        static bool IsShown(Element element, Page page)
        {
            for (var current = element; current != null && current != page; current = current.Parent)
            {
                if (current is VisualElement visual && !visual.IsVisible)
                    return false;
            }

            return true;
        }
    }
}
