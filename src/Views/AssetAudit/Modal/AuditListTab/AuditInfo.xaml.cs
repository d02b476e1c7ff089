/*
 * Shows one audit detail record over a dimmed background and can save the visible layout as a PNG
 * image. The capture handler renders the layout through the IScreenCapture service, writes the
 * bytes to the public Pictures folder and offers to open the file for printing.
 */
using System.IO;
using Android.OS;
using MelvaRix.Interface;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetAudit;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetAudit.Modal.AuditListTab;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AuditInfo : ContentPage
{
    IndexAuditListVM _vm = new IndexAuditListVM();

    public AuditInfo(TblAssetAuditDetails data)
    {
        InitializeComponent();

        _vm.CurrentSelectedData = data;
        BindingContext = _vm;
        PageBody.BackgroundColor = Color.FromRgba(0, 0, 0, 0.42);
    }

    private async void OnCaptureLayoutClicked(object sender, System.EventArgs e)
    {
        // Fixed output size in pixels that is passed to the capture service, independent of the
        // screen size.
        int width = 1080;
        int height = 1920;

        byte[] imageBytes = await DependencyService.Get<IScreenCapture>().Capture(AuditInfoLayout, width, height);

        // A timestamp down to the second keeps successive captures from overwriting each other.
        string filename = $"audit_info_{System.DateTime.Now:yyyyMMdd_HHmmss}.png";
        string picturesPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).AbsolutePath;
        string filePath = System.IO.Path.Combine(picturesPath, filename);

        File.WriteAllBytes(filePath, imageBytes);

        // DisplayAlert returns true for the Print button, and the file is then handed to whichever
        // app the system chooses to open it.
        bool print = await DisplayAlert("Captured", "Image saved to:\n" + filePath, "Print", "OK");
        if (print)
        {
            await Launcher.OpenAsync(new OpenFileRequest
            {
                File = new ReadOnlyFile(filePath),
                Title = "Print Audit Info"
            });
        }
    }
}
