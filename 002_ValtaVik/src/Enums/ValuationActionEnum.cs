/*
 * Actions that can be taken on a valuation; Delete is the only member.
 */
namespace ValtaVik.Enums
{
    public enum ValuationActionEnum
    {
        Delete
    }
}
