// Stand-in for Prism's navigation (Prism.Navigation): URIs of one page name with a query,
// absolute ("/A?x=1") to replace the main page, relative ("A") to push on the current NavigationPage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public enum NavigationMode
    {
        Back,
        New
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        T GetValue<T>(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : INavigationParameters
    {
        /// <summary>
        /// The mode is stored as an ordinary entry, so it counts in Count and shows in ContainsKey
        /// and enumeration; Prism keeps it among internal parameters, apart from these.
        /// </summary>
        internal const string NavigationModeKey = "__NavigationMode";

        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters()
        {
        }

        public NavigationParameters(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "");
            }
        }

        public int Count => _entries.Count;

        /// <summary>
        /// A missing key makes First throw InvalidOperationException here; Prism's
        /// NavigationParameters indexer returns null instead.
        /// </summary>
        public object this[string key] => _entries.First(x => x.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(x => x.Key == key);

        public T GetValue<T>(string key)
        {
            if (TryGetValue<T>(key, out var value))
                return value;

            return default;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries.Where(x => x.Key == key))
            {
                if (entry.Value is T typed)
                {
                    value = typed;
                    return true;
                }

                if (entry.Value is string text)
                {
                    var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                    value = (T)(target.IsEnum ? Enum.Parse(target, text) : Convert.ChangeType(text, target, System.Globalization.CultureInfo.InvariantCulture));
                    return true;
                }
            }

            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
        {
            // Parameters without a mode give New here; Prism's GetNavigationMode throws when the
            // mode is not available.
            return parameters.TryGetValue<NavigationMode>(NavigationParameters.NavigationModeKey, out var mode) ? mode : NavigationMode.New;
        }
    }

    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }
}
