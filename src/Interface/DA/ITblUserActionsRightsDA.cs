/*
 * Declares the empty internal interface ITblUserActionsRightsDA, which TblUserActionsRightsDA
 * implements.
 */
namespace MelvaRix.Interface.DA
{
    interface ITblUserActionsRightsDA
    {
    }
}
