/*
 * Imports assets from a user-picked CSV file through ITblAssetListDA.CreateOrUpdateImport,
 * reporting progress through ImportStatus and the valid and invalid counters. A status of "In
 * Progress" blocks a second import from starting. After a file is picked, the state is reset, the
 * header row is skipped and each later row is split into 13 fields and saved one at a time. Rows
 * without a numeric ID first check the asset limit, and reaching the limit logs the counts and
 * stops the loop. At the end, the failed count is recomputed from the line total, a summary toast
 * is shown and "ReInitData" is sent.
 */
using MelvaRix.Abstract;
using MelvaRix.DatabaseHelper;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetList.Modal
{
    public class ImportCSVVM : Ab_Toaster
    {
        ITblAssetListDA _assetListDA = DependencyService.Get<ITblAssetListDA>();

        private List<TblAsset> _assetlist = new List<TblAsset>();

        public List<TblAsset> AssetList
        {
            get { return _assetlist; }
            set { _assetlist = value; OnPropertyChanged("AssetList"); }
        }


        public ICommand ImportCommand { get { return new Command(ImportFile); }}

        private async void ImportFile(object obj)
        {
            try
            {
                // ImportStatus doubles as a re-entry guard while a file is being processed.
                if(ImportStatus == "In Progress")
                {
                    Toaster.ShowToast("Import in progress!");
                    return;
                }

                // A null result means the picker was dismissed, which leads to the "Cancelled."
                // status.
                var result = await FilePicker.PickAsync();

                if(result != null)
                {
                    double size = await GetStreamSizeAsync(result);
                    // For example, result.FileName "assets.csv" with size 12.3456 gives
                    // "assets.csv (12.35 KB)".
                    FileName = string.Format("{0} ({1:0.00} KB)", result.FileName, size);
                    ImportStatus = "In Progress";

                    // Counters and collections are reset before parsing so a new import does not
                    // add to the previous one's results.
                    DataDictionary.Clear();
                    AssetList = new List<TblAsset>();
                    InvalidDatas = new List<ImportDataModel>();
                    ValidRecords = 0;
                    InvalidRecords = 0;



                    // Only the .csv extension is parsed, compared case-insensitively. Any other
                    // extension falls through to "Unsupported format!".
                    var ext = Path.GetExtension(result.FileName).ToLowerInvariant();
                    if (ext == ".csv")
                    {
                        using (var stream = await result.OpenReadAsync())
                        using (var reader = new StreamReader(stream))
                        {
                            string content = await reader.ReadToEndAsync();

                            // Splitting on both CR and LF with RemoveEmptyEntries stops CRLF
                            // endings from producing blank rows. Lines made only of semicolons are
                            // dropped too.
                            var lines = content
                                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                .Where(line => !string.IsNullOrWhiteSpace(line) && line.Trim(';').Length > 0) // Filter out empty lines
                                .ToArray();

                            // A fresh token source is made for each import. Its token is checked
                            // at the start of each row's task.
                            _cancellationTokenSource = new CancellationTokenSource();
                            CancellationToken token = _cancellationTokenSource.Token;

                            // Skip the first line (header)
                            for (int i = 1; i < lines.Length; i++)
                            {
                                int _assetID = 0;
                                if (lines[i].Trim() == ";;" || string.IsNullOrWhiteSpace(lines[i].Trim()))
                                {
                                    continue;
                                }


                                    // The delimiter is chosen per line: semicolon if the line
                                    // contains one, otherwise comma. Rows with fewer than 13
                                    // fields are skipped without a log entry.
                                    var values = lines[i].Split(lines[i].Contains(';') ? ';' : ',');
                                    if (values.Length < 13) continue;

                                // A numeric first field becomes AssetID. Otherwise AssetID stays 0
                                // and the limit check runs first. If the limit is reached, the
                                // counts are logged and the loop stops, leaving the remaining rows
                                // unprocessed.
                                if (int.TryParse(values[0], out int parsed))
                                {
                                    _assetID = parsed;
                                }
                                else
                                {
                                    bool limitReached = await _assetListDA.IsLimitReached();
                                    if (limitReached)
                                    {
                                        TblLogs log = new TblLogs
                                        {
                                            ModuleID = 1,
                                            ModuleName = "AssetList",
                                            Error_Level = 1,
                                            Message = string.Format("Limit reached! total inserted:{0:N0}, failed:{1:N0}.",ValidRecords,(lines.Length - 1 - ValidRecords))
                                        };
                                        await _logger.CreateLog(log);
                                        Toaster.LimitReached("");
                                        break;
                                    }
                                }


                                var data = new TblAsset
                                {
                                    AssetID = _assetID,
                                    TrackingID = values[1],
                                    AssetName = values[2],
                                    AssetDescription = values[3],
                                    Brand = values[4],
                                    Model = values[5],
                                    SerialNo = values[6],
                                    AssetTypeName = values[7],
                                    LocationName = values[8],
                                    BranchName = values[9],
                                    BranchAreaName = values[10],
                                    SupplierName = values[11],
                                    AssetConditionName = values[12],
                                };

                                // Each row's save is awaited before the next row is read, so the
                                // counters change one row at a time.
                                await Task.Run(async () =>
                                {
                                    if (token.IsCancellationRequested) return;

                                    var resp = await _assetListDA.CreateOrUpdateImport(data);
                                    if (resp)
                                    {
                                        ValidRecords += 1;
                                    }
                                    else
                                    {
                                        InvalidRecords += 1;
                                    }

                                }, token);

                            }




                            // This overrides the per-row failure count. Skipped rows, short rows
                            // and rows never reached after the limit all count as failed. For
                            // example, a header plus 10 rows with 7 saved gives 3 failed.
                            InvalidRecords = lines.Length - 1 - ValidRecords;
                            Toaster.ShowToast(string.Format("Import finished. Success:{0:N0}, Failed: {1:N0}",ValidRecords,lines.Length -1 -ValidRecords));
                            MessagingCenter.Send(this, "ReInitData");
                            ImportStatus = "Transaction Finished!";
                            return;

                        }
                    }

                    ImportStatus = "Unsupported format!";



                    return;



                }



                ImportStatus = "Cancelled.";
            }
            catch (Exception EX)
            {
                // Any exception, including read errors, is printed to the console and reported as
                // "Unsupported format!".
                System.Console.WriteLine(EX.Message);
                ImportStatus = "Unsupported format!";
            }

        }
    }
}
