// Stand-in for Rg.Plugins.Popup's PopupNavigation (not served here): a popup stack above the app's
// pages. Pushing shows a popup (its Appearing is raised), popping removes it (its Disappearing is raised).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    sealed class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _stack.AsReadOnly();

        /// <summary>
        /// The animate argument is ignored and the returned task has already completed, unlike
        /// Rg.Plugins.Popup, which awaits the popup's animation and its platform renderer.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("The page has already been pushed.");

            _stack.Add(page);

            // A shown popup belongs to the application, as the platform's popup renderer makes it:
            // application resources and DynamicResource lookups reach it.
            if (page.Parent == null && Application.Current != null)
                page.Parent = Application.Current;
            page.IsPlatformEnabled = true;

            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                throw new InvalidOperationException("No page in the popup stack.");

            return RemovePageAsync(_stack[_stack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                throw new InvalidOperationException("No page in the popup stack.");

            while (_stack.Count > 0)
                await RemovePageAsync(_stack[_stack.Count - 1], animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (!_stack.Remove(page))
                throw new InvalidOperationException("The page is not in the popup stack.");

            page.SendDisappearing();

            if (page.Parent == Application.Current)
                page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
