// Stand-in for ZXing.Net.Mobile.Forms: the camera scanner view, which decodes what the Host's "camera TEXT" shows it.
using System;
using Stubs;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false, propertyChanged: OnIsScanningChanged);

        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        public event Action<Result> OnScanResult;

        public bool IsScanning
        {
            get { return (bool)GetValue(IsScanningProperty); }
            set { SetValue(IsScanningProperty, value); }
        }

        public bool IsAnalyzing
        {
            get { return (bool)GetValue(IsAnalyzingProperty); }
            set { SetValue(IsAnalyzingProperty, value); }
        }

        // The camera runs while scanning; it decodes only while analyzing too.
        private static void OnIsScanningChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (ZXingScannerView)bindable;
            if ((bool)newValue)
            {
                HostLink.Camera += view.Decode;
            }
            else
            {
                HostLink.Camera -= view.Decode;
            }
        }

        private void Decode(string text)
        {
            if (IsAnalyzing)
            {
                OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.QR_CODE));
            }
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        // The real one links the view's Android renderer; the headless platform needs none.
        public static void Init()
        {
        }
    }
}
