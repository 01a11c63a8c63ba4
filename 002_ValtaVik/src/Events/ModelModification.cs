/*
 * Pairs a changed model with the kind of collection change; both are set once.
 */
namespace ValtaVik.Events
{
	public class ModelModification<T>
	{
		public ModelModification(CollectionModificationType changeType, T model)
		{
			ChangeType = changeType;
			Model = model;
		}

		public CollectionModificationType ChangeType { get; }

		public T Model { get; }
	}
}
