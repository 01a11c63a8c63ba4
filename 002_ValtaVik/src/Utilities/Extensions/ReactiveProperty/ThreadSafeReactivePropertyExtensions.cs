/*
 * Provides an extension that wraps any observable in a ThreadSafeReadOnlyReactiveProperty.
 */
using System;
using System.Reactive.Concurrency;
using Reactive.Bindings;

namespace ValtaVik.Utilities.Extensions.ReactiveProperty
{
    public static class ThreadSafeReactivePropertyExtensions
    {
        /// <summary>
        /// Like ToReadOnlyReactiveProperty, but safe to feed from several threads at once.
        /// </summary>
        public static IReadOnlyReactiveProperty<T> ToThreadSafeReadOnlyReactiveProperty<T>(
            this IObservable<T> source,
            T initialValue = default,
            ReactivePropertyMode mode = ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe,
            IScheduler scheduler = null)
        {
            // The property subscribes to source as it is constructed. By default it drops repeated
            // equal values and gives each new subscriber the current value first. With no
            // scheduler, PropertyChanged is raised on the thread that sent the value.
            return new ThreadSafeReadOnlyReactiveProperty<T>(source, initialValue, mode, scheduler);
        }
    }
}
