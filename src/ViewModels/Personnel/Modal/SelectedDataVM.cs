/*
 * Shows a set of personnel records picked by ID and deletes them in one batch. LoadCollection
 * fetches each ID through the personnel data access service and appends what it finds. DeleteData
 * removes each loaded record in turn, reports success and failure counts, and then closes the
 * modal.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MelvaRix.Abstract;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.Interface.DA;

using Xamarin.Forms;
using System.Windows.Input;

namespace MelvaRix.ViewModels.Personnel.Modal
{
    public class SelectedDataVM : Ab_Toaster
    {
        #region Local Variables
        private ITblPersonnelDA _personnelDA = DependencyService.Get<ITblPersonnelDA>();
        private ObservableCollection<TblPersonnel> _selectedPersonnels = new ObservableCollection<TblPersonnel>();
        #endregion

        #region Page Variables
        public ObservableCollection<TblPersonnel> SelectedPersonnels
        {
            get { return _selectedPersonnels; }
            set
            {
                _selectedPersonnels = value;
                OnPropertyChanged(nameof(SelectedPersonnels));
            }
        }
        #endregion

        #region Buttons
        public ICommand DeleteCommand => new Command(DeleteData);
        #endregion

        #region Default Methods
        /// <summary>
        /// Records are appended to the existing collection, not replacing it, and IDs that return
        /// null are silently skipped. The method returns false only if an exception occurs; records
        /// added before that point stay in the list.
        /// </summary>
        public async Task<bool> LoadCollection(List<int> local_id)
        {
            try
            {
                foreach (var id in local_id)
                {
                    var getPersonnel = await _personnelDA.GetSingleData(id);
                    if (getPersonnel != null)
                    {
                        SelectedPersonnels.Add(getPersonnel);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to load collection error: " + ex.Message);
            }
            return false;
        }

        public async void DeleteData()
        {
            try
            {
                var success = 0;
                var failed = 0;
                // Deletes run sequentially, and a failed delete does not stop the rest. For
                // example, 3 items with one failure report "removed: 2 failed: 1".
                foreach (var item in SelectedPersonnels)
                {
                    var result = await _personnelDA.DeleteData(item.PersonnelID);
                    if (result)
                    {
                        success += 1;
                    }
                    else
                    {
                        failed += 1;
                    }
                }

                SuccessMsg("Success! removed: " + success + " failed: " + failed);
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to remove error: " + ex.Message);
            }
            // This sits outside the try block, so the modal closes whether or not the deletes
            // succeeded.
            Toaster.PopModal();
        }
        #endregion
    }
}
