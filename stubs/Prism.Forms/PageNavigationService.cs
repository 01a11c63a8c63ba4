// Stand-in for Prism's page navigation service: one per page, so relative navigation pushes on that
// page's NavigationPage; the service of no page works from the page on top. Each leading "../" of a
// relative URI removes one page below the new one, so the new page takes their place.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public class PageNavigationService : INavigationService
    {
        readonly IContainerProvider _container;
        readonly Page _page;

        public PageNavigationService(IContainerProvider container, Page page)
        {
            _container = container;
            _page = page;
        }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            try
            {
                var absolute = name.StartsWith("/");
                var pops = 0;
                for (; name.StartsWith("../"); pops++)
                    name = name.Substring(3);
                var parts = name.TrimStart('/').Split(new[] { '?' }, 2);
                var navigationParameters = new NavigationParameters(parts.Length > 1 ? parts[1] : null);
                foreach (var parameter in parameters ?? new NavigationParameters())
                    navigationParameters.Add(parameter.Key, parameter.Value);
                navigationParameters.Add(NavigationParameters.NavigationModeKey, NavigationMode.New);

                // The whole text before '?' is looked up as one registration name, so a URI with
                // several segments, such as "NavigationPage/Home", fails to resolve and ends in
                // the catch below; Prism's service builds one page for each segment.
                var page = (Page)_container.Resolve<Unity.IUnityContainer>().Resolve(typeof(object), parts[0]);
                Autowire(page);

                if (page is TabbedPage tabbedPage && navigationParameters.TryGetValue<string>("selectedTab", out var selectedTab))
                    tabbedPage.CurrentPage = tabbedPage.Children.FirstOrDefault(x => Root(x).GetType().Name == selectedTab) ?? tabbedPage.CurrentPage;

                foreach (var target in Targets(page))
                    (target as IInitialize)?.Initialize(navigationParameters);

                var application = Application.Current;
                if (absolute || application.MainPage == null)
                {
                    var old = application.MainPage;
                    if (old != null)
                        NavigatedFrom(Top(old), navigationParameters);
                    application.MainPage = page;
                    if (old != null)
                        Destroy(old);
                }
                else
                {
                    var from = CurrentPage();
                    NavigatedFrom(from, navigationParameters);
                    var navigationPage = FindNavigationPage(from);
                    if (navigationPage != null)
                    {
                        await navigationPage.PushAsync(page);
                        for (; pops > 0 && navigationPage.Navigation.NavigationStack.Count > 2; pops--)
                        {
                            var stack = navigationPage.Navigation.NavigationStack;
                            var removed = stack[stack.Count - 2];
                            navigationPage.Navigation.RemovePage(removed);
                            Destroy(removed);
                        }
                    }
                    else
                        await application.MainPage.Navigation.PushModalAsync(page);
                }

                foreach (var target in Targets(page))
                    (target as INavigatedAware)?.OnNavigatedTo(navigationParameters);

                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine($"Navigation to {name} failed: {e}");
                return new NavigationResult { Exception = e };
            }
        }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            var navigationParameters = new NavigationParameters();
            foreach (var parameter in parameters ?? new NavigationParameters())
                navigationParameters.Add(parameter.Key, parameter.Value);
            navigationParameters.Add(NavigationParameters.NavigationModeKey, NavigationMode.Back);

            var from = CurrentPage();
            var navigationPage = FindNavigationPage(from);
            var mainNavigation = Application.Current.MainPage.Navigation;
            if (navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1)
            {
                NavigatedFrom(from, navigationParameters);
                // Unlike NavigateAsync, nothing here is caught, so an exception from popping
                // escapes the returned task; Prism's GoBackAsync reports it in the result's
                // Exception.
                await navigationPage.PopAsync();
            }
            else if (mainNavigation.ModalStack.Count > 0)
            {
                from = mainNavigation.ModalStack.Last();
                NavigatedFrom(from, navigationParameters);
                await mainNavigation.PopModalAsync();
            }
            else
            {
                return new NavigationResult { Exception = new InvalidOperationException("There is no page to go back from.") };
            }

            Destroy(from);
            foreach (var target in Targets(Top(Application.Current.MainPage)))
                (target as INavigatedAware)?.OnNavigatedTo(navigationParameters);

            return new NavigationResult { Success = true };
        }

        Page CurrentPage()
        {
            if (_page != null && FindNavigationPage(_page)?.CurrentPage == _page)
                return _page;

            return Top(Application.Current.MainPage);
        }

        /// <summary>The page on top: the last modal page, else the current page of tabs and navigation pages.</summary>
        public static Page Top(Page page)
        {
            var modal = Application.Current?.MainPage?.Navigation.ModalStack.LastOrDefault();
            if (modal != null && page == Application.Current.MainPage)
                page = modal;

            switch (page)
            {
                case NavigationPage navigationPage:
                    return Top(navigationPage.CurrentPage);
                case TabbedPage tabbedPage when tabbedPage.CurrentPage != null:
                    return Top(tabbedPage.CurrentPage);
                default:
                    return page;
            }
        }

        /// <summary>The page, its tabs and a navigation page's root get view models unless told not to.</summary>
        static void Autowire(Page page)
        {
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
                ViewModelLocator.SetAutowireViewModel(page, true);
            if (page is NavigationPage navigationPage && navigationPage.RootPage != null)
                Autowire(navigationPage.RootPage);
            if (page is TabbedPage tabbedPage)
            {
                foreach (var child in tabbedPage.Children)
                    Autowire(child);
            }
        }

        static Page Root(Page page) => page is NavigationPage navigationPage ? navigationPage.RootPage : page;

        static NavigationPage FindNavigationPage(Element element)
        {
            for (var parent = element?.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is NavigationPage navigationPage)
                    return navigationPage;
            }

            return null;
        }

        static void NavigatedFrom(Page page, INavigationParameters parameters)
        {
            foreach (var target in Targets(page))
                (target as INavigatedAware)?.OnNavigatedFrom(parameters);
        }

        static void Destroy(Page page)
        {
            var pages = page is NavigationPage navigationPage ? navigationPage.Navigation.NavigationStack.ToList() : new List<Page> { page };
            if (page is TabbedPage tabbedPage)
                pages.AddRange(tabbedPage.Children);

            foreach (var child in pages.Where(x => x != page))
                Destroy(child);

            // Only IDestructible.Destroy is called, and the page keeps its BindingContext; Prism's
            // page cleanup also clears the page's behaviors and sets its BindingContext to null.
            foreach (var target in new object[] { page, page.BindingContext }.Distinct())
                (target as IDestructible)?.Destroy();
        }

        /// <summary>The page and its view model, with those of its tabs and of a navigation page's current page.</summary>
        static IEnumerable<object> Targets(Page page)
        {
            var targets = new List<object> { page, page.BindingContext };
            if (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
                targets.AddRange(Targets(navigationPage.CurrentPage));
            if (page is TabbedPage tabbedPage)
                targets.AddRange(tabbedPage.Children.SelectMany(Targets));

            return targets.Where(x => x != null).Distinct();
        }
    }
}
