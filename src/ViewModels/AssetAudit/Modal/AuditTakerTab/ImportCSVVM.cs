/*
 * Imports asset audit records from a CSV file that the user picks. It reads the whole file, splits
 * it into lines, drops blank lines and lines made only of ';', skips the header, parses each
 * remaining row into a TblAssetAudit and saves it with CreateOrUpdateImport. It then shows the
 * success and failure counts and sends "ReInitData" so the list view reloads. ImportStatus reports
 * the outcome and also serves as the guard against starting a second import while one runs.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetAudit.Modal.AuditTakerTab
{
    public class ImportCSVVM : Ab_Toaster
    {
        ITblAssetAuditDA _auditorDA = DependencyService.Get<ITblAssetAuditDA>();
        private List<TblAssetAudit> _auditors = new List<TblAssetAudit>();

        public List<TblAssetAudit> Auditors
        {
            get { return _auditors; }
            set
            {
                _auditors = value;
                OnPropertyChanged(nameof(Auditors));
            }
        }

        public ICommand ImportCommand => new Command(ImportFile);

        private async void ImportFile(object obj)
        {
            CancellationToken token;
            try
            {

                // Guard against a second import; the status is set to "In Progress" only after a
                // file has been chosen, and it is replaced on every finishing path, including the
                // catch.
                if (ImportStatus == "In Progress")
                {
                    Toaster.ShowToast("Import in progress!");
                    return;
                }
                // PickAsync returns null when the picker is dismissed, which leads to the
                // "Cancelled." status.
                var result = await FilePicker.PickAsync(PickOptions.Default);
                if (result != null)
                {
                    var _streamSize = await GetStreamSizeAsync(result);

                    // Shows the file name with the size from GetStreamSizeAsync to two decimals,
                    // for example "audits.csv (12.50 KB)".
                    FileName = string.Format("{0} ({1:0.00} KB)", result.FileName, _streamSize);

                    ImportStatus = "In Progress";
                    // Counters and collections are reset so each import's totals start from zero.
                    Auditors = new List<TblAssetAudit>();
                    InvalidDatas = new List<ImportDataModel>();
                    ValidRecords = 0;
                    InvalidRecords = 0;
                    // The extension check ignores case, so ".CSV" is accepted; any other extension
                    // gives "Unsupported format!".
                    var extension = Path.GetExtension(result.FileName).ToLowerInvariant();

                    if (extension == ".csv")
                    {
                        var stream = await result.OpenReadAsync();

                        using (var reader = new StreamReader(stream))
                        {

                            //Read Entire File
                            string content = await reader.ReadToEndAsync();

                            //Split to lines and remove empty or whitespace, and rows that comprises of symbol only ;;;;;
                            var lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(line => !string.IsNullOrWhiteSpace(line) && line.Trim(';').Length > 0).ToArray();

                            // A fresh token source is made for each import; the token is checked
                            // inside each row's Task.Run before saving.
                            _cancellationTokenSource = new CancellationTokenSource();
                            token = _cancellationTokenSource.Token;
                              // Index 0 is treated as the header. Blank lines and ';'-only lines
                              // were already removed, so a file with a header and 4 rows gives 5
                              // lines and 4 loop passes.
                              for (int i = 1; i < lines.Length; ++i)//Always 1 batch
                            {
                                bool isOpen = false; //default is false
                                int auditorID = 0;//**Required: to determine another existing data and for sequence
                                int _conv = 0;
                                var empty_checker = lines[i].Trim();

                                // Rows that are only ";;" or have fewer than 6 fields are skipped
                                // without a save, but they still count as failures in the final
                                // tally.
                                if (empty_checker != ";;" && !string.IsNullOrWhiteSpace(empty_checker))
                                {
                                    // The delimiter is chosen for each line: ';' when the line
                                    // contains one, otherwise ','.
                                    var values = lines[i].Split(lines[i].Contains(';') ? ';' : ',');
                                    if (values.Length < 6) continue;

                                    // A numeric first column becomes the record ID passed to
                                    // CreateOrUpdateImport; a non-numeric one leaves the ID at 0
                                    // and checks the record limit first.
                                    if (int.TryParse(values[0], out _conv))
                                    {
                                        auditorID = _conv;
                                    }
                                    else
                                    {
                                        var isLimitReached = await _auditorDA.IsLimitReached();
                                        if (isLimitReached)
                                        {
                                            // Hitting the limit logs a warning, shows the limit
                                            // message and ends the loop; for example, 10 data
                                            // lines with 6 saved log "failed:4".
                                            TblLogs _logs_data = new TblLogs
                                            {
                                                ModuleID = (int)EnModule.Auditor,
                                                ModuleName = "Auditor",
                                                Error_Level = 1, //level warning
                                                Message = string.Format("Limit reached! total inserted:{0:N0}, failed:{1:N0}.", ValidRecords, (lines.Length - 1) - ValidRecords),
                                            };
                                            await _logger.CreateLog(_logs_data);
                                            Toaster.LimitReached("");

                                            break;
                                        }

                                    }

                                    // The sixth field is lowercased with spaces and '\r' removed,
                                    // so " Yes " marks the record open; any other value leaves it
                                    // closed.
                                    if (values[5].ToLower().Replace("\r", "").Replace(" ", "") == "yes")
                                    {
                                        isOpen = true;
                                    }

                                    // Column order is ID, location, branch, branch area, remarks,
                                    // open flag; any extra columns are ignored.
                                    var localData = new TblAssetAudit
                                    {
                                        AssetAuditID = auditorID,
                                        LocationName = values[1],
                                        BranchName = values[2],
                                        BranchAreaName = values[3],
                                        Remarks = values[4],

                                        IsOpen = isOpen,



                                    };
                                    // Each row's save is awaited before the next row is read, so
                                    // rows are saved one at a time in file order.
                                    await Task.Run(async () =>
                                    {
                                        if (token.IsCancellationRequested)
                                        {
                                            return;
                                        }

                                        var saveRes = await _auditorDA.CreateOrUpdateImport(localData);
                                        if (saveRes)
                                        {
                                            ValidRecords++;
                                        }
                                        else
                                        {
                                            InvalidRecords++;
                                        }

                                    }, token);

                                }

                            }
                            // Recomputed from the data line count, so skipped rows and rows after
                            // a limit stop also count as failed; for example, 10 rows with 7 saved
                            // give 3.
                            InvalidRecords = (lines.Length - 1) - ValidRecords;
                            Toaster.ShowToast(string.Format("Import finished. Success:{0:N0}, Failed: {1:N0}", ValidRecords, (lines.Length - 1) - ValidRecords));
                            // IndexAuditTakerVM listens for this message from ImportCSVVM and
                            // reloads its first page.
                            MessagingCenter.Send(this, "ReInitData");
                            ImportStatus = "Transaction Finished!";

                            return;
                        }


                    }
                    else
                    {
                        ImportStatus = "Unsupported format!";
                    }

                }
                else
                {
                    ImportStatus = "Cancelled.";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Any exception, including a failure to read the file, ends with this status,
                // which also releases the in-progress guard.
                ImportStatus = "Unsupported format!";
            }
        }

    }
}
