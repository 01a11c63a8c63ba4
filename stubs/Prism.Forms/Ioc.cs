// Stand-in for Prism's container abstraction (Prism.Ioc) on the Unity container.
using System;
using Prism.Mvvm;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry Register<T>();

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterSingleton<T>();

        IContainerRegistry RegisterInstance<T>(T instance);

        IContainerRegistry RegisterForNavigation<TView>(string name = null);

        IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null);
    }

    public class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
        }

        public IUnityContainer Instance { get; }

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            Instance.RegisterType<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry Register<T>()
        {
            Instance.RegisterType<T>();
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            // Several interfaces of one class share the instance of that class.
            Instance.RegisterType<TTo>(new ContainerControlledLifetimeManager());
            Instance.RegisterFactory<TFrom>(c => c.Resolve<TTo>());
            return this;
        }

        public IContainerRegistry RegisterSingleton<T>()
        {
            Instance.RegisterType<T>(new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            Instance.RegisterInstance(instance);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView>(string name = null)
        {
            Instance.RegisterType(typeof(object), typeof(TView), name ?? typeof(TView).Name);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null)
        {
            ViewModelLocator.Registrations[typeof(TView)] = typeof(TViewModel);
            return RegisterForNavigation<TView>(name);
        }

        public object Resolve(Type type) => Instance.Resolve(type);

        public T Resolve<T>() => Instance.Resolve<T>();
    }
}
