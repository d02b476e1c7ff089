/*
 * Code-behind for a paged personnel picker modal whose PersonnelSelectVM gets the caller's module
 * number. Records load on each appearance and on page-size changes; a page-number pick sets a
 * zero-based Offset and CurrentPage, then loads unless IsNavigated is set. Tapping a row runs the
 * SelectedPersonnel command with the tapped element.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using MelvaRix.ViewModels.Personnel.Modal;

namespace MelvaRix.Views.Personnel.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PersonnelSelect : ContentPage
	{
		private PersonnelSelectVM _vm;

		public PersonnelSelect(int moduleID = 0)
		{
			InitializeComponent();
			PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);
			_vm = new PersonnelSelectVM { ModuleID = moduleID };
			BindingContext = _vm;
		}

		protected override void OnAppearing()
		{
			_vm.OnPullLoadRecords();
		}

		private void PickerPageSize_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (PickerPageSize.SelectedItem != null)
				{
					_vm.OnPullLoadRecords();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		private async void PickerPageNumber_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (PickerPageNumber.SelectedItem != null)
				{
					// Page 1 gives Offset 0; page 4 with PageSize 10 becomes index 3 and Offset
					// 30.
					int selectedPageNumber = (int)PickerPageNumber.SelectedItem;
					if (selectedPageNumber == 1)
					{
						selectedPageNumber = 0;
					}
					if (selectedPageNumber != 0)
					{
						selectedPageNumber = selectedPageNumber - 1;
					}
					_vm.Offset = 0;
					_vm.Offset += selectedPageNumber * _vm.PageSize;
					this._vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
					// A nonzero IsNavigated skips this one load and is reset to 0, so the next
					// pick loads again.
					if (this._vm.IsNavigated == 0)
					{
						await this._vm.LoadRecords();
					}
					else
					{
						this._vm.IsNavigated = 0;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		private void NavButton_Clicked(object sender, EventArgs e)
		{
			PickerPageNumber.SelectedItem = this._vm.CurrentPage;
		}

		private void Closebtn_Clicked(object sender, EventArgs e)
		{
			base.Navigation.PopModalAsync(animated: false);
		}

		private void OnTappedListItem(object sender, EventArgs e)
		{
			_vm.SelectedPersonnel.Execute(sender);
		}
	}
}
