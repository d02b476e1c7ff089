/*
 * Modal page for a CSV import that starts with an empty list of invalid rows and guards the back
 * button. While the view model's ImportStatus reports an import in progress, leaving needs
 * confirmation and cancels the import's token before the modal is popped.
 */
using MelvaRix.ViewModels.AssetAudit.Modal.AuditTakerTab;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetAudit.Modal.AuditTakerTab;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ImportCSV : ContentPage
{
    ImportCSVVM _vm = new ImportCSVVM();

    public ImportCSV()
    {
        InitializeComponent();

        BindingContext = _vm;

        PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 42);

        _vm.InvalidDatas = new System.Collections.Generic.List<Models.ImportDataModel>();
    }

    protected override bool OnBackButtonPressed()
    {
        if (_vm.ImportStatus.Contains("In Progress"))
        {
            Device.BeginInvokeOnMainThread(async () =>
                {
                    bool result = await this.DisplayAlert("Warning!", "Import currently in progress, exiting will disregard unsaved data.", "Confirm", "Cancel");
                    if (result)
                    {
                        _vm._cancellationTokenSource.Cancel();
                        await Navigation.PopModalAsync();
                    }
                });
            // The back press always returns true, so the page pops itself instead of using default
            // navigation; the confirm dialog runs in a queued async lambda because this override
            // cannot await.
            return true;
        }
        else
        {
            Navigation.PopModalAsync();
            return true;
        }
    }
}
