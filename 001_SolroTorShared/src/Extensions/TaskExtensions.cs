/*
 * Adapts a Task's result by casting or mapping it in a continuation.
 */
using System;
using System.Threading.Tasks;

namespace SolroTor.Shared.Extensions
{
    public static class TaskExtensions
    {
        public static Task<TOut> Cast<TIn, TOut>(this Task<TIn> input) where TOut : TIn
        {
            // Reading input.Result rethrows a faulted input's exception wrapped in an
            // AggregateException, which faults the returned task.
            return input.ContinueWith(x => (TOut)input.Result);
        }

        public static Task<TOut> Select<TIn, TOut>(this Task<TIn> input, Func<TIn, TOut> func)
        {
            return input.ContinueWith(x => func(input.Result));
        }
    }
}
