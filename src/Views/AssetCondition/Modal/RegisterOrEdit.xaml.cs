/*
 * Modal for creating or editing an asset condition, which switches to edit mode when an object is
 * passed in.
 */
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.AssetCondition.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetCondition.Modal;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RegisterOrEdit : ContentPage
{
    RegisterVM _vm = new();
    public RegisterOrEdit(object obj = null)
    {
        InitializeComponent();
        PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
        BindingContext = _vm;
        // This default title for a new record is replaced when obj is given, and obj must then be
        // a TblAssetCondition or the cast throws.
        _vm.ModalTitle = "New Asset Condition";

        if (obj != null)
        {
            _vm.ModalTitle = "Edit Asset Condition";
            _vm.CurrentSelectedData = (TblAssetCondition)obj;
        }
    }

    protected override void OnAppearing() { base.OnAppearing(); }
}
