/*
 * Opens a dialog for registering a new branch area or editing a given one, with the title chosen
 * by whether a row was passed. Message subscriptions start on creation and end on back press.
 * Focusing the branch field opens a branch picker for the logged-in user's location in place of
 * the keyboard.
 */
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.BranchArea.Modal;
using MelvaRix.Views.Branch.Modal;
using CustomRenderer;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.BranchArea.Modal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterOrEdit : ContentPage
    {
        RegisterVM _vm = new RegisterVM();
        /// <summary>
        /// A null obj means a new branch area, and a non-null value must be a TblBranchArea or the
        /// cast throws.
        /// </summary>
        public RegisterOrEdit(object obj = null)
        {
            InitializeComponent();
            BindingContext = _vm;
            PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);

            _vm.ModalTitle = "New Branch Area";
            if ( obj != null)
            {
                _vm.ModalTitle = "Edit Branch Area";
                _vm.CurrentSelectedData = (TblBranchArea)obj;
            }

            _vm.MsgCenter();
        }

        private async void Field_Focused(object sender, FocusEventArgs e)
        {
            // Opens the picker only when this dialog is the sole modal, so no second picker is
            // stacked on top of an open one.
            if (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count == 1)
            {
                CustomEntry field = (CustomEntry)sender;
                //Close the keyboard first.
                field.Unfocus();

                //Launch the modal
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new BranchSelect(_vm._currentUser.LoggedLocationID), false);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Clears the edited row and removes subscriptions before closing through Toaster, and
            // returning true blocks the default back navigation.
            _vm.CurrentSelectedData = null;
            _vm.UnSubMsgCenter();
            Toaster.PopModal();
            return true;
        }
    }
}
