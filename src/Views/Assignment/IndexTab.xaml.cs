/*
 * Tabbed container page for the assignment screens. Its IndexVM is created by the field
 * initializer and bound as the binding context once the XAML has loaded.
 */
using MelvaRix.Models.Tables;
using MelvaRix.ViewModels.Assignment;
using MelvaRix.Views.Assignment.Modal.AssignedItemTab;
using MelvaRix.Views.Assignment.Modal.AssigneeTab;
using MelvaRix.Views.Personnel.Modal;
using System;
using System.Data.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.Assignment
{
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
}
