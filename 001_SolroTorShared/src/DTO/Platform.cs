/*
 * Names the two store platforms a receipt upload comes from.
 */
namespace SolroTor.Shared.DTO
{
    public enum Platform
    {
        Android,
        iOS
    }
}
