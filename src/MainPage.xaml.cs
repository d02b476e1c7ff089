/*
 * Dashboard page whose tappable frames open the module pages. Each frame's StyleId picks which
 * Index page is pushed onto the navigation stack, without animation.
 */
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels;
using MelvaRix.Views.AssetAudit;
using MelvaRix.Views.AssetCondition;
using MelvaRix.Views.AssetList;
using MelvaRix.Views.AssetType;
using MelvaRix.Views.Assignment;
using MelvaRix.Views.Branch;
using MelvaRix.Views.BranchArea;
using MelvaRix.Views.Management;
using MelvaRix.Views.Personnel;
using MelvaRix.Views.Supplier;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MelvaRix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Created with the page and reused for every appearance.
        /// </summary>
        private readonly MainPageVM _vm = new MainPageVM();
        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs each time the page becomes visible, including on return from a pushed module
            // page, so the session is rechecked whenever the dashboard shows again.
            _vm.IsSessionValid();
        }
        private async void FrameTap(object sender, EventArgs e)
        {
            // The cast assumes this handler is only wired to Frame taps. Any other sender throws
            // InvalidCastException.
            Frame frame = (Frame)sender;
            // StyleId is matched case-sensitively against the labels below. A frame whose StyleId
            // matches none of them does nothing.
            switch (frame.StyleId)
            {
                case "AssetList":
                    await Navigation.PushAsync(new Views.AssetList.Index(), false);
                    break;
                case "Assignment":
                    await Navigation.PushAsync(new Views.Assignment.Index(), false);
                    break;
                // The "AssetCount" frame opens the AssetAudit module, so the label and the
                // namespace differ here.
                case "AssetCount":
                    await Navigation.PushAsync(new Views.AssetAudit.Index(), false);
                    break;
                case "About":
                    await Navigation.PushAsync(new Views.About.Index(), false);
                    break;
                case "Branch":
                    await Navigation.PushAsync(new Views.Branch.Index(), false);
                    break;
                case "BranchArea":
                    await Navigation.PushAsync(new Views.BranchArea.Index(), false);
                    break;
                case "Location":
                    await Navigation.PushAsync(new Views.Location.Index(), false);
                    break;
                case "Personnel":
                    await Navigation.PushAsync(new Views.Personnel.Index(), false);
                    break;
                case "Supplier":
                    await Navigation.PushAsync(new Views.Supplier.Index(), false);
                    break;
                case "AssetType":
                    await Navigation.PushAsync(new Views.AssetType.Index(), false);
                    break;
                case "AssetCondition":
                    await Navigation.PushAsync(new Views.AssetCondition.Index(), false);
                    break;
                case "Management":
                    await Navigation.PushAsync(new Views.Management.Index(), false);
                    break;
            }
        }
    }
}
