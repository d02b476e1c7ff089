/*
 * Holds shared state for barcode camera screens: a list of scanned barcodes, a string-keyed count
 * dictionary, and a flag with status text that says whether scanning is on. Two commands let the
 * view clear the collected results or toggle scanning. Errors in either command are reported
 * through FailedMsg from the Ab_Toaster base.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using MelvaRix.Abstract;
using MelvaRix.Models;

namespace MelvaRix.ViewModels;

public class CameraBaseVM : Ab_Toaster
{
    /* Collection */
    public SortedDictionary<string, int> TagDictionary = new SortedDictionary<string, int>();
    /// <summary>
    /// This backing field is public, so code that changes it directly raises no property-changed
    /// notification, unlike assigning BarcodeList.
    /// </summary>
    public ObservableCollection<BarcodeModel> _barcodeList = new ObservableCollection<BarcodeModel>();
    public ObservableCollection<BarcodeModel> BarcodeList
    {
        get => _barcodeList;
        set
        {
            _barcodeList = value;
            OnPropertyChanged(nameof(BarcodeList));
        }
    }
    /* Scanner Properties */
    private bool _isAnalyzing = true;
    public bool IsAnalyzing
    {
        get => _isAnalyzing;
        set
        {
            _isAnalyzing = value;
            OnPropertyChanged(nameof(IsAnalyzing));
        }
    }
    private string _scannerStatus = "Scanner ready";
    public string ScannerStatus
    {
        get => _scannerStatus;
        set
        {
            _scannerStatus = value;
            OnPropertyChanged(nameof(ScannerStatus));
        }
    }
    /// <summary>
    /// Each read of these properties builds a new Command instance that wraps the method.
    /// </summary>
    public ICommand ClearCommand => new Command(ClearList);
    public ICommand StopOrStartCommand => new Command(StopOrStart);

    /* Methods */
    private void ClearList(object obj)
    {
        try
        {
            BarcodeList.Clear();
            // The dictionary is cleared along with the list, so neither keeps results from before
            // the clear.
            TagDictionary.Clear();
        }
        catch (Exception ex) { FailedMsg("Failed to clear. Error: " + ex.Message); }
    }
    private void StopOrStart(object obj)
    {
        try
        {
            // Flips IsAnalyzing and sets the matching status text; for example, true becomes false
            // with "Scanner not ready".
            if (IsAnalyzing)
            {
                IsAnalyzing = false;
                ScannerStatus = "Scanner not ready";
                return;
            }
            else
            {
                IsAnalyzing = true;
                ScannerStatus = "Scanner ready";
            }
        }
        catch (Exception ex) { FailedMsg("Failed to stop/start. Error: " + ex.Message); }
    }
}
