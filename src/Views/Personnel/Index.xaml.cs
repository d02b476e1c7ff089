/*
 * Code-behind for a paged personnel list that passes picker, checkbox and tap events to IndexVM.
 * Each size change with a positive width and height syncs the page picker with CurrentPage,
 * reloads records and subscribes to messages, and the back button unsubscribes. Picking a page
 * number turns it into a zero-based record offset before reloading.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Runtime.CompilerServices;
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.Personnel;

namespace MelvaRix.Views.Personnel
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Index : ContentPage
	{
		private IndexVM _vm;

		public Index()
		{
			InitializeComponent();
			_vm = new IndexVM();
			BindingContext = _vm;
		}

		private void MainPage_SizeChanged(object sender, EventArgs e)
		{
			double width = base.Width;
			double height = base.Height;
			// Size events with zero width or height are skipped, so no load runs before the page
			// has a size.
			if (height > 0.0 && width > 0.0)
			{
				PickerPageNumber.SelectedItem = this._vm.CurrentPage;
				this._vm.OnPullLoadRecords();
				this._vm.MsgCenter();
			}
		}

		protected override bool OnBackButtonPressed()
		{
			this._vm.UnSubMsgCenter();
			// Returning false lets the default back navigation go ahead once messages are
			// unsubscribed.
			return false;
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
					int selectedPageNumber = (int)PickerPageNumber.SelectedItem;
					// Page numbers are one-based: page 1 gives offset 0, and page 3 with PageSize
					// 20 becomes index 2 and OffSet 40.
					if (selectedPageNumber == 1)
					{
						selectedPageNumber = 0;
					}
					if (selectedPageNumber != 0)
					{
						selectedPageNumber = selectedPageNumber - 1;
					}
					_vm.FilterProp.OffSet = 0;
					_vm.FilterProp.OffSet += selectedPageNumber * _vm.FilterProp.PageSize;
					this._vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
					await this._vm.LoadRecords();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		private void CheckAll_Checked(object sender, CheckedChangedEventArgs e)
		{
			// Scrolls the list to the last loaded person after the check-all box changes, posted
			// to the main thread.
			Device.BeginInvokeOnMainThread(delegate
			{
				TblPersonnel item = _vm.Personnels.LastOrDefault();
				PersonnelList.ScrollTo(item, ScrollToPosition.End, animated: false);
			});
		}

		private void CheckerBx_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			// The command gets the checkbox and its new checked value together as one tuple.
			Tuple<CheckBox, bool> parameter = Tuple.Create(sender as CheckBox, e.Value);
			_vm.CheckBoxCheckedCommand.Execute(parameter);
		}

		private void OnTappedListItem(object sender, EventArgs e)
		{
			_vm.TappedListViewItemCommand.Execute(sender);
		}

		private void NavButton_Clicked(object sender, EventArgs e)
		{
			// Sets the page picker to the view model's current page after a navigation button
			// press.
			PickerPageNumber.SelectedItem = this._vm.CurrentPage;
		}
	}
}
