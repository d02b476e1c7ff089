/*
 * Code-behind for the system logs page; it only loads its XAML and sets no binding context here.
 */
using MelvaRix.Utilities;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.SystemLogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Index : ContentPage
    {
        public Index()
        {
            InitializeComponent();
        }
    }
}
