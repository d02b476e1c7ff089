/*
 * Modal for creating or editing an auditor record of type TblAssetAudit. The constructor picks the
 * mode from its argument: an existing record is bound for editing and enables the close-audit
 * button only while the audit is open, while a new record gets defaults. The branch and
 * branch-area entries act as buttons that open selection modals, and MsgCenter subscribes the view
 * model to messages.
 */
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.AssetAudit.Modal.AuditTakerTab;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelvaRix.Utilities;
using CustomRenderer;
using MelvaRix.Views.Branch.Modal;
using MelvaRix.Views.BranchArea.Modal;

namespace MelvaRix.Views.AssetAudit.Modal.AuditTakerTab;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RegisterOrEdit : ContentPage
{
    RegisterVM _vm = new();

    public RegisterOrEdit(object obj = null)
    {
        InitializeComponent();
        PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);

        BindingContext = _vm;

        if (obj != null)
        {
            _vm.ModalTitle = "Edit Auditor";

            TblAssetAudit record = (TblAssetAudit)obj;

            _vm.CurrentSelectedData = record;

            if (record.IsOpen)
            {
                _vm.IsCloseBtnEnabled = true;
                SaveBtn.BackgroundColor = Color.FromHex("#7E8EF1");
                CloseAuditBtn.BackgroundColor = Color.Red;
            }
        }
        else
        {
            _vm.ModalTitle = "New Auditor";
            _vm.LoadDefaults();
            SaveBtn.BackgroundColor = Color.FromHex("#7E8EF1");
        }

        _vm.MsgCenter();
    }

    private async void Field_Focused(object sender, FocusEventArgs e)
    {
        CustomEntry field = (CustomEntry)sender;
        // The entry is unfocused at once so it never takes typing; focusing it only opens a
        // selection modal.
        field.Unfocus();

        // A picker opens only when this modal is the only one on the stack, so a repeated focus
        // cannot stack a second picker.
        if (Application.Current.MainPage.Navigation.ModalStack.Count == 1)
        {
            switch (field.StyleId)
            {
                case "BranchEntry":
                    await Navigation.PushModalAsync(new BranchSelect((int)CurrentModuleEnum.Audit, _vm._currentUser.LoggedLocationID), false);
                    break;
                case "BranchAreaEntry":
                    // Branch areas are chosen within a branch, so a BranchID of 0 means no branch
                    // is chosen yet and only a toast is shown.
                    if (_vm.CurrentSelectedData.BranchID != 0)
                        await Navigation.PushModalAsync(new BranchAreaSelect((int)CurrentModuleEnum.Audit, _vm.CurrentSelectedData.BranchID), false);
                    else
                        Toaster.ShowToast("Please select branch first!");
                    break;
            }
        }
    }

    private void CloseIcon_Clicked(object obj, System.EventArgs e)
    {
        Navigation.PopModalAsync(false);
    }

    protected override bool OnBackButtonPressed()
    {
        Toaster.PopModal();
        // Returning true suppresses default back handling, and Toaster.PopModal closes the modal
        // instead.
        return true;
    }
}
