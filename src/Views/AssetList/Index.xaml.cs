/*
 * Code-behind for the paged asset list. It binds a new IndexVM and turns picker, checkbox, tap and
 * navigation events into view-model calls and commands. Paging state lives in the view model's
 * FilterProp (OffSet, PageSize) and CurrentPage. MsgCenter is called at construction and
 * UnSubMsgCenter on back press.
 */
using System;
using System.Linq;
using MelvaRix.Interface;
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.AssetList;
using MelvaRix.Views.AssetList.Modal;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetList
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Index : ContentPage
	{
		private IndexVM _vm;

        public Index()
        {
            _vm = new IndexVM();
            InitializeComponent();
            BindingContext = _vm; // binding PickerPageSize loads the first page
            _vm.MsgCenter();
        }

		protected override bool OnBackButtonPressed()
		{
			// Unsubscribing here pairs with the MsgCenter call in the constructor; returning false
			// lets the default back navigation go ahead.
			_vm.UnSubMsgCenter();
			return false;
		}

		private void PickerPageSize_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (PickerPageSize.SelectedItem != null)
				{
					// Any selected page size triggers the pull-to-refresh load path; failures are
					// only written to the console.
					_vm.OnPullLoadRecords(null);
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
					// Turns the 1-based page into a record offset. Page 1 becomes 0 and skips the
					// decrement, so the offset is 0; page 3 with PageSize 10 gives (3-1)*10 = 20.
					int currentPage = (int)PickerPageNumber.SelectedItem;
					if (currentPage == 1)
					{
						currentPage = 0;
					}

					if (currentPage != 0)
					{
						currentPage--;
					}

					_vm.FilterProp.OffSet = 0;
					_vm.FilterProp.OffSet += currentPage * _vm.FilterProp.PageSize;
					// CurrentPage keeps the raw 1-based value, not the decremented one.
					_vm.CurrentPage = (int)PickerPageNumber.SelectedItem;
					await _vm.LoadRecords(null);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		private void CheckAll_Checked(object sender, CheckedChangedEventArgs e)
		{
			Device.BeginInvokeOnMainThread(() => {
				// LastOrDefault yields null for an empty list; the scroll is queued on the main
				// thread without animation.
				var scroll = _vm.AssetList.LastOrDefault();
                this.AssetList.ScrollTo(scroll, ScrollToPosition.End, false);
            });
		}

		private void CheckerBx_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
            // The command receives the checkbox and its new checked value together as one tuple.
            var parameter = Tuple.Create(sender as CheckBox, e.Value);
            _vm.CheckBoxCheckedCommand.Execute(parameter);
		}
		
		private void OnTappedListItem(object sender, EventArgs e)
		{
            _vm.TappedListViewItemCommand.Execute(sender);
		}
		
		private void NavButton_Clicked(object sender, EventArgs e)
		{
			// Keeps the page picker in step with the view model's CurrentPage.
			PickerPageNumber.SelectedItem = _vm.CurrentPage;
		}
	}
}
