/*
 * Prism event that carries a portfolio model plus its change type.
 */
using Prism.Events;
using ValtaVik.Models;

namespace ValtaVik.Events
{
	public class PortfolioModificationEvent : PubSubEvent<ModelModification<PortfolioModel>>
	{
	}
}
