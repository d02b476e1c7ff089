/*
 * An empty data-access class that implements ITblUserModulesDA and adds no members.
 */
using MelvaRix.Interface.DA;

namespace MelvaRix.DatabaseHelper
{
    public class TblUserModulesDA : ITblUserModulesDA
    {
    }
}
