/*
 * Steps of the new-asset screen: type selection, asset lookup, quantity entry.
 */
namespace ValtaVik.ViewModels.Asset
{
    public enum NewAssetScreenStep
    {
        SelectAssetType,
        FindAutoAsset,
        EnterQuantity
    }
}
