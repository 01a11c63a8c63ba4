/*
 * Keeps the latest value of a source observable and passes each new value to a linked list of
 * subscribers. OnSourceValue updates the value and copies the list under _lock, then calls the
 * observers while holding only _deliveryLock. Subscribe also takes _deliveryLock, so a
 * subscriber's first value cannot interleave with later ones. Dispose ends the source subscription
 * and completes the subscribers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Concurrency;
using Reactive.Bindings;

namespace ValtaVik.Utilities.Extensions.ReactiveProperty
{
    /// <summary>
    /// A read-only reactive property that is safe to feed from any thread: values reach every
    /// observer in the order they were set. Observers are called under a delivery lock only, never
    /// under the lock of the value, so an observer may read the Value of another such property
    /// while that one is delivering (a deadlock when both were one lock).
    /// </summary>
    internal sealed class ThreadSafeReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>, IObserverLinkedList<T>
    {
        private static readonly PropertyChangedEventArgs ValueChangedEventArgs = new PropertyChangedEventArgs(nameof(Value));

        /// <summary>
        /// _lock guards _value, the observer list and _isDisposed; _deliveryLock keeps deliveries
        /// and new subscriptions in sequence.
        /// </summary>
        private readonly object _lock = new object();
        private readonly object _deliveryLock = new object();
        private readonly ReactivePropertyMode _mode;
        private readonly IScheduler _scheduler;
        private readonly IDisposable _sourceSubscription;
        private ObserverNode<T> _first;
        private ObserverNode<T> _last;
        private T _value;
        private bool _isDisposed;

        public ThreadSafeReadOnlyReactiveProperty(IObservable<T> source, T initialValue, ReactivePropertyMode mode, IScheduler scheduler)
        {
            _value = initialValue;
            _mode = mode;
            _scheduler = scheduler;
            // The fields are set before subscribing, so a source that sends a value during
            // Subscribe finds the initial value, mode and scheduler already in place.
            _sourceSubscription = source.Subscribe(OnSourceValue);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get
            {
                lock (_lock)
                    return _value;
            }
        }

        object IReadOnlyReactiveProperty.Value => Value;

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (_deliveryLock)
            {
                // A subscriber that arrives after Dispose is completed at once and gets no values.
                if (_isDisposed)
                {
                    observer.OnCompleted();
                    return System.Reactive.Disposables.Disposable.Empty;
                }

                // The current value is sent under the delivery lock before the node joins the
                // list, so no newer value can reach this observer first or be missed between the
                // two steps.
                if (_mode.HasFlag(ReactivePropertyMode.RaiseLatestValueOnSubscribe))
                    observer.OnNext(Value);

                var node = new ObserverNode<T>(this, observer);
                lock (_lock)
                {
                    if (_first == null)
                    {
                        _first = _last = node;
                    }
                    else
                    {
                        _last.Next = node;
                        node.Previous = _last;
                        _last = node;
                    }
                }

                return node;
            }
        }

        /// <summary>
        /// Relinks the node's neighbours and moves _first or _last when the node is at an end;
        /// removing the only node sets both to null.
        /// </summary>
        public void UnsubscribeNode(ObserverNode<T> node)
        {
            lock (_lock)
            {
                if (node == _first)
                    _first = node.Next;
                if (node == _last)
                    _last = node.Previous;
                if (node.Previous != null)
                    node.Previous.Next = node.Next;
                if (node.Next != null)
                    node.Next.Previous = node.Previous;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;

                _isDisposed = true;
                _sourceSubscription.Dispose();
                for (var node = _first; node != null; node = node.Next)
                    node.OnCompleted();
                _first = _last = null;
            }
        }

        private void OnSourceValue(T value)
        {
            lock (_deliveryLock)
            {
                // The observers are copied under _lock and called after it is released, so an
                // observer can read Value without blocking.
                var observers = new List<ObserverNode<T>>();
                lock (_lock)
                {
                    if (_isDisposed)
                        return;

                    // With DistinctUntilChanged, sending 5 while the value is already 5 changes
                    // nothing: no observer is called and PropertyChanged is not raised.
                    if (_mode.HasFlag(ReactivePropertyMode.DistinctUntilChanged) && EqualityComparer<T>.Default.Equals(_value, value))
                        return;

                    _value = value;
                    for (var node = _first; node != null; node = node.Next)
                        observers.Add(node);
                }

                foreach (var node in observers)
                    node.OnNext(value);
            }

            // PropertyChanged is raised after the delivery lock is released. With no scheduler it
            // is raised on this thread; otherwise it is scheduled as work on the scheduler.
            if (_scheduler == null)
                PropertyChanged?.Invoke(this, ValueChangedEventArgs);
            else
                _scheduler.Schedule(() => PropertyChanged?.Invoke(this, ValueChangedEventArgs));
        }
    }
}
