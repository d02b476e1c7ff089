/*
 * Backs the Zebra reader picker. UpdateReaderList rebuilds DeviceLists from the readers the shared
 * reader model reports, marking and selecting the one currently connected. SelectedReaderItem
 * connects or disconnects a tapped item and then rebuilds the list. Each item stores its position
 * in the reader list as Index, and connecting fetches the reader list again and picks by that
 * index, so the order must stay the same between listing and tap.
 */
using MelvaRix.Models.Zebra;
using MelvaRix.ViewModels;
using Com.Zebra.Rfid.Api3;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Zebra
{
    public class ZebraDevicePageVM : BaseViewModel
    {
        public ZebraDevicePageVM()
        {
            if (_device_lists == null)
            {
                _device_lists = new ObservableCollection<ReaderItem>();
            }
        }

        public ObservableCollection<ReaderItem> _device_lists;
        /// <summary>
        /// The setter swaps the reference without a change notice, so the view sees only changes
        /// made inside the collection.
        /// </summary>
        public ObservableCollection<ReaderItem> DeviceLists
        {
            get => _device_lists;
            set
            {
                _device_lists = value;
            }
        }

        private ReaderItem _SelectedItem;
        public ReaderItem SelectedReader
        {
            get { return _SelectedItem; }
            set
            {
                Console.WriteLine("SelectedReader " + value?.DeviceNumber);
                _SelectedItem = value;
                OnPropertyChanged("SelectedReader");
            }
        }

        internal void UpdateReaderList()
        {
            try
            {
                // Cleared first so a reader that has since disconnected does not stay selected.
                SelectedReader = null;
                DeviceLists.Clear();
                    IList<ReaderDevice> reader_list = rfidModel.GetAvailableReaders();

                    for (int i = 0; i < reader_list.Count; i++)
                    {
                        string modelName = "";
                        string serialNumber = "";
                        bool isConnected = false;

                        // A listed device counts as connected only when the shared reader's
                        // HostName equals its name and the reader is still connected; only then
                        // are model and serial read, so other entries keep empty strings.
                        if (rfidModel.rfidReader != null &&
                            rfidModel.rfidReader.HostName.Equals(reader_list[i].Name) &&
                            rfidModel.rfidReader.IsConnected)
                        {
                            modelName = rfidModel.rfidReader.ReaderCapabilities.ModelName;
                            serialNumber = rfidModel.rfidReader.ReaderCapabilities.SerialNumber;
                            isConnected = true;
                        }
                        // Index is the device's position in this listing, used later to find it
                        // again.
                        var r_item = new ReaderItem
                        {
                            DeviceNumber = reader_list[i].Name,
                            DeviceModel = modelName,
                            DeviceSerialNumber = serialNumber,
                            Index = i,
                            IsSelected = isConnected
                        };
                        DeviceLists.Add(r_item);
                        if (isConnected)
                        {
                            // The connected reader becomes the selection shown in the view.
                            SelectedReader = r_item;
                        }
                    }
            }
            catch (System.Exception e)
            {
                // Errors are only logged, so the list may be left partly filled.
                Console.WriteLine(e.Message);
            }
        }

        internal void SelectedReaderItem(object item)
        {
            // The cast throws if the tapped item is not a ReaderItem.
            var r_item = (ReaderItem)item;
            // IsSelected holds the connection state from the last listing: tapping a connected
            // reader disconnects it, and tapping any other connects it.
            if (r_item.IsSelected)
            {
                rfidModel.Disconnect();
            }
            else
            {
                // The reader list is fetched again and picked by index; if it changed since the
                // listing, the index may name another device or be out of range.
                rfidModel.Connect(rfidModel.GetAvailableReaders()[r_item.Index]);
            }
            // Rebuilt so IsSelected and the selection match the new connection state.
            UpdateReaderList();
        }
    }
}
