/*
 * Prism event that carries an asset model plus its change type.
 */
using Prism.Events;
using ValtaVik.Models;

namespace ValtaVik.Events
{
	public class AssetModificationEvent : PubSubEvent<ModelModification<AssetModel>>
	{
	}
}
