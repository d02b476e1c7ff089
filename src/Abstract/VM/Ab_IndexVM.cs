/*
 * Abstract base for list screens. It adds to Ab_Toaster the operations each list view model must
 * supply: loading, import, register or edit, bulk delete and reset.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelvaRix.Abstract.VM
{
    public abstract class Ab_IndexVM : Ab_Toaster
    {
        public abstract Task LoadRecords(object obj = null);

        public abstract void ImportModal();

        public abstract void RegisterOrEdit(object obj);
        public virtual void RegisterWithReader(object obj)
        {
            System.Console.WriteLine("Default RegisterWithReader implementation");
        }
        public abstract Task<bool> DeleteMultiRecord(List<int> local_id);

        public abstract Task<bool> ResetStatics();
    }
}
