/*
 * Declares the empty internal interface ITblUserModulesDA, which TblUserModulesDA implements.
 */
namespace MelvaRix.Interface.DA
{
    interface ITblUserModulesDA
    {
    }
}
