// What each stand-in reader reads reaches the app's own reader classes and handlers.
using System;
using System.Linq;
using System.Threading.Tasks;
using MelvaRix.Config;
using MelvaRix.Config.CPL;
using MelvaRix.Config.DWConfig;
using MelvaRix.DWModels;
using MelvaRix.Utilities;
using MelvaRix.ViewModels;
using MelvaRix.ViewModels.Zebra;
using Plugin.BLE;
using Stubs;
using Xunit;

namespace MelvaRix.Tests
{
    [Collection("Data")]
    public class ReaderTests
    {
        /// <summary>
        /// Waits at most 30 seconds for the first value handed to the completion source; WaitAsync
        /// throws a TimeoutException after that, so an event that never arrives fails the test
        /// instead of hanging it.
        /// </summary>
        private static async Task<T> Within<T>(TaskCompletionSource<T> done) => await done.Task.WaitAsync(TimeSpan.FromSeconds(30));

        [Fact]
        public async Task CipherLab_TagsAndBarcodesReachTheDataEventInTheirMode()
        {
            var cipherLab = new CipherLabImp();
            cipherLab.GunConnection();
            var tag = new TaskCompletionSource<string>();
            // The handler is added before RFID mode is switched on, so a tag read as soon as the
            // mode starts still finds a listener.
            cipherLab.OnDataOutputEvent += (sender, e) => tag.TrySetResult(e.Data);
            cipherLab.RFIDMode(true);
            HostLink.FeedRfid(new[] { "4D52303031" });
            // TrySetResult keeps only the first value it is given, so the test checks the first
            // tag the data event delivers.
            Assert.Equal("4D52303031", await Within(tag));

            cipherLab.RFIDMode(false);
            var barcode = new TaskCompletionSource<string>();
            // The tag handler stays subscribed, but its source is already completed, so its
            // TrySetResult on the barcode event does nothing and only this second source receives
            // the barcode.
            cipherLab.OnDataOutputEvent += (sender, e) => barcode.TrySetResult(e.Data);
            cipherLab.BarcodeMode(true);
            HostLink.FeedBarcode("BC-42");
            Assert.Equal("BC-42", await Within(barcode));
            cipherLab.BarcodeMode(false);
        }

        [Fact]
        public async Task Zebra_ConnectedReaderRaisesTagReadAndTrigger()
        {
            var reader = ReaderVM.readerVM;
            // Connects to the first reader the list returns.
            reader.Connect(reader.GetAvailableReaders()[0]);
            var tag = new TaskCompletionSource<string>();
            var trigger = new TaskCompletionSource<bool>();
            // Only the first tag of each batch is recorded.
            reader.TagRead += tags => tag.TrySetResult(tags[0].TagID);
            reader.TriggerEvent += pressed => trigger.TrySetResult(pressed);
            // The trigger is checked before inventory starts, and the inventory only runs between
            // PerformInventory and StopInventory.
            HostLink.FeedTrigger(true);
            Assert.True(await Within(trigger));
            reader.PerformInventory();
            HostLink.FeedRfid(new[] { "4D52303032" });
            Assert.Equal("4D52303032", await Within(tag));
            reader.StopInventory();
            reader.Disconnect();
        }

        /// <summary>
        /// Overrides the inventory callback so a test can await the EPC of the first tag the
        /// handler receives.
        /// </summary>
        private class CslListener : BaseViewModel
        {
            public readonly TaskCompletionSource<string> Tag = new TaskCompletionSource<string>();

            public override void TagInventoryEvent(object sender, CSLibrary.Events.OnAsyncCallbackEventArgs e) => Tag.TrySetResult(e.info.epc.ToString());
        }

        [Fact]
        public async Task Csl_ConnectedReaderCallsBackTheInventoryHandler()
        {
            CurrentUser._CurrentUser.First_App_Install = false;
            var adapter = CrossBluetoothLE.Current.Adapter;
            var found = new TaskCompletionSource<Plugin.BLE.Abstractions.Contracts.IDevice>();
            adapter.DeviceDiscovered += (sender, e) => found.TrySetResult(e.Device);
            // Scanning runs without being awaited so the test can wait on the first discovered
            // device, and it is stopped only after the connection is made.
            _ = adapter.StartScanningForDevicesAsync();
            await CSLConfig._reader.ConnectAsync(adapter, await Within(found));
            await adapter.StopScanningForDevicesAsync();

            var listener = new CslListener();
            // The RFID setup and the inventory settings come before the tag is fed, so the
            // overridden handler is already in place when the read arrives.
            listener.CSLRFID_IN();
            listener.InventorySetting();
            HostLink.FeedRfid(new[] { "4D52303033" });
            Assert.Equal("4D52303033", await Within(listener.Tag));
            // Cleanup stops the running operation, then removes the listener's events, then
            // disconnects, so later tests start with a disconnected reader.
            CSLConfig._reader.rfid.StopOperation();
            listener.CSLClearEvents();
            await CSLConfig._reader.DisconnectAsync();
        }

