/*
 * Declares an empty internal view-model class that holds no state or behavior.
 */
namespace MelvaRix.ViewModels.AssetCare
{
    class IndexVM
    {
    }
}
