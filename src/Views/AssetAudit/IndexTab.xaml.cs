/*
 * Tabbed container page for asset audits whose tabs all bind to one IndexVM created with the page.
 */
using MelvaRix.ViewModels.AssetAudit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetAudit;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Index : TabbedPage
{
    IndexVM _vm = new IndexVM();

    public Index()
    {
        InitializeComponent();

        BindingContext = _vm;
    }

}
