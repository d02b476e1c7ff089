/*
 * Imports personnel records from a user-picked CSV file and tracks progress through ImportStatus
 * and the record counters. ImportFile resets all import state, then splits the text into lines. It
 * skips the header row and maps each remaining row to a TblPersonnel, which is saved one row at a
 * time through the personnel data access service. Rows without a numeric ID are new records and
 * are subject to the personnel limit. When that limit is hit the import stops early and writes a
 * log entry. At the end it shows a summary and sends "ReInitData" so other views can reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MelvaRix.Abstract;
using MelvaRix.Utilities;
using MelvaRix.Models.Tables;
using MelvaRix.DatabaseHelper;
using MelvaRix.Interface.DA;
using MelvaRix.Models;

using Xamarin.Forms;
using Xamarin.Essentials;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Threading;

namespace MelvaRix.ViewModels.Personnel.Modal
{
    public class ImportCSVVM : Ab_Toaster
    {
        #region Local Variable
        private ITblPersonnelDA _personnelDA = DependencyService.Get<ITblPersonnelDA>();
        private List<TblPersonnel> _employees = new List<TblPersonnel>();
        #endregion
        #region Page Variable
        public List<TblPersonnel> Employees
        {
            get
            {
                return _employees;
            }
            set
            {
                _employees = value;
                OnPropertyChanged(nameof(Employees));
            }
        }
        #endregion

        #region Buttons
        public ICommand ImportCommand => new Command(ImportFile);
        #endregion

        #region Default Methods
        async void ImportFile(object obj)
        {
            try
            {
                // This string check keeps a second import from starting while one is still
                // running.
                if (ImportStatus == "In Progress")
                {
                    Toaster.ShowToast("Import in progress!");
                    return;
                }

                var result = await FilePicker.PickAsync(PickOptions.Default);
                if (result != null)
                {
                    double sizeInKb = await GetStreamSizeAsync(result);
                    FileName = $"{result.FileName} ({sizeInKb:0.00} KB)";
                    ImportStatus = "In Progress";
                    // Results from any earlier import are cleared before this file is read.
                    DataDictionary.Clear();
                    Employees = new List<TblPersonnel>();
                    InvalidDatas = new List<ImportDataModel>();
                    ValidRecords = 0;
                    InvalidRecords = 0;
                    string extension = System.IO.Path.GetExtension(result.FileName).ToLowerInvariant();
                    if (extension == ".csv")
                    {
                        using (var stream = await result.OpenReadAsync())
                        using (var reader = new StreamReader(stream))
                        {
                            string datas = await reader.ReadToEndAsync();
                            // Splitting on both '\r' and '\n' with RemoveEmptyEntries handles
                            // either line-ending style. Lines made only of semicolons, such as
                            // ";;;", are dropped here as well.
                            string[] lines = datas.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Where(line => !string.IsNullOrWhiteSpace(line) && line.Trim(';').Length > 0).ToArray();

                            _cancellationTokenSource = new CancellationTokenSource();
                            var token = _cancellationTokenSource.Token;
                            // Starting at 1 skips the header row.
                            for (int i = 1; i < lines.Length; i++)
                            {
                                var personnelID = 0;
                                int personnelIntID = 0;
                                var checker = lines[i].Trim();
                                if (checker != ";;" && !string.IsNullOrWhiteSpace(checker))
                                {
                                    // The separator is chosen per line: semicolon if the line has
                                    // one, otherwise comma. For example,
                                    // "5;E01;Doe;Jane;111;222;j@x;yes;Main" gives 9 columns and
                                    // uses the semicolon.
                                    var columns = lines[i].Split(lines[i].Contains(';') ? ';' : ',');
                                    // Rows with fewer than 9 columns are skipped without a save,
                                    // so they end up counted as failed in the final totals.
                                    if (columns.Length < 9) continue;
                                    // A numeric first column becomes PersonnelID. Any other value
                                    // leaves the ID at 0, so the row is handled as a new record.
                                    if (int.TryParse(columns[0], out personnelIntID))
                                    {
                                        personnelID = personnelIntID;
                                    }
                                    else
                                    {
                                        // Only rows without a numeric ID check the limit, so
                                        // updates to existing IDs continue after the limit is
                                        // reached.
                                        bool limitReached = await _personnelDA.IsLimitReached();
                                        if (limitReached)
                                        {
                                            var errLog = new TblLogs()
                                            {
                                                ModuleID = (int)ModuleList.Personnel,
                                                ModuleName = ModuleList.Personnel.ToString(),
                                                Error_Level = (int)LogLevel.Error,
                                                Message = $"Limit reached! total inserted:{ValidRecords:N0}, failed:{lines.Length - 1 - ValidRecords:N0}."
                                            };
                                            await _logger.CreateLog(errLog);
                                            Toaster.LimitReached();
                                            break;
                                        }
                                    }

                                    bool isInservice = false;
                                    // Only "yes", in any letter case, marks the person as in
                                    // service; every other value means false.
                                    if (columns[7].ToLower() == "yes")
                                    {
                                        isInservice = true;
                                    }

                                    var employee = new TblPersonnel()
                                    {
                                        PersonnelID = personnelID,
                                        LocationName = columns[8],
                                        EmployeeNo = columns[1],
                                        LastName = columns[2],
                                        FirstName = columns[3],
                                        PhoneNo = columns[4],
                                        MobileNo = columns[5],
                                        EmailAddress = columns[6],
                                        IsInService = isInservice
                                    };

                                    // The task is awaited inside the loop, so rows are saved
                                    // strictly one after another.
                                    await Task.Run(async () =>
                                    {
                                        if (token.IsCancellationRequested) { return; }
                                        bool isSaved = await _personnelDA.CreateOrUpdateImport(employee);
                                        if (isSaved)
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

                            // The failed count is recomputed from the line total: non-header lines
                            // minus saved rows. Skipped rows and rows left unread after a limit
                            // break are therefore counted as failed. For example, 11 lines with 7
                            // saved gives 3 failed.
                            InvalidRecords = lines.Length - 1 - ValidRecords;
                            Toaster.ShowToast($"Import finished. Success:{ValidRecords:N0}, Failed: {lines.Length - 1 - ValidRecords:N0}");
                            MessagingCenter.Send(this, "ReInitData");
                            ImportStatus = "Transaction Finished!";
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
                // Any exception during picking, reading or saving is reported to the user as
                // "Unsupported format!".
                Console.WriteLine(ex.Message);
                ImportStatus = "Unsupported format!";
            }
        }
        #endregion
    }
}