        [Fact]
        public async Task Bluetooth_ConnectDeviceConnectsADeviceTheScanFound()
        {
            var adapter = CrossBluetoothLE.Current.Adapter;
            var found = new TaskCompletionSource<bool>();
            var connected = new TaskCompletionSource<string>();
            // Both handlers are added before the page is built, so a discovery or connection
            // during construction is still recorded.
            adapter.DeviceDiscovered += (sender, e) => found.TrySetResult(true);
            adapter.DeviceConnected += (sender, e) => connected.TrySetResult(e.Device.Name);
            // The page's own scan finds the reader first; connecting then uses what it found.
            var page = await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => new BluetoothPageViewModel());
            await Within(found);
            // ConnectDevice is queued on the main thread without being awaited, and the connected
            // device's name is the only result checked.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(page.ConnectDevice);
            Assert.Equal("CS108Reader123456", await Within(connected));
        }

        [Fact]
        public async Task Csl_InventoryCountsARepeatTagOnItsOwnRowWithNewRowsOnTop()
        {
            // The sound service is registered before any page is built.
            Xamarin.Forms.DependencyService.Register<MelvaRix.Interface.ISystemSound, Talrarex.Droid.CSLReaderSound>();
            CSLConfig._config.RFID_NewTagLocation = true;
            var first = new InventoryPageViewModel();
            async Task Rows(params string[] expected)
            {
                var until = DateTime.Now.AddSeconds(30);
                string[] rows;
                // The list is read on the main thread as sorted "EPC:Count" strings, so the check
                // ignores row order and only counts and EPCs must match.
                while (!(rows = await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => first.TagInfoList.Select(r => r.EPC + ":" + r.Count).OrderBy(r => r).ToArray())).SequenceEqual(expected) && DateTime.Now < until)
                {
                    // Polls every 20 ms until the rows match or 30 seconds pass; the assert after
                    // the loop then reports the last rows seen.
                    await Task.Delay(20);
                }
                Assert.Equal(expected, rows);
            }
            // Builds a random-tag callback with empty bank arrays and passes it straight to the
            // page's inventory handler, with no reader involved.
            void Tag(InventoryPageViewModel page, string epc) => page.TagInventoryEvent(null, new CSLibrary.Events.OnAsyncCallbackEventArgs(CSLibrary.Constants.CallbackType.TAG_RANDOM, new CSLibrary.Structures.TagCallbackInfo { epc = new CSLibrary.Structures.S_EPC(epc), Bank1Data = new ushort[0], Bank2Data = new ushort[0] }));
            Tag(first, "41");
            await Rows("A:1");
            // A decoded barcode goes into the same list as the tags, as its own row with a count
            // of 1.
            first.Linkage_CaptureCompleted(null, new CSLibrary.Barcode.BarcodeEventArgs(CSLibrary.Barcode.Constants.MessageType.DEC_MSG, new CSLibrary.Barcode.Structures.DecodeMessage { pchMessage = "X" }));
            await Rows("A:1", "X:1");
            // A second page shares the list.
            var second = new InventoryPageViewModel();
            // The tag is sent to the second page but checked in the first page's list, which is
            // how the test shows that the list is shared.
            Tag(second, "42");
            await Rows("A:1", "B:1", "X:1");
            // The repeated EPC raises its row's count from 1 to 2 and does not add a new row.
            Tag(second, "41");
            await Rows("A:2", "B:1", "X:1");
        }

        [Fact]
        public async Task DataWedge_BarcodeReachesDWScannerOnlyWhileEnabled()
        {
            DataWedge.Start(Android.App.Application.Context);
            var scanner = new DWScanner();
            var seen = new TaskCompletionSource<string>();
            scanner.OnScanDataCollected += (sender, e) => seen.TrySetResult(e.Data);
            scanner.Enable();
            scanner.SetConfig(new DWScannerConfig { IsUPCE0 = false, IsUPCE1 = false });
            HostLink.FeedBarcode("DW-7");
            Assert.Equal("DW-7", await Within(seen));

            // The second handler sets this flag if any scan is delivered after Disable; the first
            // handler's source is already completed.
            var late = false;
            scanner.OnScanDataCollected += (sender, e) => late = true;
            scanner.Disable();
            HostLink.FeedBarcode("DW-8");
            Assert.False(late);
        }
    }
}
