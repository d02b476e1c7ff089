/*
 * Code-behind for a personnel register-or-edit modal: with no argument it starts a new record,
 * otherwise the TblPersonnel passed in becomes the edited data and the title changes. It
 * subscribes the view model to messages when built, and on back clears the data, unsubscribes and
 * pops itself.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using MelvaRix.ViewModels.Personnel.Modal;

namespace MelvaRix.Views.Personnel.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegisterOrEdit : ContentPage
	{
		private RegisterVM _vm = new RegisterVM();

		public RegisterOrEdit(object obj = null)
		{
			this.InitializeComponent();
			base.BindingContext = this._vm;
			this.PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
			this._vm.ModalTitle = "New Personnel";
			if (obj != null)
			{
				this._vm.ModalTitle = "Edit Personnel";
				this._vm.CurrentSelectedData = (Models.Tables.TblPersonnel)obj;
			}
			this._vm.MsgCenter();
		}

		private async void Field_Focused(object sender, FocusEventArgs e)
		{
			// Only when this page is the sole modal does focusing the field drop focus and open
			// the location picker, tagged with the personnel-profile module, instead of taking
			// typed input.
			if (Application.Current.MainPage.Navigation.ModalStack.Count == 1)
			{
				CustomRenderer.CustomEntry cEntry = (CustomRenderer.CustomEntry)sender;
				cEntry.Unfocus();
				await Application.Current.MainPage.Navigation.PushModalAsync(new Location.Modal.LocationSelect((int)Models.CurrentModuleEnum.PersonnelProfile), animated: false);
			}
		}

		protected override bool OnBackButtonPressed()
		{
			this._vm.CurrentSelectedData = null;
			this._vm.UnSubMsgCenter();
			Utilities.Toaster.PopModal();
			return true;
		}
	}
}
