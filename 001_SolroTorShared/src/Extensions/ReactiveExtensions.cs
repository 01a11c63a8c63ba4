/*
 * Turns an observable into a stream of current/previous pairs using Rx Scan, so each emission also
 * carries the value before it.
 */
using System;
using System.Reactive.Linq;

namespace SolroTor.Shared.Extensions
{
    public static class ReactiveExtensions
    {
        public class CurrentAndPrevious<TItem>
        {
            public CurrentAndPrevious(TItem current, TItem previous)
            {
                Current = current;
                Previous = previous;
            }
            public TItem Current { get; }
            public TItem Previous { get; }
        }

        public static IObservable<CurrentAndPrevious<TSource>> PairWithPrevious<TSource>(this IObservable<TSource> source)
        {
            // The seed holds defaults, so the first pair's Previous is default(TSource); Scan
            // keeps a separate accumulator for each subscription.
            return source.Scan(
                new CurrentAndPrevious<TSource>(default(TSource), default(TSource)),
                (acc, current) => new CurrentAndPrevious<TSource>(current, acc.Current));
        }
    }
}
