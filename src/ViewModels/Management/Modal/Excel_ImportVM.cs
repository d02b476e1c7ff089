/*
 * Imports asset-transfer data from a user-picked .xlsx workbook, read with the Open XML SDK and
 * saved through the assignment and assignment-detail data-access services. ImportFile starts
 * ImportAssignments for module 4, which picks the file, resets the counters and hands the file to
 * ProcessExcel. ProcessExcel loads the file into memory and reads the first sheet of parent rows,
 * then the second sheet of detail rows, through ReadExcelSheet. The parent ID returned while
 * saving sheet-one rows is kept in static ParentID, and detail rows depend on it, so the sheets
 * must be read in that order. AlertMsg logs the final counts.
 */
using MelvaRix.Abstract;
using MelvaRix.Interface.DA;
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using OpenXmlPackaging = DocumentFormat.OpenXml.Packaging;

namespace MelvaRix.ViewModels.Management.Modal
{
    public class Excel_ImportVM : Ab_Toaster
    {

        /// <summary>
        /// Both services are resolved once per instance: _assigneeDA saves parent rows from the
        /// first sheet and _assignedItemsDA saves detail rows from the second.
        /// </summary>
        readonly ITblAssetAssignDA _assigneeDA = DependencyService.Get<ITblAssetAssignDA>();
        readonly ITblAssetAssignDetailsDA _assignedItemsDA = DependencyService.Get<ITblAssetAssignDetailsDA>();

        private List<TblAssetAssign> _assignees = new List<TblAssetAssign>();

        /// <summary>
        /// Replaced with a fresh empty list at the start of each import.
        /// </summary>
        public List<TblAssetAssign> Assignees
        {
            get { return _assignees; }
            set { _assignees = value; OnPropertyChanged("Assignees"); }
        }


        private bool _showTransactionType;
        public bool ShowTransactionType
        {
            get { return _showTransactionType; }
            set
            {
                _showTransactionType = value;
                OnPropertyChanged("ShowTransactionType");
            }
        }


        private bool _isSingle;
        public bool IsSingle
        {
            get { return _isSingle; }
            set
            {
                _isSingle = value;
                OnPropertyChanged("IsSingle");
                // Recomputed from both flags on every change, so it is true while at least one
                // type is set; for example, IsSingle true and IsMultiple false gives true, and
                // clearing IsSingle then gives false.
                IsTransactionTypeSelected = _isSingle || _isMultiple;
            }
        }

        private bool _isMultiple;
        public bool IsMultiple
        {
            get { return _isMultiple; }
            set
            {
                _isMultiple = value;
                OnPropertyChanged("IsMultiple");
                IsTransactionTypeSelected = _isSingle || _isMultiple;
            }
        }

        /// <summary>
        /// Kept in step by the IsSingle and IsMultiple setters, so a value set directly is
        /// overwritten by the next change to either flag.
        /// </summary>
        private bool _isTransactionTypeSelected;
        public bool IsTransactionTypeSelected
        {
            get { return _isTransactionTypeSelected; }
            set
            {
                _isTransactionTypeSelected = value;
                OnPropertyChanged("IsTransactionTypeSelected");
            }
        }


        /// <summary>
        /// These backing fields are static, so their values are shared by every Excel_ImportVM
        /// instance and persist between imports; parentID holds the ID returned by the latest
        /// parent-row save.
        /// </summary>
        private static int oldparentID;
        private static int parentID;

        public int OldParentID
        {
            get { return oldparentID; }
            set
            {
                oldparentID = value;
                OnPropertyChanged("OldParentID");
            }
        }

        public int ParentID
        {
            get { return parentID; }
            set
            {
                parentID = value;
                OnPropertyChanged("ParentID");
            }
        }

        /// <summary>
        /// The getter builds a new Command on every access, each bound to ImportFile.
        /// </summary>
        public ICommand ImportCommand => new Command(ImportFile);


