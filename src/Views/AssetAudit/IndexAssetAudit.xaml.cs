/*
 * Two list pages share the same paging and selection logic, one backed by IndexAuditListVM and one
 * by IndexAuditTakerVM. Each constructor builds its view model, binds it and subscribes it to
 * messages, and the back button removes that subscription before navigation continues. Picker
 * handlers turn a chosen page size or page number into a reload, with the page number converted
 * into a record offset. Checkbox and tap handlers only forward to commands on the view model, so
 * selection state lives there.
 */
using MelvaRix.ViewModels.AssetAudit;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetAudit;

[XamlCompilation(XamlCompilationOptions.Compile)]

public partial class AssetAuditList : ContentPage
{
    IndexAuditListVM _vm;

    public AssetAuditList()
    {
        _vm = new IndexAuditListVM();
        InitializeComponent();
        BindingContext = _vm;
        _vm.MsgCenter();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Every time the page is shown, records are reloaded through the same path a
        // pull-to-refresh uses.
        _vm.OnPullLoadRecords(null);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Resets the page counter to 1 whenever the page is hidden, so the view model does not
        // keep the page number from the last visit.
        _vm.CurrentPage = 1;
    }

    protected override bool OnBackButtonPressed()
    {
        _vm.UnSubMsgCenter();

        // Returning false lets the platform carry out the normal back navigation once the
        // subscription is removed.
        return false;
    }

    private void PickerPageSize_Clicked(object sender, System.EventArgs e)
    {
        try
        {
            // A size change reloads through the pull path, and a null selection is ignored.
            if (PickerPageSize.SelectedItem != null)
            {
                _vm.OnPullLoadRecords(null);
            }
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine(ex.Message);
        }
    }

    private async void PickerPageNumber_Clicked(object sender, System.EventArgs e)
    {
        try
        {
            if (PickerPageNumber.SelectedItem != null)
            {
                var pageNoSelected = (int)PickerPageNumber.SelectedItem;

                // These two steps together turn the 1-based page number into a 0-based index: 1
                // gives 0, 3 gives 2.
                if (pageNoSelected == 1)
                    pageNoSelected = 0;

                if (pageNoSelected != 0)
                    pageNoSelected = pageNoSelected - 1;

                _vm.Offset = 0;
                // Offset is the index of the page's first record; for example, page 3 with
                // PageSize 20 gives 2 * 20 = 40.
                _vm.Offset += pageNoSelected * _vm.PageSize;

                _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;

                // When IsNavigated is nonzero, the load is skipped this once and the flag is
                // cleared back to 0.
                if (_vm.IsNavigated == 0)
                    await _vm.LoadRecords(null);
                else
                    _vm.IsNavigated = 0;
            }
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine(ex.Message);
        }
    }

    private void CheckAll_Checked(object sender, CheckedChangedEventArgs e)
    {
        // The scroll is queued on the main thread and centers the last row without animation; on
        // an empty list the row is null.
        Device.BeginInvokeOnMainThread(() =>
        {
            var dataRow = _vm.TakerDetailsList.LastOrDefault();
            AuditDetailsList.ScrollTo(dataRow, ScrollToPosition.Center, false);
        });
    }

    private void CheckerBx_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // The command receives the checkbox and its new checked state as one tuple; the first item
        // is null if the sender is not a CheckBox.
        System.Tuple<CheckBox, bool> values = System.Tuple.Create(sender as CheckBox, e.Value);

        _vm.CheckBoxCheckedCommand.Execute(values);
    }

    private void OnTappedListItem(object sender, System.EventArgs e)
    {
        _vm.TappedListViewItemCommand.Execute(sender);
    }

    private void NavButton_Clicked(object sender, System.EventArgs e)
    {
        // Puts the picker back on the view model's current page, so the picker and CurrentPage
        // agree.
        PickerPageNumber.SelectedItem = _vm.CurrentPage;
    }
}

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AuditTakersList : ContentPage
{
    IndexAuditTakerVM _vm;

    public AuditTakersList()
    {
        _vm = new IndexAuditTakerVM();
        InitializeComponent();
        BindingContext = _vm; // binding PickerPageSize loads the first page
        _vm.MsgCenter();
    }

    protected override bool OnBackButtonPressed()
    {
        // As on the other list, the subscription is removed and default back navigation is
        // allowed.
        _vm.UnSubMsgCenter();

        return false;
    }

    private void PickerPageSize_Clicked(object sender, System.EventArgs e)
    {
        try
        {
            if (PickerPageSize.SelectedItem != null)
            {
                _vm.OnPullLoadRecords(null);
            }
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine(ex.Message);
        }
    }

    private async void PickerPageNumber_Clicked(object sender, System.EventArgs e)
    {
        try
        {
            if (PickerPageNumber.SelectedItem != null)
            {
                var pageNoSelected = (int)PickerPageNumber.SelectedItem;

                if (pageNoSelected == 1)
                    pageNoSelected = 0;

                if (pageNoSelected != 0)
                    pageNoSelected = pageNoSelected - 1;

                _vm.Offset = 0;
                _vm.Offset += pageNoSelected * _vm.PageSize;

                _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;

                if (_vm.IsNavigated == 0)
                    await _vm.LoadRecords(null);
                else
                    _vm.IsNavigated = 0;
            }
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine(ex.Message);
        }
    }

    private void CheckAll_Checked(object sender, CheckedChangedEventArgs e)
    {
        Device.BeginInvokeOnMainThread(() =>
        {
            // Scrolls the taker list, rather than the audit details list, to its last row.
            var dataRow = _vm.AuditTakerList.LastOrDefault();
            AuditTakerList.ScrollTo(dataRow, ScrollToPosition.Center, false);
        });
    }

    private void CheckerBx_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        System.Tuple<CheckBox, bool> values = System.Tuple.Create(sender as CheckBox, e.Value);

        _vm.CheckBoxCheckedCommand.Execute(values);
    }

    private void OnTappedListItem(object sender, System.EventArgs e)
    {
        _vm.TappedListViewItemCommand.Execute(sender);
    }

    private void NavButton_Clicked(object sender, System.EventArgs e)
    {
        PickerPageNumber.SelectedItem = _vm.CurrentPage;
    }
}
