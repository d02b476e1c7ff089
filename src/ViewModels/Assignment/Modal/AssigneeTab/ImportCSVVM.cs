/*
 * Lets the user pick a file and imports assignee rows from it, only when the extension is .csv.
 * The whole file is read, split into non-blank lines, and the first line is skipped as a header.
 * Each row needs at least five fields (ID, employee number, remarks, date text, open flag) and is
 * saved through CreateOrUpdateImport, one row at a time, while the success and failure counts are
 * tallied. When it finishes, a "ReInitData" message tells the assignee list to reload.
 * ImportStatus also serves as the guard against starting a second import.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MelvaRix.ViewModels.Assignment.Modal.AssigneeTab
{
    public class ImportCSVVM : Ab_Toaster
    {
        ITblAssetAssignDA _assigneeDA = DependencyService.Get<ITblAssetAssignDA>();
        ITblAssetAssignDetailsDA _assignedItemsDA = DependencyService.Get<ITblAssetAssignDetailsDA>();
        List<TblAssetAssign> _assignees = new List<TblAssetAssign>();


        public List<TblAssetAssign> Assignees
        {
            get { return _assignees; }
            set
            {
                _assignees = value;
                OnPropertyChanged("Assignees");
            }
        }

        public ICommand ImportCommand
        {
            get { return new Command(ImportFile); }
        }

        async void ImportFile(object obj)
        {
            try
            {
                // ImportStatus is set to "In Progress" before any awaited work on a file, so a
                // second command while one runs only shows a toast.
                if (ImportStatus == "In Progress")
                {
                    Toaster.ShowToast("Import in progress!");
                    return;
                }

                var result = await FilePicker.PickAsync();
                if (result != null)
                {
                    double FileSize = await GetStreamSizeAsync(result);
                    // The size is shown with two decimals, for example "list.csv (12.35 KB)".
                    FileName = $"{ result.FileName} ({FileSize:0.00} KB)";

                    ImportStatus = "In Progress";
                    // Counters and the collected list are reset so that each import reports only
                    // its own rows.
                    DataDictionary.Clear();
                    Assignees = new List<TblAssetAssign>();
                    ValidRecords = 0;
                    InvalidRecords = 0;

                    // Lower-casing accepts ".CSV" as well; any other extension ends at
                    // "Unsupported format!".
                    string ext = System.IO.Path.GetExtension(result.FileName).ToLowerInvariant();

                    if (ext == ".csv")
                    {
                        var stream = await result.OpenReadAsync();
                        using (var reader = new System.IO.StreamReader(stream))
                        {
                            var data = await reader.ReadToEndAsync();

                            // Splitting on both '\n' and '\r' with RemoveEmptyEntries handles CRLF
                            // files without empty entries, and lines made only of semicolons are
                            // dropped because Trim(';') leaves nothing.
                            var lines = data.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                             .Where(line => !string.IsNullOrWhiteSpace(line) && line.Trim(';').Length > 0).ToArray();

                            // A new token source is created for each import, and each row's
                            // Task.Run checks that token before saving.
                            _cancellationTokenSource = new CancellationTokenSource();
                            CancellationToken token = _cancellationTokenSource.Token;

                            // Index 0 is the header, so lines.Length - 1 is the data-row count
                            // used in every tally below.
                            for (int i = 1; i < lines.Length; i++)
                            {
                                bool isOpen = false;
                                int assigneeID = 0;

                                var row = lines[i].Trim();
                                if (row != ";;" && !string.IsNullOrWhiteSpace(row))
                                {
                                    // The separator is chosen per row: a semicolon if the row has
                                    // one, otherwise a comma. Example: "7,E100,ok,d,yes" gives
                                    // five fields. Fields are not trimmed.
                                    string[] values = lines[i].Split(lines[i].Contains(';') ? ';' : ',');
                                    // Short rows are skipped here without being counted, but the
                                    // recount at the end counts them as failed.
                                    if (values.Length < 5) continue;

                                    // A non-numeric ID leaves assigneeID at 0, and only then is
                                    // the limit checked; when the limit is reached, a warning is
                                    // logged and the remaining rows are not read.
                                    if (int.TryParse(values[0], out var _assigneeID))
                                        assigneeID = _assigneeID;
                                    else if (await _assigneeDA.IsLimitReached())
                                    {
                                        await _logger.CreateLog(new TblLogs
                                        {
                                            ModuleID = (int)ModuleCollection.Assignee,
                                            ModuleName = "Assignee",
                                            Error_Level = (int)LogLevelCollection.Warning,
                                            Message = $"Limit reached! total inserted:{ValidRecords:N0}, failed:{ lines.Length - 1 - ValidRecords:N0}."
                                        });
                                        Toaster.LimitReached();
                                        break;
                                    }

                                    // Case, spaces and '\r' are ignored, so " Yes" and "YES" mark
                                    // the record open; any other value leaves it closed.
                                    if (values[4].ToLower().Replace("\r", "").Replace(" ","") == "yes")
                                        isOpen = true;

                                    TblAssetAssign assign = new TblAssetAssign()
                                    {
                                        AssetAssignID = assigneeID,
                                        EmployeeNo = values[1],
                                        Remarks = values[2],
                                        AssignDateString = values[3],
                                        IsOpen = isOpen,
                                    };
                                    // Each row is awaited before the next one, so saves happen in
                                    // file order and the counters are never incremented
                                    // concurrently.
                                    await Task.Run(async () =>
                                    {
                                        if (token.IsCancellationRequested)
                                            return;

                                        var (success, id) = await _assigneeDA.CreateOrUpdateImport(assign);
                                        if (success)
                                            ++ValidRecords;
                                        else
                                            ++InvalidRecords;

                                    }, token);

                                }
                            }
                            // Failures are recounted as all data rows minus successes. Example: 10
                            // data rows with 7 saved gives 3, which includes short rows and rows
                            // left unread after a limit stop.
                            InvalidRecords = lines.Length - 1 - ValidRecords;
                            Toaster.ShowToast($"Import finished. Success:{ValidRecords:N0}, Failed: {lines.Length - 1 - ValidRecords:N0}");
                            MessagingCenter.Send(this, "ReInitData");
                            ImportStatus = "Transaction Finished!";
                            return;
                        }
                    }
                    ImportStatus = "Unsupported format!";
                }
                else
                    ImportStatus = "Cancelled.";
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                // Any exception, from reading the file or saving, is reported as an unsupported
                // format, which also takes ImportStatus out of "In Progress".
                ImportStatus = "Unsupported format!";
            }
        }
    }
}
