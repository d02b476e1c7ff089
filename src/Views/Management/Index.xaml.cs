/*
 * Code-behind for a management page that creates one IndexVM with the page and binds it as the
 * page's data context.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using MelvaRix.ViewModels.Management;

namespace MelvaRix.Views.Management
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Index : ContentPage
	{
		private IndexVM _vm = new IndexVM();

		public Index()
		{
			this.InitializeComponent();
			base.BindingContext = this._vm;
		}
	}
}
