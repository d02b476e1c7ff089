/*
 * Code-behind for a page bound to a settings IndexVM that calls LoadLimits every time the page
 * appears, not only when it is constructed.
 */
using Xamarin.Forms;
using MelvaRix.ViewModels.Settings;

namespace MelvaRix.Views.About;

public partial class Index : ContentPage
{
	private IndexVM _vm = new IndexVM();
	public Index()
	{
		InitializeComponent();

		BindingContext = _vm;
	}

	protected override void OnAppearing()
    {
        base.OnAppearing();
		_vm.LoadLimits();
    }
}
