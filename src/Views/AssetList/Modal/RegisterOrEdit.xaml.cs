/*
 * Code-behind for the asset register/edit form, bound to RegisterVM. A non-null constructor
 * argument must be a TblAsset and switches the form to edit mode with that record, after which the
 * view model subscribes to messages. Lookup fields act as buttons: focusing one opens the matching
 * selection modal, and a location must be chosen before a branch, and a branch before a branch
 * area. Going back clears the record, unsubscribes and pops the modal.
 */
using MelvaRix.Models;
using MelvaRix.Utilities;
using MelvaRix.Views.AssetCondition.Modal;
using MelvaRix.Views.AssetList.Modal;
using MelvaRix.Views.AssetType.Modal;
using MelvaRix.Views.Branch.Modal;
using MelvaRix.Views.BranchArea.Modal;
using MelvaRix.Views.Location.Modal;
using MelvaRix.Views.Supplier.Modal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetList.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterOrEdit : ContentPage
    {
        private ViewModels.AssetList.Modal.RegisterVM _vm = new ViewModels.AssetList.Modal.RegisterVM();
        public RegisterOrEdit(object obj = null)
        {
            InitializeComponent();

            BindingContext = _vm;

            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
            // Default title; it is replaced below when an existing asset is passed in.
            _vm.ModalTitle = "New Asset";

            if (obj != null)
            {
                _vm.ModalTitle = "Edit Asset";
                // A direct cast, so any other non-null type throws here.
                _vm.CurrentSelectedData = (Models.Tables.TblAsset)obj;
            }

            _vm.MsgCenter();
        }
        private async void Field_Focused(object sender, FocusEventArgs e)
        {
            // Senders are expected to be CustomEntry. The field is unfocused at once so it never
            // stays in edit mode, and its StyleId picks the modal to open.
            CustomRenderer.CustomEntry currentFocusedElement = sender as CustomRenderer.CustomEntry;
            currentFocusedElement.Unfocus();
            Console.WriteLine(currentFocusedElement.StyleId);
            // Acts only when the app's modal stack holds exactly one page; with any other count
            // nothing is pushed.
            switch (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count)
            {
                case 1:

                    switch (currentFocusedElement.StyleId)
                    {
                        case "LocEntry":
                            await Navigation.PushModalAsync(new LocationSelect((int)CurrentModuleEnum.AssetRegForm), false);
                            break;
                        case "BranchEntry":
                            if (_vm.CurrentSelectedData.LocationID > 0)
                            {
                                await Navigation.PushModalAsync(new BranchSelect((int)CurrentModuleEnum.AssetRegForm, _vm.CurrentSelectedData.LocationID), false);
                            }
                            else
                            {
                                Toaster.ShowToast("Select location first!");
                            }
                            break;
                        case "BranchAreaEntry":
                            if (_vm.CurrentSelectedData.BranchID > 0)
                            {
                                await Navigation.PushModalAsync(new BranchAreaSelect((int)CurrentModuleEnum.AssetRegForm, _vm.CurrentSelectedData.BranchID), false);
                            }
                            else
                            {
                                Toaster.ShowToast("Select Branch first!");
                            }
                            break;
                        case "AssetTypeEntry":
                            await Navigation.PushModalAsync(new AssetTypeSelect((int)CurrentModuleEnum.AssetRegForm), false);
                            break;
                        case "SupplierEntry":
                            await Navigation.PushModalAsync(new SupplierSelect((int)CurrentModuleEnum.AssetRegForm), false);
                            break;
                        case "ConditionEntry":
                            // Unlike the other selection modals, ConditionSelect gets the default
                            // module ID 0.
                            await Navigation.PushModalAsync(new ConditionSelect(), false);
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Returns true so the default back action is skipped and Toaster.PopModal does the
        /// closing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            _vm.CurrentSelectedData = null;
            _vm.UnSubMsgCenter();
            Toaster.PopModal();
            return true;
        }

    }
}
