/*
 * Imports branch rows from a user-picked CSV file into the branch store, one row at a time.
 * ImportFile resets the counters and status it shares with the base class, then reads the whole
 * file. Each data row goes through CreateOrUpdateImport, and each call is awaited before the next
 * row starts. Rows without a numeric ID are new records, so they first check the record limit, and
 * reaching it ends the loop. Afterwards it posts a summary toast, sends "ReInitData" so
 * subscribers reload, and sets ImportStatus to report the outcome.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Utilities;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Views.Branch.Modal;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;
using System.Threading;
using System.Windows.Input;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.Linq;

namespace MelvaRix.ViewModels.Branch.Modal
{
    public class ImportCSVVM : Ab_Toaster
    {
        /// <summary>
        /// Branch list exposed to the view; ImportFile replaces it with an empty list at the start
        /// of each import.
        /// </summary>
        List<TblBranch> _branches = new List<TblBranch>();
        ITblBranchDA _branchDA = DependencyService.Get<ITblBranchDA>();
        public List<TblBranch> Branches
        {
            get => _branches;
            set
            {
                _branches = value;
                OnPropertyChanged(nameof(Branches));
            }
        }
        public ICommand ImportCommand => new Command(ImportFile);

        private async void ImportFile(object obj)
        {
            System.Threading.CancellationToken token = default;

            try
            {
                // ImportStatus doubles as a re-entry guard. It is set to "In Progress" only after
                // a file is picked, so a second tap during a running import is refused with a
                // toast.
                if (ImportStatus == "In Progress")
                {
                    Toaster.ShowToast("Import in progress!");
                    return;
                }

                var result = await Xamarin.Essentials.FilePicker.PickAsync(PickOptions.Default);

                if (result != null)
                {

                    double fileSizeKB = await GetStreamSizeAsync(result);

                    FileName = $"{result.FileName} ({fileSizeKB:0.00} KB)";


                    // Counters and collections are reset here, after the picker returns, so a
                    // cancelled pick leaves the previous import's results on screen.
                    ImportStatus = "In Progress";
                    DataDictionary.Clear();
                    Branches = new();
                    InvalidDatas = new();
                    ValidRecords = 0;
                    InvalidRecords = 0;

                    var extension = Path.GetExtension(result.FileName).ToLowerInvariant();
                    if (extension == ".csv")
                    {

                        using (var stream = await result.OpenReadAsync())
                        using (var reader = new StreamReader(stream))
                        {
                            var fileContents = await reader.ReadToEndAsync();
                            var lines = fileContents.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Where(line => !string.IsNullOrWhiteSpace(line) && line.Trim(';').Length > 0).ToArray();

                            _cancellationTokenSource = new();
                            token = _cancellationTokenSource.Token;



                            // Starts at 1 to skip the header row.
                            for (int x = 1; x < lines.Length; x++)
                            {
                                if (lines[x].Trim() == ";;" || string.IsNullOrWhiteSpace(lines[x].Trim()))
                                {
                                    continue;
                                }

                                var branchID = 0;

                                // The delimiter is picked per line: semicolon if the line contains
                                // one, otherwise comma. For example, "7,Downtown,B7,Main" splits
                                // into four fields: ID, location name, branch name and
                                // description. Rows with fewer than four fields are skipped and
                                // later counted as failed.
                                var values = lines[x].Split(lines[x].Contains(';') ? ';' : ',');
                                if (values.Length < 4) continue;

                                // this will try to parse BranchID,
                                // if not then it will just ignore and use the automated autoincrement
                                if (int.TryParse(values[0], out var id))
                                {
                                    branchID = id;
                                }
                                else
                                {
                                    // Only rows without a numeric ID (inserts) check the limit.
                                    // Rows with an ID go straight to create-or-update, so updates
                                    // are never stopped by the limit.
                                    var limitReached = await _branchDA.IsLimitReached();
                                    if (limitReached)
                                    {
                                        var logd = new TblLogs()
                                        {
                                            ModuleID = (int)LogsModule.Branch,
                                            ModuleName = "Branch",
                                            Error_Level = (int)LogsLevel.Error,
                                            Message = $"Limit reached! total inserted:{ValidRecords:N0}, failed:{lines.Length - 1 - ValidRecords:N0}."
                                        };
                                        await _logger.CreateLog(logd);

                                        Toaster.LimitReached();
                                        break;
                                    }
                                }

                                // branchID stays 0 when the first field was not an integer.
                                var data = new TblBranch()
                                {
                                    BranchID = branchID,
                                    BranchName = values[2],
                                    Description = values[3],
                                    LocationName = values[1]
                                };

                                // The task is awaited, so rows are written strictly in order and
                                // the counters are never updated concurrently.
                                await Task.Run(async () =>
                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    if (await _branchDA.CreateOrUpdateImport(data))
                                    {
                                        ValidRecords++;
                                    }
                                    else
                                    {
                                        InvalidRecords++;
                                    }
                                    return;

                                }, token);
                            }

                            // Recomputed from the line count, which overrides the per-row
                            // increments. Skipped short rows and rows never reached after a limit
                            // break therefore also count as failed. Example: a header plus 10 rows
                            // with 7 successes gives 10 - 7 = 3 failed.
                            InvalidRecords = (lines.Length - 1) - ValidRecords;

                            Toaster.ShowToast($"Import finished. Success:{ValidRecords:N0}, Failed: {lines.Length - 1 - ValidRecords:N0}");

                            MessagingCenter.Send(this, "ReInitData");
                            ImportStatus = $"Transaction Finished!";
                        }
                    }
             
                    else
                    {
                        ImportStatus = $"Unsupported format!";
                    }
                }
                else
                {
                    ImportStatus = $"Cancelled.";
                }
            }
            catch (Exception ex)
            {
                // Any exception, including read errors, is reported as an unsupported format.
                Console.WriteLine(ex.Message);
                ImportStatus = $"Unsupported format!";
            }
        }
    }
}
