/*
 * Imports location records from a user-picked .csv or .xlsx file into the location data store.
 * ImportFile refuses to start while a run is marked in progress, resets the counters and then
 * either parses CSV lines itself or hands the file to ProcessExcel, which reads exactly two sheets
 * through ReadExcelSheet and GetCellValue. Each row becomes a TblLocation passed to
 * CreateOrUpdateImport one awaited call at a time, and each result feeds ValidRecords or
 * InvalidRecords. A row whose first field is not an integer keeps ID 0 and first checks
 * IsLimitReached, which can stop the import early.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Location.Modal
{
    public class ImportCSVVM : Ab_Toaster
    {
        ITblLocationDA _locationDA = DependencyService.Get<ITblLocationDA>();
        List<TblLocation> _locations = new List<TblLocation>();
        #region Get
        public List<TblLocation> Locations
        {
            get { return _locations; }
            set
            {
                _locations = value;
                OnPropertyChanged("Locations");
            }
        }
        #endregion
        #region Command
        /// <summary>
        /// A new Command is built on every read of the property; ImportFile is async void, so its
        /// exceptions are only observed by its own catch block.
        /// </summary>
        public ICommand ImportCommand => new Command(ImportFile);
        private async void ImportFile(object obj)
        {
            try
            {

                // The status text doubles as the busy flag: while it reads "In Progress", a second
                // tap only shows a toast.
                if (ImportStatus == "In Progress")
                {
                    Toaster.ShowToast("Import in progress!");
                    return;
                }
                // A null result means the picker was dismissed, which ends in the "Cancelled."
                // status.
                var result = await FilePicker.PickAsync(PickOptions.Default);

                if (result != null)
                {
                    var fileSizeKB = await GetStreamSizeAsync(result);
                    // The label shows the name plus the size with two decimals, e.g. "data.csv
                    // (12.50 KB)".
                    FileName = $"{result.FileName} ({fileSizeKB:0.00} KB)";
                    ImportStatus = "In Progress";
                    // State from any previous import is cleared so the counts reflect only this
                    // file.
                    DataDictionary.Clear();
                    Locations = new List<TblLocation>();
                    ValidRecords = 0;
                    InvalidRecords = 0;
                    // The extension is lowercased so ".CSV" and ".XLSX" are matched too.
                    var extension = Path.GetExtension(result.FileName).ToLowerInvariant();
                    if (extension == ".csv")
                    {
                        using (var stream = await result.OpenReadAsync())
                        using (var reader = new StreamReader(stream))
                        {
                            var content = await reader.ReadToEndAsync();

                            // Splitting on both CR and LF with empty entries removed handles
                            // either line ending, and lines made only of semicolons (e.g. ";;;")
                            // are dropped, so lines.Length - 1 is the number of data rows after
                            // the header.
                            var lines = content
                                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                    .Where(line => !string.IsNullOrWhiteSpace(line) && line.Trim(';').Length > 0)
                                    .ToArray();

                            // A fresh token source is created for each import; the token is
                            // checked before each write.
                            _cancellationTokenSource = new CancellationTokenSource();
                            var token = _cancellationTokenSource.Token;

                            for (int i = 1; i < lines.Length; i++) // Skipping header row
                            {
                                int locationID = 0;
                                var line = lines[i];
                                if (line.Trim() != ";;" && !string.IsNullOrWhiteSpace(line.Trim()))
                                {
                                    // The delimiter is chosen per line, semicolon if the line has
                                    // one and comma otherwise, so "5;Depot;North" and
                                    // "5,Depot,North" both give three fields.
                                    var values = lines[i].Split(lines[i].Contains(';') ? ';' : ',');
                                    // Lines with fewer than three fields are skipped without
                                    // touching a counter, so they end up in the failed total
                                    // computed after the loop.
                                    if (values.Length < 3) continue;
                                    int val = 0;
                                    // An integer first field becomes the LocationID; any other
                                    // value leaves it 0, and only those rows check the record
                                    // limit.
                                    if (int.TryParse(values[0], out val))
                                    {
                                        locationID = val;
                                    }
                                    else
                                    {
                                        if (await _locationDA.IsLimitReached())
                                        {
                                            // The logged failed count is all data rows minus those
                                            // saved so far, e.g. 100 rows with 40 saved logs 60
                                            // failed; break leaves the loop, but the summary below
                                            // still runs.
                                            var saveLogs = new TblLogs()
                                            {
                                                ModuleID = (int)ModuleDescription.Location,
                                                ModuleName = nameof(Location),
                                                Error_Level = (int)MessageLevel.Information,
                                                Message = $"Limit reached! total inserted:{ValidRecords:N0}, failed:{(lines.Length - 1) - ValidRecords:N0}."
                                            };
                                            await _logger.CreateLog(saveLogs);
                                            Toaster.LimitReached();
                                            break;
                                        }
                                    }
                                    var data = new TblLocation()
                                    {
                                        LocationID = locationID,
                                        LocationName = values[1],
                                        Description = values[2]
                                    };

                                    // The write runs on a thread-pool task but is awaited, so rows
                                    // are saved one after another in file order; if the token is
                                    // cancelled the write is skipped and neither counter changes.
                                    await Task.Run(async () =>
                                    {
                                        if (token.IsCancellationRequested)
                                        {
                                            return;
                                        }
                                        var success = await _locationDA.CreateOrUpdateImport(data);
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
                            // The failed count is recomputed as data rows minus successes,
                            // replacing the per-row increments, so skipped short lines and rows
                            // never reached after a limit stop are counted as failed.
                            InvalidRecords = (lines.Length - 1) - ValidRecords;
                            Toaster.ShowToast($"Import finished. Success:{ValidRecords:N0}, Failed: {(lines.Length - 1) - ValidRecords:N0}");
                            // Subscribers to "ReInitData" use it as the signal to reload their
                            // location data.
                            MessagingCenter.Send(this, "ReInitData");
                            ImportStatus = "Transaction Finished!";
                        }
                    }
                    else if (extension == ".xlsx")
                    {
                        // The Excel path sets its status inside ProcessExcel and sends no summary
                        // toast or "ReInitData" message.
                        await ProcessExcel(result);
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
                // Any exception from picking, reading or saving lands here and is reported as an
                // unsupported format.
                Console.WriteLine(ex.Message);
                ImportStatus = "Unsupported format!";
            }
        }
        #endregion
        #region Private
        private async Task ProcessExcel(FileResult result)
        {
            try
            {
                using (var originalStream = await result.OpenReadAsync())
                using (var memoryStream = new MemoryStream())
                {
                    // The file is copied into memory so the OpenXml reader gets a seekable stream;
                    // the position is reset to 0 so the package is read from its start.
                    await originalStream.CopyToAsync(memoryStream);
                    memoryStream.Position = 0; // Reset stream position

                    using (var doc = SpreadsheetDocument.Open(memoryStream, false))
                    {
                        var sheets = doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().ToList();

                        // Enforce exactly two sheets
                        if (sheets.Count < 2 || sheets.Count > 2) // Ensure there are exactly two sheets
                        {
                            // Reached for any sheet count other than two, e.g. one or three
                            // sheets, and nothing is imported.
                            ImportStatus = "Excel file must have at least two sheets!";
                            return;
                        }

                        _cancellationTokenSource = new CancellationTokenSource();
                        var token = _cancellationTokenSource.Token;

                        Sheet sheet1 = sheets[0]; // First sheet (index 0)
                        Sheet sheet2 = sheets[1]; // Second sheet (index 1)

                        // The sheets are read in workbook order with the same token and counters;
                        // a limit stop inside the first sheet only returns from that call, so the
                        // second sheet is still read.
                        await ReadExcelSheet(doc, sheet1, token);
                        await ReadExcelSheet(doc, sheet2, token);
                    }

                    // Set once the document is disposed; unlike the CSV path, the failed count is
                    // not recomputed here.
                    ImportStatus = "Transaction Finished!";
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                ImportStatus = "Error processing Excel file!";
            }
        }

        /// <summary>
        /// Imports the data rows of one sheet in order, using the first three cell elements of each
        /// row as ID, name and description, with the same limit and save rules as the CSV path.
        /// </summary>
        private async Task ReadExcelSheet(SpreadsheetDocument doc, Sheet sheet, CancellationToken token)
        {
            // Access worksheet data
            WorksheetPart worksheetPart = (WorksheetPart)doc.WorkbookPart.GetPartById(sheet.Id);
            // Skip(1) drops the first Row element, taken as the header.
            var rows = worksheetPart.Worksheet.Descendants<Row>().Skip(1); // Skipping header

            foreach (var row in rows)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                var cells = row.Elements<Cell>().ToArray();
                int locationID = 0;
                int val = 0;
                // Rows with fewer than three cell elements are ignored and counted nowhere.
                if (cells.Length >= 3)
                {
                    if (int.TryParse(GetCellValue(doc, cells[0]), out val))
                    {
                        locationID = val;
                    }
                    else
                    {
                        // Unlike the CSV path, no log entry is written, and the return ends only
                        // this sheet.
                        if (await _locationDA.IsLimitReached())
                        {
                            Toaster.LimitReached();
                            return;
                        }
                    }

                    var data = new TblLocation()
                    {
                        LocationID = locationID,
                        LocationName = GetCellValue(doc, cells[1]),
                        Description = GetCellValue(doc, cells[2])
                    };

                    // Each save is awaited before the next row, and cancellation skips the write
                    // without counting it.
                    await Task.Run(async () =>
                    {
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }
                        var success = await _locationDA.CreateOrUpdateImport(data);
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
        }

        /// <summary>
        /// Returns a cell's text: empty for a missing cell or value, the shared-string text when
        /// the cell points into the shared string table, otherwise the stored text unchanged.
        /// </summary>
        private string GetCellValue(SpreadsheetDocument doc, Cell cell)
        {
            if (cell == null || cell.CellValue == null)
                return string.Empty;

            string value = cell.CellValue.Text;

            // Check if cell stores a shared string
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
            {
                // For shared strings the stored text is an index into the workbook's table, e.g.
                // "3" returns the text of the fourth item.
                return doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(value)).InnerText;
            }

            // Numbers are returned as stored, so an ID cell holding 12 yields "12" and parses as
            // an integer.
            return value; // Return as-is if it's a number or boolean
        }

        #endregion
    }

}
