/*
 * Prism event that carries a changed valuation model, with no change type.
 */
using Prism.Events;
using ValtaVik.Models;

namespace ValtaVik.Events
{
	public class ValuationModificationEvent : PubSubEvent<ValuationModel>
	{
	}
}
