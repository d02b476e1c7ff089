/*
 * Declares the empty internal interface ITblUserActionsDA, which TblUserActionsDA implements.
 */
namespace MelvaRix.Interface.DA
{
    interface ITblUserActionsDA
    {
    }
}