        /// <summary>
        /// Dispatches on the inherited ModuleID; only module 4 starts an import, and modules 1, 2,
        /// 3 and 5 fall through without doing anything.
        /// </summary>
        void ImportFile()
        {
            switch (ModuleID)
            {
                case 1: //assignment
                case 2: //pullout
                case 3: //repair
                    break;
                case 4: //transfer
                    ImportAssignments();
                    break;
                case 5: //product attributes 
                    break;
            }
        }

        private async void ImportAssignments()
        {
            try
            {
                // The status string doubles as a re-entry guard, because it is set to "In
                // Progress" before any processing starts.
                if (ImportStatus == "In Progress")
                {
                    Toaster.ShowToast("Import in progress!");
                    return;
                }
                // PickAsync yields null when the user dismisses the picker, which leads to the
                // "Cancelled." status below.
                FileResult result = await FilePicker.PickAsync(PickOptions.Default);

                if (result != null)
                {
                    double fileSizeInKB = await GetStreamSizeAsync(result);

                    // Builds the display label with two decimals, for example "data.xlsx (12.35
                    // KB)".
                    FileName = $"{result.FileName} ({fileSizeInKB:0.00} KB)";

                    ImportStatus = "In Progress";

                    //DEV NOTE: RESETTING COLLECTIONS TO ENSURE ALWAYS New Collection
                    Ab_Toaster.DataDictionary.Clear();
                    // The shared dictionary and the parent-row counters are reset here so that the
                    // counts of a new import start at zero.
                    Assignees = new List<TblAssetAssign>();
                    ValidRecords = 0;
                    InvalidRecords = 0;

                    // The extension is lowercased so ".XLSX" also passes; any other extension,
                    // such as .xls or .csv, only sets the status.
                    string fileExtension = Path.GetExtension(result.FileName).ToLowerInvariant();

                    // Check the file extension
                    if (fileExtension == ".xlsx")
                    {
                        // File is an Excel file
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
                // Any exception from picking, sizing or processing the file ends here with the
                // same status text.
                Console.WriteLine(ex.Message);
                ImportStatus = $"Unsupported format!";
            }
        }




        private async Task ProcessExcel(FileResult result)
        {
            try
            {
                // The picked stream is copied into a MemoryStream and rewound to position 0, so
                // the package reader opens an in-memory copy from its first byte.
                using var originalStream = await result.OpenReadAsync();
                using var memoryStream = new MemoryStream();
                {
                    await originalStream.CopyToAsync(memoryStream);
                    memoryStream.Position = 0;

                    using var doc = SpreadsheetDocument.Open(memoryStream, false);
                    var workbookPart = doc.WorkbookPart;
                    // A package without a workbook part is reported and processing stops before
                    // any row is read.
                    if (workbookPart == null)
                    {
                        ImportStatus = "The file is empty or not a valid Excel file!";
                        return;
                    }

                    // Sheets are listed in workbook order; if the list is empty, sheets[0] throws
                    // and the catch block below sets the error status.
                    var sheets = workbookPart.Workbook.Sheets.Elements<Sheet>().ToList();

                    // A fresh cancellation source is created per file, and its token is passed to
                    // both sheet reads, where it is checked before each row.
                    _cancellationTokenSource = new CancellationTokenSource();
                    var token = _cancellationTokenSource.Token;


                    var assigneeSheet = sheets[0];


                    if (ModuleID == 2 || ModuleID == 4)
                    {
                        // Modules 2 and 4 require exactly two sheets, and the details sheet is
                        // read only after the parent sheet so that ParentID is already set when
                        // detail rows need it.
                        if (sheets.Count < 2 || sheets.Count > 2)
                        {
                            ImportStatus = "The file must have at least two sheets! Please use the template for the selected module.";
                            return;
                        }

                        var detailsSheet = sheets[1];
                        await ReadExcelSheet(doc, assigneeSheet, token);
                        await ReadExcelSheet(doc, detailsSheet, token);


                        ImportStatus = "Transaction Finished!";
                        AlertMsg();
                    }
                    else
                    {
                        // ReadExcelSheet acts only when ModuleID is 4, so this single-sheet read
                        // saves nothing for other modules.
                        await ReadExcelSheet(doc, assigneeSheet, token);
                    }

                }
                ImportStatus = "Transaction Finished!";
                AlertMsg();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                // The exception text is appended so the status shows the underlying parse or
                // access error.
                ImportStatus = "Invalid file. Please use the correct template. Additional error: " + ex.Message;
            }

        }





        private async Task ReadExcelSheet(SpreadsheetDocument doc, Sheet sheet, CancellationToken token)
        {
            var workbookpart = doc.WorkbookPart;
            // The sheet's relationship Id locates its worksheet part within the workbook.
            var worksheetpart = (OpenXmlPackaging.WorksheetPart)workbookpart.GetPartById(sheet.Id);


            // Counts parent rows attempted on this sheet; it is local, so it restarts at zero on
            // every call.
            int transaction_limit_per_type = 0;


            // Skip(1) drops the header row, and rows in which no cell holds a value are dropped
            // too, so blank lines in the middle of the data are ignored.
            var rows = worksheetpart.Worksheet.Descendants<Row>().
                            Skip(1).
                            Where(rows => rows.Elements<Cell>().Any(c => c.CellValue != null))
                            .ToList();


            int totalRows = rows.Count();

            Console.WriteLine($"SheetID:{sheet.SheetId} Total rows: {totalRows}");


            foreach (var row in rows)
            {
                // Cancellation stops the loop between rows, and rows saved before that point stay
                // saved.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var cells = row.Elements<Cell>().ToArray();

                // Only cell elements present in the XML are counted, and the file may omit empty
                // cells, so a row with values only in columns A and B is skipped without being
                // counted.
                if (cells.Length >= 3)
                {
                    bool isOpen, isReturn;
                    isOpen = isReturn = false;
                    int primaryID = 0;
                    int assetID = 0;
                    int old_parentID = 0;


                    switch (ModuleID)
                    {
                        case 4://TRANSFER

                            // Sheets are told apart by their SheetId attribute, not by list
                            // position: the sheet with SheetId 1 is read as parent rows and every
                            // other sheet is read as detail rows.
                            if (sheet.SheetId == 1)//Sheet 1 with Assignee Info
                            {
                                // In single mode only the first parent row is saved; for example,
                                // with three parent rows, the second and third are skipped before
                                // the limit check and count as neither valid nor invalid.
                                if (IsSingle && transaction_limit_per_type > 0)//if transaction type is single, still allow inserting of child. but ignore to insert parent. 
                                {
                                    continue; //do nothing
                                }

                                // The limit is checked before each parent row; when it is reached,
                                // the counts so far are logged, a toast is shown and this sheet
                                // stops, but ProcessExcel still goes on to read the next sheet.
                                bool IsLimitReached = await _assigneeDA.IsLimitReached();

                                if (IsLimitReached)
                                {
                                    var _logsimportassign = new TblLogs()
                                    {
                                        ModuleID = ModuleID,
                                        ModuleName = "Assignment Import - Assignee",
                                        Error_Level = (int)LogsType.Error,
                                        Message = $"Limit reached! inserted:{ValidRecords:N0}, failed:{InvalidRecords:N0}."
                                    };
                                    await _logger.CreateLog(_logsimportassign);

                                    Toaster.LimitReached(string.Empty);
                                    return;
                                }


                                // An empty or non-numeric column A leaves the ID at 0, and that 0
                                // is passed to the service as the AssetAssignID.
                                if (int.TryParse(GetCellValue(doc, row, "A"), out int ID))
                                {
                                    primaryID = ID;
                                }

                                // The text is lowercased and stripped of carriage returns and
                                // spaces, so "Yes", " YES" or "yes\r" all set the flag, and any
                                // other text leaves it false.
                                if (GetCellValue(doc, row, "E").ToLower().Replace("\r", "").Replace(" ", "") == "yes")
                                {
                                    isOpen = true;
                                }

                                var data = new TblAssetAssign()
                                {
                                    AssetAssignID = primaryID,
                                    EmployeeNo = GetCellValue(doc, row, "B"),
                                    Remarks = GetCellValue(doc, row, "C"),
                                    AssignDateString = GetCellValue(doc, row, "D"),
                                    IsOpen = isOpen,
                                };


                                // The save runs on the thread pool but is awaited, so rows are
                                // still saved one at a time and the counters are updated in
                                // sequence.
                                await Task.Run(async () =>
                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    var result = await _assigneeDA.CreateOrUpdateImport(data);
                                    bool isSuccess = result.Item1;

                                    // ParentID is overwritten by every parent save, successful or
                                    // not, so it holds the ID returned for the last parent row
                                    // attempted.
                                    ParentID = result.Item2;

                                    if (isSuccess)
                                    {
                                        ValidRecords++;
                                    }
                                    else
                                    {
                                        InvalidRecords++;
                                    }
                                }, token);


                                // The counter is incremented after every attempted save regardless
                                // of the outcome, which is what blocks later parent rows in single
                                // mode.
                                transaction_limit_per_type++;
                            }
                            else //Sheet 2 with Assignee details
                            {

                                // Detail sheet columns: A is the detail ID, B the parent ID, C the
                                // asset ID, D the remarks, E the returned flag and F the return
                                // date.
                                if (int.TryParse(GetCellValue(doc, row, "A"), out int ID)) //assign detail id
                                {
                                    primaryID = ID;
                                }

                                if (int.TryParse(GetCellValue(doc, row, "B"), out int AssignID)) //assignee id
                                {
                                    old_parentID = AssignID;
                                }

                                if (int.TryParse(GetCellValue(doc, row, "C"), out int AssetID))
                                {
                                    assetID = AssetID;
                                }


                                if (GetCellValue(doc, row, "E").ToLower().Replace("\r", "").Replace(" ", "") == "yes")
                                {
                                    isReturn = true;
                                }

                                if (IsSingle)
                                {
                                    // In single mode an existing detail must name the saved
                                    // parent. For example, with parentID 10, a row with A=5 and
                                    // B=12 is logged and rejected, while a row with A=0 and B=12
                                    // is accepted and attached to 10.
                                    if (primaryID > 0 && old_parentID != parentID)
                                    {
                                        InvalidRecordDetails++;
                                        var _logsimportassigndetails = new TblLogs()
                                        {
                                            ModuleID = ModuleID,
                                            ModuleName = "Assignment Import - Details",
                                            Error_Level = (int)LogsType.Error,
                                            Message = $"Invalid AssetAssignID. Multiple AssetAssignIDs are not supported for the selected transaction type."
                                        };
                                        await _logger.CreateLog(_logsimportassigndetails);

                                        continue;
                                    }
                                }
                                else if (old_parentID == 0)
                                {
                                    InvalidRecordDetails++;
                                    var _logsimportassigndetails = new TblLogs()
                                    {
                                        ModuleID = ModuleID,
                                        ModuleName = "Assignment Import - Details",
                                        Error_Level = (int)LogsType.Error,
                                        Message = $"Invalid AssetAssignID. AssetAssignID cannot be empty."
                                    };
                                    await _logger.CreateLog(_logsimportassigndetails);

                                    continue;
                                }

                                // The limit is checked for the same parent ID that the detail row
                                // will be stored under.
                                bool IsLimitReached = await _assignedItemsDA.IsLimitReached(IsSingle ? ParentID : old_parentID);

                                // Reaching the detail limit logs the event, shows a toast and
                                // stops reading the rest of this sheet.
                                if (IsLimitReached)
                                {
                                    var _logsimportassigndetails = new TblLogs()
                                    {
                                        ModuleID = ModuleID,
                                        ModuleName = "Assignment Import - Details",
                                        Error_Level = (int)LogsType.Error,
                                        Message = $"Limit reached! inserted:{ValidRecords:N0}, failed:{InvalidRecords:N0}."
                                    };
                                    await _logger.CreateLog(_logsimportassigndetails);

                                    Toaster.LimitReached(string.Empty);
                                    return;
                                }

                                Console.WriteLine("ASSETID ====== :" + GetCellValue(doc, row, "C"));
                                Console.WriteLine("RETURNDATE ====== :" + GetCellValue(doc, row, "F"));
                                // The parent ID comes from ParentID in single mode and from column
                                // B otherwise; the return date is passed on as the formatted text
                                // returned by GetCellValue.
                                var assignedItem = new TblAssetAssignDetails()
                                {
                                    AssetAssignDetailsID = primaryID,
                                    AssetAssignID = IsSingle ? ParentID : old_parentID,
                                    AssetID = assetID,
                                    Remarks = GetCellValue(doc, row, "D"),
                                    IsReturn = isReturn,
                                    ReturnDateString = GetCellValue(doc, row, "F"),
                                };


                                // This follows the same awaited thread-pool pattern as the parent
                                // save, and the result updates the detail counters.
                                await Task.Run(async () =>
                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    bool result = await _assignedItemsDA.CreateOrUpdateImport(assignedItem);

                                    if (result)
                                    {
                                        ValidRecordDetails++;
                                    }
                                    else
                                    {
                                        InvalidRecordDetails++;
                                    }
                                }, token);
                            }
                            break;

                    }
                }
            }
        }





