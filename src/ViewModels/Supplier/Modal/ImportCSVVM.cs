/*
 * Imports suppliers from a CSV file the user picks. After a guard against a second concurrent run,
 * it reads the whole file, splits it into lines, skips the header row, and sends each row with at
 * least nine columns to ITblSupplierDA.CreateOrUpdateImport one at a time. The inherited progress
 * members ImportStatus, FileName, ValidRecords and InvalidRecords are reset at the start and
 * updated per row. When the loop ends it sends ReInitData so IndexVM reloads the list.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Supplier.Modal
{
    public class ImportCSVVM : Ab_Toaster
    {
        public ImportCSVVM()
        {
        }
        readonly ITblSupplierDA _supplierDA = DependencyService.Get<ITblSupplierDA>();

        List<TblSupplier> _suppliers = new List<TblSupplier>();
        public List<TblSupplier> Suppliers
        {
            get { return _suppliers; }
            set { _suppliers = value; OnPropertyChanged(nameof(Suppliers)); }
        }
        public ICommand ImportCommand => new Xamarin.Forms.Command(ImportFile);

        private async void ImportFile(object obj)
        {
            try
            {
                // ImportStatus doubles as the busy flag. It becomes In Progress only after a file
                // is picked, and it changes again when the import finishes or throws.
                if (ImportStatus == "In Progress")
                {
                    Utilities.Toaster.ShowToast("Import in progress!");
                    return;
                }
                var result = await FilePicker.PickAsync(new PickOptions());
                if (result != null)
                {
                    double size = await GetStreamSizeAsync(result);
                    FileName = $"{result.FileName} ({size:0.00} KB)";
                    ImportStatus = "In Progress";
                    DataDictionary.Clear();
                    Suppliers = new List<TblSupplier>();
                    ValidRecords = 0;
                    InvalidRecords = 0;
                    var extension = Path.GetExtension(result.FileName).ToLowerInvariant();
                    if (extension == ".csv")
                    {
                        using (var stream = await result.OpenReadAsync())
                        using (var reader = new StreamReader(stream))
                        {
                            string fileContent = await reader.ReadToEndAsync();

                            // Read all lines
                            var lines = fileContent
                            .Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                            .Where(line => !string.IsNullOrWhiteSpace(line) && line.Trim(';').Length > 0)
                            .ToArray();
                            // A fresh token source is created for each import. Each row task
                            // checks the token and returns without counting if cancellation was
                            // requested.
                            _cancellationTokenSource = new CancellationTokenSource();
                            CancellationToken token = _cancellationTokenSource.Token;
                            // The loop starts at 1 to skip the header row.
                            for (int i = 1; i < lines.Length; i++)
                            {
                                int parsedSupplierID = 0;
                                int supplierID = 0;
                                var line = lines[i].Trim();
                                if (line != ";;" && !string.IsNullOrWhiteSpace(line))
                                {
                                    // The delimiter is chosen per line: a semicolon if the line
                                    // contains one, otherwise a comma. Rows with fewer than 9
                                    // fields are skipped without calling the service.
                                    var values = lines[i].Split(lines[i].Contains(';') ? ';' : ',');
                                    if (values.Length < 9) continue;
                                    // A numeric first column keeps that ID for
                                    // CreateOrUpdateImport, while a non-numeric one leaves the ID
                                    // at 0. Only those ID-0 rows are checked against the supplier
                                    // limit. When the limit is reached, a warning log is written
                                    // and the loop stops, leaving later rows unprocessed.
                                    if (int.TryParse(values[0], out parsedSupplierID))
                                    {
                                        supplierID = parsedSupplierID;
                                    }
                                    else
                                    {
                                        var isLimitReached = await _supplierDA.IsLimitReached();
                                        if (isLimitReached)
                                        {
                                            var log = new TblLogs()
                                            {
                                                ModuleID = (int)eLog.modules.Supplier,
                                                ModuleName = eLog.modules.Supplier.ToString(),
                                                Error_Level = (int)eLog.levels.Warning,
                                                Message = $"Limit reached! total inserted:{ValidRecords:N0}, failed:{(lines.Length - 1) - ValidRecords:N0}."
                                            };
                                            await _logger.CreateLog(log);
                                            Utilities.Toaster.LimitReached("");
                                            break;
                                        }
                                    }
                                    TblSupplier data = new TblSupplier
                                    {
                                        SupplierID = supplierID,
                                        CompanyName = values[1],
                                        ContactPerson = values[2],
                                        MobileNo = values[3],
                                        PhoneNo = values[4],
                                        EmailAddress = values[5],
                                        UnitNo = values[6],
                                        StreetAddress = values[7],
                                        City = values[8]
                                    };
                                    // Each row is awaited before the next one starts, so rows are
                                    // written in file order and the counters are never updated
                                    // concurrently.
                                    await Task.Run(async () =>
                                    {
                                        if (token.IsCancellationRequested)
                                            return;
                                        var success = await _supplierDA.CreateOrUpdateImport(data);
                                        if (success)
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

                            // Failures are recomputed from the line count, so skipped short rows
                            // and rows after a limit stop also count as failed. Example: a header
                            // plus 10 rows with 7 successes gives Failed 3.
                            InvalidRecords = (lines.Length - 1) - ValidRecords;
                            Utilities.Toaster.ShowToast($"Import finished. Success:{ValidRecords:N0}, Failed: { (lines.Length - 1) - ValidRecords:N0}");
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
                // Any exception, including a read failure, is reported as an unsupported format.
                System.Console.WriteLine(ex.Message);
                ImportStatus = "Unsupported format!";
            }
        }
    }
}
