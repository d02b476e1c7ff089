/*
 * Imports asset types from a picked CSV file. ImportFile reads the whole file, treats the first
 * remaining line as a header, splits each later line on ';' or ',' and writes rows one at a time
 * through CreateOrUpdateImport. Rows without a numeric ID are checked against the asset type
 * limit, and reaching it logs the event and stops the import. Progress and results are exposed
 * through the inherited ImportStatus, FileName and record counters, and a "ReInitData" message is
 * sent once the file is processed.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Utilities;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using MelvaRix.Models.Tables;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Data;


namespace MelvaRix.ViewModels.AssetType.Modal
{
    public class ImportCSVVM : Ab_Toaster
    {

        private ITblAssetTypeDA _assetTypeDA = DependencyService.Get<ITblAssetTypeDA>();
        private List<TblAssetType> _assetTypes = new List<TblAssetType>();

        public List<TblAssetType> AssetTypes { get { return _assetTypes; } set { _assetTypes = value; OnPropertyChanged("AssetTypes"); } }
        public ImportCSVVM()
        {
        }

        public ICommand ImportCommand
        {
            get
            {
                return new Command(ImportFile);
            }
        }


        private async void ImportFile(object obj)
        {
            try
            {
                #region cancel the process
                // ImportStatus doubles as a busy flag: a second tap during an import only shows a
                // toast.
                if (ImportStatus == "In Progress")
                {
                    Toaster.ShowToast("Import in progress!");
                    return;
                }
                #endregion

                FileResult result = await FilePicker.PickAsync(PickOptions.Default);

                // A null result means the picker was dismissed, which ends with the status
                // "Cancelled.".
                if (result != null)
                {

                    var size = await GetStreamSizeAsync(result);
                    // Example: report.csv with a size of 12.5 shows as "report.csv (12.50 KB)".
                    FileName = string.Format("{0} ({1:0.00} KB)", result.FileName, size);

                    ImportStatus = "In Progress";
                    // All results from a previous import are cleared before the new one starts.
                    DataDictionary.Clear();
                    AssetTypes = new List<TblAssetType>();
                    InvalidDatas = new List<ImportDataModel>();
                    ValidRecords = 0;
                    InvalidRecords = 0;

                    // The extension match ignores case, so .CSV is accepted; any other extension
                    // only sets the status.
                    switch (Path.GetExtension(result.FileName).ToLowerInvariant())
                    {
                        case ".csv":

                            var fileStream = await result.OpenReadAsync();
                            using (var reader = new StreamReader(fileStream))
                            {
                                string text = await reader.ReadToEndAsync();
                                // Split the text into lines and remove the header line
                                string[] lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(line => !string.IsNullOrWhiteSpace(line) && line.Trim(';').Length > 0).ToArray();

                                // A fresh token source per import; the token is checked before
                                // each row is written.
                                _cancellationTokenSource = new CancellationTokenSource();
                                var token = _cancellationTokenSource.Token;

                                // Starts at 1 because lines[0] is the header. Empty,
                                // whitespace-only and semicolon-only lines were already dropped
                                // above, so they never count as rows.
                                for (int i = 1; i < lines.Length; i++)
                                {
                                    int lastID = 0;
                                    int assetTypeID = 0;

                                    if (lines[i].Trim() != ";;" && !string.IsNullOrWhiteSpace(lines[i].Trim()))
                                    {
                                        // The delimiter is chosen per line: ';' if the line
                                        // contains one, otherwise ','. Example:
                                        // "5;Laptop;Portable" gives ["5", "Laptop", "Portable"].
                                        // There is no quote handling, so a comma inside a field
                                        // splits that field.
                                        string[] values = lines[i].Split(lines[i].Contains(';') ? ';' : ',');
                                        // Rows with fewer than three fields are skipped, and the
                                        // total below counts them as failed.
                                        if (values.Length < 3) continue;

                                        //check if csv didn't have configured format but still supported.
                                        if (!Int32.TryParse(values[0], out lastID))
                                        {
                                            // Only rows whose first field is not an integer are
                                            // checked against the limit; a numeric ID skips the
                                            // check.
                                            var limitReached = await _assetTypeDA.IsLimitReached();
                                            if (limitReached)
                                            {
                                                var err = new TblLogs()
                                                {
                                                    ModuleID = (int)ModuleList.AssetType,
                                                    ModuleName = "AssetType",
                                                    Error_Level = 1,
                                                    Message = $"Limit reached! total inserted:{ValidRecords:N0}, failed:{lines.Length - 1 - ValidRecords:N0}."
                                                };
                                                await _logger.CreateLog(err);
                                                Toaster.LimitReached();

                                                // Stops the whole import; the rows not yet reached
                                                // are counted as failed.
                                                break;
                                            }
                                        }

                                        // TryParse leaves lastID at 0 when the first field is not
                                        // a number, so such rows get AssetTypeID 0.
                                        assetTypeID = lastID;

                                        TblAssetType data = new TblAssetType
                                        {
                                            AssetTypeID = assetTypeID,
                                            AssetTypeName = values[1],
                                            Description = values[2],
                                        };

                                        // Awaited per row, so rows are written strictly in order.
                                        // If the token is already cancelled when Task.Run is
                                        // called, awaiting it throws an
                                        // OperationCanceledException, which ends in the catch
                                        // below.
                                        await Task.Run(async () =>
                                        {

                                            if (token.IsCancellationRequested)
                                            {
                                                // The operation was canceled.
                                                return;
                                            }

                                            var check = await _assetTypeDA.CreateOrUpdateImport(data);
                                            if (check)
                                            {
                                                ValidRecords += 1;
                                            }
                                            else
                                            {
                                                InvalidRecords += 1;
                                            }

                                        }, token);

                                    }
                                }

                                // Recomputed from the line count, overriding the running tally.
                                // Example: a header plus 10 rows with 7 successes gives 3 failed,
                                // a count that includes skipped short rows and rows not reached
                                // after the limit.
                                InvalidRecords = lines.Length - 1 - ValidRecords;

                                Toaster.ShowToast($"Import finished. Success:{ValidRecords:N0}, Failed: {lines.Length - 1 - ValidRecords:N0}");
                                // Sent with this ImportCSVVM as sender, so only subscribers
                                // registered for this type react.
                                MessagingCenter.Send(this, "ReInitData");
                            }


                            this.ImportStatus = "Transaction Finished!";

                            break;

                        default:



                            ImportStatus = "Unsupported format!";

                            break;
                    }
                }
                else
                {

                    this.ImportStatus = "Cancelled.";
                }
            }
            catch (Exception ex)
            {


                Console.WriteLine(ex.Message);
                // Any exception, including a read failure, is reported as an unsupported format.
                ImportStatus = "Unsupported format!";
            }
        }
    }
}
