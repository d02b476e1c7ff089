/*
 * Base for entry screens; subclasses add SaveRecord on top of Ab_Toaster.
 */
namespace MelvaRix.Abstract.VM
{
    public abstract class Ab_RegisterVM : Ab_Toaster
    {
        public abstract void SaveRecord();
    }
}
