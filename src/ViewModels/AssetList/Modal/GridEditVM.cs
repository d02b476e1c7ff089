/*
 * Holds the list of asset-list column names for the grid edit modal. GetAssetListColumn fills it
 * from ITblAssetListDA, and the list is static so it is shared across instances.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetList.Modal
{
    public class GridEditVM : Ab_Toaster
    {
        /// <summary>
        /// Static and created only once, by the first constructor call that finds it null. Later
        /// instances reuse the same collection.
        /// </summary>
        static private ObservableCollection<TblColumns> _tblcols;
        ITblAssetListDA _tblassetListDA = DependencyService.Get<ITblAssetListDA>();
        public GridEditVM()
        {
            if(_tblcols == null)
            {
                _tblcols = new ObservableCollection<TblColumns>();
            }
        }

        public ObservableCollection<TblColumns> TblColumns
        {
            get { return _tblcols; }
            set { _tblcols = value;OnPropertyChanged("TblColumns"); }
        }

        public async void GetAssetListColumn()
        {
            var columns = await _tblassetListDA.GetColumnNamesAsync();
            // The collection is cleared and refilled in place rather than replaced, so bound views
            // receive the change notifications. Each column name becomes a TblColumns with only
            // Name set.
            TblColumns.Clear();
            foreach (var col in columns)
            {
                TblColumns col1 = new TblColumns
                {
                    Name = col,
                };
                TblColumns.Add(col1);
            }
        }
    }
}
