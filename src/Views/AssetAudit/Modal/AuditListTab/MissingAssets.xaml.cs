/*
 * Code-behind for a paged list of missing assets for one audit record. The page-size picker
 * reloads the list through OnPullLoadRecords. The page-number picker turns the chosen page into a
 * row offset and loads that page, unless the view model has flagged a navigation through
 * IsNavigated.
 */
using System;
using Xamarin.Forms;
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.AssetAudit.Modal.AuditListTab;

namespace MelvaRix.Views.AssetAudit.Modal.AuditListTab;

public partial class MissingAssets : ContentPage
{
    private MissingAssetsVM _vm;

    public MissingAssets(TblAssetAudit taker)
    {
        _vm = new MissingAssetsVM();
        // Set before binding, because binding triggers the first load, which needs the record.
        _vm.CurrentSelectedTakerData = taker;
        InitializeComponent();
        BindingContext = _vm; // binding PickerPageSize loads the first page
    }

    public void Runnable()
    {
        _vm.OnPullLoadRecords(null);
    }
    private void PickerPageSize_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (PickerPageSize.SelectedItem != null)
            {
                Runnable();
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
                int pageSelected = (int)PickerPageNumber.SelectedItem;

                // Calculate offset to point the row to display
                if (pageSelected == 1) pageSelected = 0;
                // Page n becomes index n-1, and page 1 was already zeroed above; for page 3 with
                // PageSize 20, the offset is 2*20 = 40.
                if (pageSelected != 0) pageSelected -= 1; /* Subtract 1 for accurate offset */
                _vm.Offset = 0;
                _vm.Offset += (pageSelected * _vm.PageSize);

                _vm.CurrentPage = (int)PickerPageNumber.SelectedItem;

                // A non-zero IsNavigated skips this load once and is reset to 0, so the next
                // selection loads again.
                if (_vm.IsNavigated == 0)
                {
                    await _vm.LoadRecords();
                }
                else
                {
                    _vm.IsNavigated = 0;
                }
            }
        }
        catch (Exception ex) { Console.WriteLine(ex.Message); }
    }
    private void NavButton_Clicked(object sender, EventArgs e)
    {
        // Puts the picker back on the view model's CurrentPage.
        PickerPageNumber.SelectedItem = _vm.CurrentPage;
    }
}
