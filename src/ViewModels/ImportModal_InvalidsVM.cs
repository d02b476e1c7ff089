/*
 * The rows an import rejected, shown with the module's title.
 */
using System.Collections.ObjectModel;
using MelvaRix.Abstract;
using MelvaRix.Models;

namespace MelvaRix.ViewModels
{
    public class ImportModal_InvalidsVM : Ab_Toaster
    {
        /// <summary>
        /// Starts as an empty collection, not null, so a view bound before any import shows no
        /// rows.
        /// </summary>
        private ObservableCollection<ImportDataModel> _invalidData = new ObservableCollection<ImportDataModel>();

        public ObservableCollection<ImportDataModel> InvalidData
        {
            get => _invalidData;
            set
            {
                // Only replacing the whole collection raises this notice; rows added or removed
                // later reach the view through the collection's own change events.
                _invalidData = value;
                OnPropertyChanged();
            }
        }
    }
}