        /// <summary>
        /// Finds the first cell whose reference starts with the given column letters. Shared
        /// strings are resolved, numbers with a date format become yyyy-MM-dd, whole numbers lose
        /// their decimal part, and all other values are returned as raw text.
        /// </summary>
        private string GetCellValue(SpreadsheetDocument doc, Row row, string columnName)
        {
            var worksheetPart = doc.WorkbookPart.WorksheetParts.First();
            var cells = row.Elements<Cell>();
            var cell = cells.FirstOrDefault(c => c.CellReference != null && c.CellReference.Value.StartsWith(columnName));


            // Missing or valueless cells yield an empty string, so callers can lowercase or
            // TryParse the result without null checks.
            if (cell == null || cell.CellValue == null)
            {
                return string.Empty;
            }

            string value = cell.CellValue.Text;

            // For shared strings the stored value is an index into the shared string table; for
            // example, "3" returns the InnerText of the fourth item.
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
            {
                var sharedStringTablePart = doc.WorkbookPart.SharedStringTablePart;
                if (sharedStringTablePart != null)
                {
                    // If the workbook has no shared string table, control falls through and the
                    // raw index text is returned.
                    return sharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(value)).InnerText;
                }
            }
            else
            {
                if (double.TryParse(value, out double numberValue))
                {
                    // Check if the cell has a specific date format
                    if (cell.StyleIndex != null)
                    {
                        var stylesPart = doc.WorkbookPart.WorkbookStylesPart;
                        if (stylesPart != null)
                        {
                            // StyleIndex is a position in the stylesheet's CellFormats list, and
                            // that format's NumberFormatId determines whether the number is
                            // treated as a date.
                            var cellFormat = stylesPart.Stylesheet.CellFormats.Elements<CellFormat>().ElementAt((int)cell.StyleIndex.Value);
                            // In SpreadsheetML, built-in number format IDs 14 through 22 are date
                            // and time formats; the serial number is converted from an OLE
                            // Automation date, and any time part is dropped by the output format.
                            if (cellFormat.NumberFormatId.Value >= 14 && cellFormat.NumberFormatId.Value <= 22) // Common date formats
                            {
                                return DateTime.FromOADate(numberValue).ToString("yyyy-MM-dd");
                            }
                        }
                    }

                    // If it's an integer, return the integer part only
                    if (numberValue % 1 == 0)
                    {
                        return ((int)numberValue).ToString();
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Being async void, this method is not awaited by its callers; it writes one log entry
        /// with all four counters and then shows the finishing toast.
        /// </summary>
        private async void AlertMsg()
        {
            var _logsimport = new TblLogs()
            {
                ModuleID = ModuleID,
                ModuleName = "Assignments Import",
                Error_Level = (int)LogsType.Error,
                Message = $"Import finished. Assignee imported :{ValidRecords:N0}, Assignee import failed(s):{InvalidRecords:N0}. " +
                $"Details imported :{ValidRecordDetails:N0}, Details import failed(s):{InvalidRecordDetails:N0}"
            };
            await _logger.CreateLog(_logsimport);

            Toaster.ShowToast("Import finished. Check logs for more info.");
        }

    }
}
