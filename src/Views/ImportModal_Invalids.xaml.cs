/*
 * Modal page that lists import rows passed in by the caller under a title built from the import's
 * name.
 */
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels;
using MelvaRix.Views.AssetList;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportModal_Invalids : ContentPage
    {
        private readonly ImportModal_InvalidsVM _vm = new ImportModal_InvalidsVM();
        public ImportModal_Invalids(List<ImportDataModel> _data_model, string _modalTitle)
        {           
            InitializeComponent();
            // The int overload of FromRgba takes 0–255 components, so alpha 42 gives a faint black
            // overlay.
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
            BindingContext = _vm;
            // Copies the list into a new ObservableCollection, so later changes to the caller's
            // list do not show here.
            _vm.InvalidData = new ObservableCollection<ImportDataModel>(_data_model);
            // For example, "Supplier" becomes "Supplier Import Errors".
            _vm.ModalTitle = _modalTitle + " Import Errors";
        }

    }
}
