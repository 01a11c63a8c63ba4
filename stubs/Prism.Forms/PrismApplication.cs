// Stand-in for Prism's Unity application class (Prism.Unity.Forms' PrismApplication).
using System;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplication : Application
    {
        /// <summary>
        /// Registers the platform's types, then the app's, then calls OnInitialized.
        /// </summary>
        protected PrismApplication(Action<IContainerRegistry> registerPlatformTypes = null)
        {
            var container = new UnityContainerExtension(new UnityContainer());
            Container = container;

            ViewModelLocator.ViewModelFactory = (view, type) => container.Instance.Resolve(type,
                new DependencyOverride(typeof(INavigationService), new PageNavigationService(container, view as Page)));

            // Prism also registers its dialog, page dialog, device and module services at this
            // point, whereas this stub registers just these three.
            container.Instance.RegisterInstance<IContainerProvider>(container);
            container.Instance.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            container.Instance.RegisterFactory<INavigationService>(c => new PageNavigationService(container, null));
            NavigationService = new PageNavigationService(container, null);

            registerPlatformTypes?.Invoke(container);
            RegisterTypes(container);
            OnInitialized();
        }

        public IContainerProvider Container { get; }

        protected INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }

    namespace Services
    {
        /// <summary>Prism's page services live here; the app only imports the namespace.</summary>
        internal static class NamespaceMarker
        {
        }
    }
}
