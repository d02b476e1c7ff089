using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelvaRix.ViewModels.Management;

namespace MelvaRix.Views.Management
{
	[XamlFilePath("Views\\Management\\Index.xaml")]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Index : ContentPage
	{
		private IndexVM _vm = new IndexVM();

		public Index()
		{
			this.InitializeComponent();
			base.BindingContext = (object)this._vm;
		}
	}
}
