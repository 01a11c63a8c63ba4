/*
 * Asset kinds when editing: Manual, Stock or Crypto.
 */
namespace ValtaVik.ViewModels.EditAsset
{
    public enum AssetType
    {
        Manual,
        Stock,
        Crypto
    }
}
