/*
 * Internal hook for removing an ObserverNode<T> from a linked list of observers.
 */
namespace ValtaVik.Utilities.Extensions.ReactiveProperty
{
    internal interface IObserverLinkedList<T>
    {
        void UnsubscribeNode(ObserverNode<T> node);
    }
}
