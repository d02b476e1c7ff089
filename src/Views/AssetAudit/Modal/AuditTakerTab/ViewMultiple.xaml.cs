/*
 * Modal that shows several audit takers at once, binding a new ObservableCollection built from the
 * given list together with their IDs.
 */
using MelvaRix.Models.Tables;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelvaRix.ViewModels.AssetAudit.Modal.AuditTakerTab;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetAudit.Modal.AuditTakerTab;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ViewMultiple : ContentPage
{
    ViewMultipleVM _vm = new ViewMultipleVM();

    public ViewMultiple(List<TblAssetAudit> auditTakers, List<int> auditTakers_ID)
    {
        InitializeComponent();

        BindingContext = _vm;
        PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);
        // Wrapping the list in an ObservableCollection lets the bound view react to later
        // additions or removals.
        _vm.AuditTakers = new ObservableCollection<TblAssetAudit>(auditTakers);
        _vm.AuditTakersID = auditTakers_ID;
    }
}
