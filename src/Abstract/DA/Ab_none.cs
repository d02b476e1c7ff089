/*
 * Adds nothing to Ab_Toaster; subclasses get only its shared view-model members.
 */
namespace MelvaRix.Abstract.DA
{
    public abstract class Ab_none : Ab_Toaster
    {
    }
}
