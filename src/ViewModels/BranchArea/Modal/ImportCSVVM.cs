/*
 * Imports branch areas from a CSV file the user picks, saving one row at a time through the
 * branch-area data access service. ImportFile refuses to start while the status still reads "In
 * Progress". Otherwise it resets the counters and status shown to the user, reads the whole file,
 * skips the header and creates or updates a TblBranchArea for each data row. Rows without a
 * numeric ID are treated as new and are first checked against the record limit, which can end the
 * import early with a log entry. After the loop it recomputes the failure count, reports the
 * totals and sends "ReInitData" so listeners can reload.
 */
using MelvaRix.Abstract;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using MelvaRix.Utilities;
using MelvaRix.Models;
using MelvaRix.Interface.DA;
using MelvaRix.DatabaseHelper;
using MelvaRix.Models.Tables;
using System.Threading;
using System.Threading.Tasks;

namespace MelvaRix.ViewModels.BranchArea.Modal
{
    public class ImportCSVVM : Ab_Toaster
    {
        /// <summary>
        /// Resolved from the Xamarin.Forms DependencyService when the view model is created.
        /// </summary>
        ITblBranchAreaDA _branchAreaDA = DependencyService.Get<ITblBranchAreaDA>();
        private List<TblBranchArea> _branchAreas = new();

        public List<TblBranchArea> BranchAreas
        {
            get => _branchAreas;
            set
            {
                _branchAreas = value;
                OnPropertyChanged("BranchAreas");
            }
        }
        public ICommand ImportCommand => new Command<object>(ImportFile);
        private async void ImportFile(object obj)
        {
            try
            {
                // The status text doubles as the busy flag, so a second pick during a running
                // import is rejected.
                if (ImportStatus == "In Progress")
                {
                    Toaster.ShowToast("Import in progress!");
                    return;
                }

                // A null result means the picker was dismissed, which is reported as "Cancelled.".
                var result = await FilePicker.PickAsync(new PickOptions());
                if (result != null)
                {
                    var fileSizeKB = await this.GetStreamSizeAsync(result);
                    FileName = $"{result.FileName} ({fileSizeKB:0.00} KB)";
                    ImportStatus = "In Progress";
                    DataDictionary.Clear();
                    BranchAreas = new();
                    InvalidDatas = new();
                    ValidRecords = 0;
                    InvalidRecords = 0;
                    // The extension is compared in lower case, so "DATA.CSV" is accepted; any
                    // other extension only sets an error status.
                    switch (Path.GetExtension(result.FileName).ToLowerInvariant())
                    {
                        case ".csv":
                            using (var stream = await result.OpenReadAsync())
                            using (var reader = new StreamReader(stream))
                            {
                                string fileContent = await reader.ReadToEndAsync();
                                // Splitting on both CR and LF with empty entries removed turns
                                // CRLF endings into single lines. Lines that are blank or made
                                // only of semicolons, such as ";;;", are dropped.
                                string[] lines = fileContent.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                                           .Where(line => !string.IsNullOrWhiteSpace(line) && line.Trim(';').Length > 0)
                                                           .ToArray();
                                _cancellationTokenSource = new CancellationTokenSource();
                                var token = _cancellationTokenSource.Token;
                                // Starts at 1 because the first line is a header.
                                for (int i = 1; i < lines.Length; i++)
                                {
                                    int branchAreaID = 0;
                                    var line = lines[i].Trim();
                                    if (line != ";;" && !string.IsNullOrWhiteSpace(line))
                                    {
                                        // The delimiter is chosen per line: semicolon if the line
                                        // has one, otherwise comma. E.g. "5;North;Area A;Main
                                        // hall" and "5,North,Area A,Main hall" both give four
                                        // fields. Lines with fewer than four fields are skipped
                                        // without being counted.
                                        string[] values = lines[i].Split(lines[i].Contains(';') ? ';' : ',');
                                        if (values.Length < 4) continue;
                                        // A non-numeric first field leaves branchAreaID at 0, so
                                        // the row is saved as a new record. Only these rows are
                                        // checked against the limit, and reaching it logs the
                                        // totals so far and stops the loop.
                                        if (!int.TryParse(values[0], out branchAreaID))
                                        {
                                            var isFull = await _branchAreaDA.IsLimitReached();
                                            if (isFull)
                                            {
                                                TblLogs tblLogs = new()
                                                {
                                                    ModuleID = (int)Models.ModuleID.BranchArea,
                                                    ModuleName = "BranchArea",
                                                    Error_Level = (int)Log_Level.Information,
                                                    Message = $"Limit reached! total inserted:{ValidRecords:N0}, failed:{lines.Length - 1 - ValidRecords:N0}."
                                                };
                                                await _logger.CreateLog(tblLogs);
                                                Toaster.LimitReached("");
                                                break;
                                            }
                                        }
                                        var assetBranchArea = new TblBranchArea
                                        {
                                            BranchAreaID = branchAreaID,
                                            BranchName = values[1],
                                            BranchAreaName = values[2],
                                            Description = values[3],
                                        };

                                        // Awaited per row, so writes happen one after another in
                                        // file order. The token is passed to Task.Run and also
                                        // checked inside, so once it is cancelled no further
                                        // writes take place.
                                        await Task.Run(async () =>
                                        {
                                            if (token.IsCancellationRequested)
                                            {
                                                return;
                                            }
                                            if (await _branchAreaDA.CreateOrUpdateImport(assetBranchArea)) { ValidRecords += 1; }
                                            else { InvalidRecords += 1; }

                                        }, token);


                                    }

                                }
                                // Recomputed from the data row count, overriding the per-row
                                // tallies, so short rows that were skipped and rows never reached
                                // after a limit stop count as failed; e.g. a header plus 10 rows
                                // with 7 saved gives 3 failed.
                                InvalidRecords = (lines.Length - 1) - ValidRecords;
                                Toaster.ShowToast($"Import finished. Success:{ValidRecords:N0}, Failed: {lines.Length - 1 - ValidRecords:N0}");
                                MessagingCenter.Send(this, "ReInitData");
                                ImportStatus = "Transaction Finished!";
                            }
                            break;
                        default:
                            ImportStatus = "Unsupported format!";
                            break;
                    }

                }
                else
                {
                    ImportStatus = "Cancelled.";
                }
            }
            catch (Exception ex)
            {
                // Any exception, from reading or from saving, ends the import with the same status
                // as an unknown extension.
                Console.WriteLine(ex.Message);
                ImportStatus = "Unsupported format!";
            }
        }
    }
}
