// Stand-in for Prism's MVVM helpers (Prism.Mvvm): BindableBase and ViewModelLocator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Views.X gets ViewModels.XViewModel, or the view model registered for the view, from the container.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if ((bool?)newValue == true)
                        Autowire(bindable);
                });

        internal static Func<object, Type, object> ViewModelFactory { get; set; }

        internal static Dictionary<Type, Type> Registrations { get; } = new Dictionary<Type, Type>();

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        internal static void Autowire(object view)
        {
            if (!(view is BindableObject bindable) || ViewModelFactory == null)
                return;

            var viewModelType = GetViewModelType(view.GetType());
            if (viewModelType != null)
                bindable.BindingContext = ViewModelFactory(view, viewModelType);
        }

        internal static Type GetViewModelType(Type viewType)
        {
            if (Registrations.TryGetValue(viewType, out var registered))
                return registered;

            // Always appends ViewModel, so a view named LoginView looks for LoginViewViewModel;
            // Prism's default convention appends only Model to a name that ends in View, giving
            // LoginViewModel.
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel";
            return viewType.Assembly.GetType(name);
        }
    }
}
