/*
 * Two modal view models for asset conditions share the ITblAssetConditionDA data access.
 * ImportCSVVM reads a picked .csv file, skips its header and any blank or semicolon-only lines,
 * and turns each remaining row into a TblAssetCondition. It imports the rows one at a time and
 * stops at the first row without a numeric ID once the data layer reports its limit. RegisterVM
 * saves one condition from a form, refusing new ones at the limit, then clears the form data and
 * closes the modal. Both send ReInitData through MessagingCenter when they finish, so listening
 * pages can reload.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels.AssetCondition.Modal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.AssetCondition.Modal {
    public class ImportCSVVM : Ab_Toaster {
        private ITblAssetConditionDA _conditionDA = DependencyService.Get<ITblAssetConditionDA>();

        private List<TblAssetCondition> _conditions = new List<TblAssetCondition>();
        /// <summary>
        /// Setting the list raises a change notification; ImportFile replaces it with a new empty
        /// list at the start of each import.
        /// </summary>
        public List<TblAssetCondition> Conditions
        {
            get => _conditions;
            set
            {
                _conditions = value;
                OnPropertyChanged("Conditions");
            }
        }

        public ICommand ImportCommand {
            get {
                // A new Command is built on every read of the property; it passes its parameter to
                // ImportFile, which ignores it.
                return new Command(ImportFile);
            }
        }

        private async void ImportFile(object obj)
        {
            try
            {
                // The status string also serves as the busy flag: tapping again while it reads "In
                // Progress" only shows a toast.
                if (ImportStatus == "In Progress")
                {
                    Toaster.ShowToast("Import in progress!");
                    return;
                }

                // PickAsync returns null when the user cancels, which leads to the "Cancelled."
                // status.
                var result = await FilePicker.PickAsync();

                if (result != null)
                {
                    var size = await GetStreamSizeAsync(result);
                    // The size is shown with two decimals, so a value of 3.456 displays as "3.46
                    // KB".
                    FileName = $"{result.FileName} ({size:0.00} KB)";
                    ImportStatus = "In Progress";

                    // Earlier results are cleared before parsing, so the counts describe this file
                    // only.
                    DataDictionary.Clear();
                    Conditions = new List<TblAssetCondition>();
                    ValidRecords = 0;
                    InvalidRecords = 0;

                    // Get the file extension
                    var fileExtension = Path.GetExtension(result.FileName).ToLowerInvariant();

                    // The comparison uses the lower-cased extension, so "Data.CSV" is accepted.
                    // Any other extension falls through to "Unsupported format!".
                    if (fileExtension == ".csv")
                    {
                        using (var stream = await result.OpenReadAsync())
                        {
                            using (var reader = new StreamReader(stream))
                            {
                                var content = await reader.ReadToEndAsync();

                                // Splitting on both \r and \n with RemoveEmptyEntries turns CRLF
                                // endings into plain lines. Lines that are blank or hold only
                                // semicolons, such as ";;;", are dropped before the header is
                                // skipped.
                                var lines = content.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Where(line => !string.IsNullOrWhiteSpace(line) && line.Trim(';').Length > 0).ToArray();

                                // A fresh token source is created for each import, and its token
                                // is checked inside each row's task.
                                _cancellationTokenSource = new CancellationTokenSource();
                                var token = _cancellationTokenSource.Token;

                                // Starts at 1 to skip the first remaining line, which is taken as
                                // the header. A file with only a header runs no iterations and
                                // reports 0 successes and 0 failures.
                                for (int i = 1; i < lines.Length; i++)
                                {
                                    // The IDs reset for each row, so a non-numeric first field
                                    // leaves conditionID at 0.
                                    var assetConditionID = 0;
                                    var conditionID = 0;
                                    var row = lines[i].Trim();
                                    // Catches rows the earlier filter kept. For example, " ;; "
                                    // passes that filter because its ends are spaces, but it trims
                                    // here to ";;" and is skipped.
                                    if (row != ";;" && !string.IsNullOrWhiteSpace(row))
                                    {
                                        // The delimiter is chosen per line: a semicolon anywhere
                                        // makes it ';', otherwise ','. There is no quote handling,
                                        // so "5,Good,Works, mostly" yields four fields, of which
                                        // only the first three are read.
                                        var values = lines[i].Split(lines[i].Contains(';') ? ';' : ',');
                                        // Rows with fewer than three fields are skipped without
                                        // calling the data layer, and they are counted as failed
                                        // at the end.
                                        if (values.Length < 3) continue;
                                        // A numeric first field becomes the record's ID, so
                                        // "7;Good;Ok" carries ID 7 to CreateOrUpdateImport without
                                        // a limit check.
                                        if (int.TryParse(values[0], out assetConditionID))
                                        {
                                            conditionID = assetConditionID;
                                        }
                                        else
                                        {
                                            // Checked before each row that has no numeric ID. Once
                                            // it reports true the loop ends, so later rows are not
                                            // imported even if they carry IDs.
                                            bool hasReachedLImit = await _conditionDA.IsLimitReached();
                                            if (hasReachedLImit)
                                            {
                                                // For example, with 100 data lines and 40 imported
                                                // when the limit is hit, this logs total inserted:40
                                                // and failed:60, counting every unprocessed line as
                                                // failed.
                                                var log = new TblLogs()
                                                {
                                                    ModuleID = 12,
                                                    ModuleName = "AssetCondition",
                                                    Error_Level = 1,
                                                    Message = $"Limit reached! total inserted:{ValidRecords:N0}, failed:{lines.Length - 1 - ValidRecords:N0}."
                                                };
                                                await _logger.CreateLog(log);
                                                Toaster.LimitReached();
                                                break;
                                            }
                                        }

                                        // The fields are used exactly as split from the untrimmed
                                        // line, so spaces around them stay in the name and
                                        // description.
                                        var data = new TblAssetCondition
                                        {
                                            AssetConditionID = conditionID,
                                            AssetConditionName = values[1],
                                            Description = values[2]
                                        };

                                        // Each row runs on the thread pool but is awaited before
                                        // the next row starts. Imports therefore happen one at a
                                        // time, in file order, and the counter increments never
                                        // overlap. If the token is already cancelled when Task.Run
                                        // is called, the await throws, and the outer catch sets
                                        // "Unsupported format!".
                                        await Task.Run(async () =>
                                        {
                                            if (token.IsCancellationRequested)
                                            {
                                                return;
                                            }
                                            bool isImported = await _conditionDA.CreateOrUpdateImport(data);
                                            if (isImported)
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
                                // Failures are recomputed from the line count, so skipped, short
                                // and unprocessed rows are included. For example, 10 data lines
                                // with 7 imported report 3 failed, whatever the loop added to
                                // InvalidRecords.
                                InvalidRecords = lines.Length - 1 - ValidRecords;
                                Toaster.ShowToast($"Import finished. Success:{ValidRecords:N0}, Failed: {lines.Length - 1 - ValidRecords:N0}");
                                // Sent after every finished pass, including one stopped by the
                                // limit, so subscribers to ReInitData from ImportCSVVM can reload.
                                MessagingCenter.Send<ImportCSVVM>(this, "ReInitData");
                                ImportStatus = "Transaction Finished!";
                            }
                        }

                        // Returning here keeps the status from being overwritten by "Unsupported
                        // format!" below.
                        return;
                    }

                    ImportStatus = "Unsupported format!";
                }
                else
                {
                    ImportStatus = "Cancelled.";
                }
            }
            catch (Exception ex)
            {
                // Every exception, including a file read error or a cancelled row task, ends the
                // import with the "Unsupported format!" status.
                System.Console.WriteLine(ex.Message);
                ImportStatus = "Unsupported format!";
            }
        }
    }

    public class RegisterVM : Ab_Toaster
    {
        private ITblAssetConditionDA _conditionDA = DependencyService.Get<ITblAssetConditionDA>();

        private TblAssetCondition _currentSelectedData;
        /// <summary>
        /// The field is always null at this point, so each new RegisterVM starts with an empty
        /// TblAssetCondition for the form to bind to.
        /// </summary>
        public RegisterVM()
        {
            if (_currentSelectedData == null)
            {
                _currentSelectedData = new TblAssetCondition();
            }
        }
        public TblAssetCondition CurrentSelectedData
        {
            get => _currentSelectedData;
            set
            {
                _currentSelectedData = value;
                OnPropertyChanged("CurrentSelectedData");
            }
        }

        public ICommand SaveCommand => new Command(SaveRecord);

        /// <summary>
        /// This is async void, so exceptions cannot reach the caller; the try block turns them into
        /// a FailedMsg instead.
        /// </summary>
        public async void SaveRecord()
        {
            try
            {
                // At the limit only new records (ID 0) are refused, and edits of existing ones go
                // through. If CurrentSelectedData is null, the ?. comparison is false, and the
                // name check below then throws, which ends in "Failed to save".
                bool isLimitReached = await _conditionDA.IsLimitReached();
                if (isLimitReached)
                {
                    if (CurrentSelectedData?.AssetConditionID == 0)
                    {
                        Toaster.LimitReached();
                        return;
                    }
                }

                // Only the name is required; an empty description is saved as it is.
                if (!string.IsNullOrEmpty(CurrentSelectedData.AssetConditionName))
                {
                    // The data layer returns both the outcome and the message to show.
                    var (isSuccess, message) = await _conditionDA.CreateOrUpdate(CurrentSelectedData);

                    if (isSuccess)
                    {
                        Toaster.ShowToast(message);

                        // The form data is cleared before listeners are notified and the modal is
                        // closed.
                        ResetStatic();
                        MessagingCenter.Send<RegisterVM>(this, "ReInitData");
                        Toaster.PopModal();
                    }
                    else
                    {
                        // A null failure message still shows a toast, with empty text.
                        Toaster.ShowToast(message ?? "");
                    }
                    return;
                }

                FailedMsg("Please fill required fields!");
            }
            catch (Exception ex)
            {
                FailedMsg("Failed to save: " + ex.Message);
            }
        }

        public void ResetStatic()
        {
            CurrentSelectedData = null;
        }
    }
}
