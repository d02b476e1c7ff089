/*
 * Hosts an info image that can be zoomed with a pinch gesture by animating its scale.
 */
using System;
using System.Linq;
using MelvaRix.ViewModels.AssetCare;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaRix.Views.AssetList.Modal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Assetlist_about : ContentPage
	{
		IndexVM _vm;

        public Assetlist_about()
        {
            InitializeComponent();
        }


        private void RemoveExistingPinchGesture()
        {
            var pinchGesture = InfoImage.GestureRecognizers.FirstOrDefault(g => g is PinchGestureRecognizer);

            if (pinchGesture != null)
            {
                InfoImage.GestureRecognizers.Remove(pinchGesture);
            }
        }

        private double currentScale = 1;
        private double startScale = 1;

        /// <summary>
        /// When a pinch starts, it records the current scale. While the pinch runs, startScale is
        /// itself multiplied by each update's factor, so successive updates compound, and the
        /// result is animated linearly over 360 ms.
        /// </summary>
        private async void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {

                startScale = currentScale;
            }
            else if (e.Status == GestureStatus.Running)
            {
           
                currentScale = startScale *= e.Scale;
                currentScale = Math.Max(currentScale, -0.5); 


                await InfoImage.ScaleTo(currentScale, 360, Easing.Linear);
            }
        }
    }
    

}
