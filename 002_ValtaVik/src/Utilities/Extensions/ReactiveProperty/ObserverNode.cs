/*
 * Wraps an observer as a node of a doubly linked list and forwards OnNext, OnError and OnCompleted
 * to it unchanged; the list sets the Previous and Next links.
 */
using System;
using System.Threading;

namespace ValtaVik.Utilities.Extensions.ReactiveProperty
{
    /// <summary>
    /// One observer in an IObserverLinkedList; disposing it (its subscription) removes it from the list.
    /// </summary>
    internal sealed class ObserverNode<T> : IObserver<T>, IDisposable
    {
        private readonly IObserver<T> _observer;
        private IObserverLinkedList<T> _list;

        public ObserverNode(IObserverLinkedList<T> list, IObserver<T> observer)
        {
            _list = list;
            _observer = observer;
        }

        public ObserverNode<T> Previous { get; set; }

        public ObserverNode<T> Next { get; set; }

        public void OnNext(T value)
        {
            _observer.OnNext(value);
        }

        public void OnError(Exception error)
        {
            _observer.OnError(error);
        }

        public void OnCompleted()
        {
            _observer.OnCompleted();
        }

        public void Dispose()
        {
            // Interlocked.Exchange clears the list reference before unsubscribing, so only the
            // first of several Dispose calls, even concurrent ones, removes the node.
            Interlocked.Exchange(ref _list, null)?.UnsubscribeNode(this);
        }
    }
}
