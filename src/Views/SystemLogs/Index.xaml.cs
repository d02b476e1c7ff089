using MelvaRix.Utilities;
using MelvaRix.Views.Promo.Modal;
using MelvaRix.ViewModels.SystemLog;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelvaRix.DTO.SystemLogs;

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
