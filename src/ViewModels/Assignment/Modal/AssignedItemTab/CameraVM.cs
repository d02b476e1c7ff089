/*
 * Camera view model for the assigned-item tab, taking all its behaviour from CameraBaseVM through
 * the parameterless base constructor.
 */
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using ZXing;
using ZXing.Common;
using Xamarin.Forms;


namespace MelvaRix.ViewModels.Assignment.Modal.AssignedItemTab
{
    public class CameraVM : CameraBaseVM
    {
        public CameraVM() : base() { }
    }
}
