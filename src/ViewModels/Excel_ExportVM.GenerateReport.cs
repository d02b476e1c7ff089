/*
 * Writes one .xlsx workbook for a list of records and chooses the layout by the exact runtime type
 * of T. Each branch names and registers the first sheet, writes a fixed header row, then writes
 * one row per item, with every cell stored as a string. The assignment and audit branches add a
 * second sheet built from detailData. The file goes to the folder from GetSaveLocation under
 * file_name plus a timestamp and is saved when the document is disposed. The user then sees a
 * toast with a shortened path.
 */
using MelvaRix.Models;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelvaRix.ViewModels
{
    public partial class Excel_ExportVM
    {
        /// <summary>
        /// T picks the branch and also filters data, since each branch keeps only items of its own
        /// type. T1 is never tested, and detailData is read only by the TblAssetAssign and
        /// TblAssetAudit branches. A T that matches no branch leaves the Sheets list empty and
        /// writes no rows.
        /// </summary>
        public void GenerateReport<T, T1>(string file_name, List<T> data, List<T1> detailData)
        {
            
            // A 24-hour stamp in year_month_day_hourminutesecond form. Exports made in different
            // seconds get different names, but two exports with the same file_name within one
            // second produce the same path.
            string dateString = DateTime.Now.ToString("yyyy_MM_dd_HHmmss");
            
            string dirpath = GetSaveLocation();
            
            // For example, file_name "Suppliers" gives "Suppliers_", then the stamp, then ".xlsx",
            // inside dirpath.
            string path = Path.Combine(dirpath, file_name + "_" + dateString + ".xlsx");


            // Disposing the document at the end of the using block saves the package, so the toast
            // below runs only after the file is closed.
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
            {
                // The workbook part and one worksheet part with an empty SheetData are created
                // before the type is known, so every branch writes into this same first sheet.
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                worksheetPart.Worksheet = new Worksheet(new SheetData());

                // The Sheets element is added to the workbook here. The Sheet entry that points at
                // the worksheet part is appended only inside a branch, once it has a name.
                Sheets sheets = document.WorkbookPart.Workbook.AppendChild(new Sheets());
                // GetIdOfPart returns the relationship ID that links this Sheet entry to
                // worksheetPart. SheetId 1 marks the first sheet, and the second sheets below use
                // 2.
                Sheet sheet = new Sheet() { Id = document.WorkbookPart.GetIdOfPart(worksheetPart), SheetId = 1 };
                // A single header Row, filled by whichever branch runs and attached to the first
                // sheet.
                Row header = new Row();

                if (typeof(T) == typeof(TblAsset))
                {
                    // Asset exports use the fixed sheet name AssetList instead of file_name.
                    sheet.Name = "AssetList";
                    sheets.Append(sheet);

                    // This is the SheetData created with the worksheet above; rows appended to it
                    // appear in append order.
                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    // Fifteen header columns. Each data row must supply its cells in the same
                    // order, because the cells carry no cell reference and are placed left to
                    // right.
                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("AssetID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("TrackingID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("AssetName"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Description"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Brand"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Model"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Serial"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("AssetType"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Location"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Branch"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("BranchArea"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Supplier"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Condition"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    // The header is appended first, so it lands in row 1, and every data row
                    // follows below it.
                    sheetData.Append(new OpenXmlElement[] { header });

                    // OfType skips null entries as well as items of any other type.
                    List<TblAsset> myData = data.OfType<TblAsset>().ToList();
                    foreach (var item in myData)
                    {
                        Row row = new Row();
                        // Only TrackingID and AssetName pass through SanitizeForExcel; the other
                        // text columns are written as they are. DC and DU use a 12-hour clock with
                        // an AM/PM designator, which follows the current culture.
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.AssetID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(SanitizeForExcel(item.TrackingID)), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(SanitizeForExcel(item.AssetName)), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.AssetDescription), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Brand), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Model), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.SerialNo), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.AssetTypeName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.LocationName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.BranchName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.BranchAreaName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.SupplierName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.AssetConditionName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        // One Row is appended per item in the order of data, so the sheet order
                        // matches the list order.
                        sheetData.Append(new OpenXmlElement[] { row });
                    }

                }
                else if (typeof(T) == typeof(TblAssetAssign))
                {
                    // Assignment exports get two sheets: Assignees, built from data, and
                    // AssignDetails, built from detailData.
                    sheet.Name = "Assignees";
                    sheets.Append(sheet);

                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("AssetAssignID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("EmployeeNo."), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Remarks"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("AssignDate"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("IsTransactionOpen"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData.Append(new OpenXmlElement[] { header });

                    List<TblAssetAssign> myData = data.OfType<TblAssetAssign>().ToList();
                    foreach (var item in myData)
                    {
                        // IsOpen is written as the text yes or no rather than as a boolean cell.
                        string openOrNo = "no";
                        if (item.IsOpen) openOrNo = "yes";

                        Row row = new Row();
                        // AssignDate is written as a date only (yyyy-MM-dd), while DC and DU keep
                        // the time.
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.AssetAssignID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.EmployeeNo), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Remarks), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.AssignDate.ToString("yyyy-MM-dd")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(openOrNo), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData.Append(new OpenXmlElement[] { row });
                    }


                    // A second worksheet part is added only in this branch and the audit branch;
                    // its Sheet gets SheetId 2 and the fixed name AssignDetails.
                    WorksheetPart worksheetPart2 = workbookPart.AddNewPart<WorksheetPart>();
                    worksheetPart2.Worksheet = new Worksheet(new SheetData());

                    Sheet sheet2 = new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart2), SheetId = 2, Name = "AssignDetails" };
                    // Appended after the first Sheet, so AssignDetails appears as the second tab.
                    sheets.Append(sheet2);

                    // sheetData2 belongs to the new worksheet part, so detail rows never mix with
                    // Assignees rows.
                    SheetData sheetData2 = worksheetPart2.Worksheet.GetFirstChild<SheetData>();

                    // A separate header row is needed because header already has a parent in the
                    // first sheet, and an OpenXmlElement that already has a parent cannot be
                    // appended elsewhere.
                    Row header2 = new Row();
                    header2.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("AssetAssignDetailsID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("AssetAssignID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("AssetID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Remarks"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("IsReturn"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("ReturnDate"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData2.Append(new OpenXmlElement[] { header2 });

                    // Details come only from detailData; an empty detailData still produces the
                    // AssignDetails sheet, holding only its header.
                    List<TblAssetAssignDetails> details = detailData.OfType<TblAssetAssignDetails>().ToList();
                    foreach (var item in details)
                    {
                        string isReturn = "no";
                        if (item.IsReturn) isReturn = "yes";

                        Row row = new Row();
                        // ReturnDate uses ToString() with no format string, so its text follows
                        // the default ToString of its type, unlike the fixed formats used for DC
                        // and DU.
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.AssetAssignDetailsID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.AssetAssignID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.AssetID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Remarks), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(isReturn), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.ReturnDate.ToString()), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData2.Append(new OpenXmlElement[] { row });
                    }

                }
                else if (typeof(T) == typeof(TblAssetAssignDetails))
                {
                    // When T is TblAssetAssignDetails, the export has a single sheet named
                    // Auditors, which carries TrackingID where the AssignDetails sheet carries
                    // AssetID.
                    sheet.Name = "Auditors";
                    sheets.Append(sheet);

                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("AssetAssignDetailsID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("AssetAssignID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("TrackingID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Remarks"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("IsReturn"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("ReturnDate"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData.Append(new OpenXmlElement[] { header });

                    // The filter uses the same type as the branch test, so every
                    // TblAssetAssignDetails item in data is kept.
                    List<TblAssetAssignDetails> myData = data.OfType<TblAssetAssignDetails>().ToList();
                    foreach (var item in myData)
                    {
                        // IsReturn becomes the text yes or no.
                        string isReturn = "no";
                        if (item.IsReturn) isReturn = "yes";

                        Row row = new Row();
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.AssetAssignDetailsID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.AssetAssignID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.TrackingID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Remarks), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(isReturn), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.ReturnDate.ToString()), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData.Append(new OpenXmlElement[] { row });
                    }

                }
                else if (typeof(T) == typeof(TblAssetAudit))
                {
                    // Audit exports name the first sheet Auditors and add a second sheet,
                    // AuditDetails, built from detailData.
                    sheet.Name = "Auditors";
                    sheets.Append(sheet);

                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    // The IsOpen(yes/no) header names the two text values written in that column.
                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("AssetAuditID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Location"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Branch"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("BranchArea"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Remarks"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("IsOpen(yes/no)"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData.Append(new OpenXmlElement[] { header });

                    List<TblAssetAudit> myData = data.OfType<TblAssetAudit>().ToList();
                    foreach (var item in myData)
                    {
                        string openOrNo = "no";
                        if (item.IsOpen) openOrNo = "yes";

                        Row row = new Row();
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.AssetAuditID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.LocationName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.BranchName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.BranchAreaName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Remarks), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(openOrNo), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData.Append(new OpenXmlElement[] { row });
                    }


                    // The same two-sheet setup as the assignment branch, with SheetId 2 and the
                    // name AuditDetails.
                    WorksheetPart worksheetPart2 = workbookPart.AddNewPart<WorksheetPart>();
                    worksheetPart2.Worksheet = new Worksheet(new SheetData());

                    Sheet sheet2 = new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart2), SheetId = 2, Name = "AuditDetails" };
                    sheets.Append(sheet2);

                    SheetData sheetData2 = worksheetPart2.Worksheet.GetFirstChild<SheetData>();

                    Row header2 = new Row();
                    // Six detail columns; Remarks carries the match result set in the loop below.
                    header2.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("AssetAuditDetailsID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("AssetAuditID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("AssetID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Remarks"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData2.Append(new OpenXmlElement[] { header2 });

                    // Only TblAssetAuditDetails items from detailData are written.
                    List<TblAssetAuditDetails> details = detailData.OfType<TblAssetAuditDetails>().ToList();
                    foreach (var item in details)
                    {
                        // Remarks is set on each item before its row is built, so the exported
                        // cell shows the match result instead of the stored remark.
                        item.Remarks = "Matched";
                        // MatchSorter 2, 3 and 4 map to Wrong Location, Wrong Branch and Wrong
                        // Branch Area; any other value, including 0 and 1, keeps Matched. For
                        // example, an item with MatchSorter 3 exports as Wrong Branch.
                        switch (item.MatchSorter)
                        {
                            case 2:
                                item.Remarks = "Wrong Location";
                                break;
                            case 3:
                                item.Remarks = "Wrong Branch";
                                break;
                            case 4:
                                item.Remarks = "Wrong Branch Area";
                                break;
                            default:
                                break;
                        }
                        Row row = new Row();
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.AssetAuditDetailsID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.AssetAuditID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.AssetID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Remarks), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData2.Append(new OpenXmlElement[] { row });
                    }

                }
                else if (typeof(T) == typeof(TblLocation))
                {
                    // From this branch on, the first sheet takes its name from file_name. Excel
                    // rejects sheet names longer than 31 characters or containing any of : \ / ? *
                    // [ ].
                    sheet.Name = file_name;
                    sheets.Append(sheet);

                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    // Six columns; the Branches column holds each item's BranchCount.
                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("LocationID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Location"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Description"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Branches"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData.Append(new OpenXmlElement[] { header });

                    List<TblLocation> myData = data.OfType<TblLocation>().ToList();
                    foreach (var item in myData)
                    {
                        Row row = new Row();
                        // IDs and counts are still written as string-typed cells, so spreadsheets
                        // treat them as text rather than numbers.
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.LocationID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.LocationName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Description), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.BranchCount), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData.Append(new OpenXmlElement[] { row });
                    }

                }
                else if (typeof(T) == typeof(TblBranch))
                {
                    sheet.Name = file_name;
                    sheets.Append(sheet);

                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    // Branch rows give the location name before the branch name, in the same order
                    // as these headers.
                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("BranchID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Location"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Branch"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Description"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("BranchAreas"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData.Append(new OpenXmlElement[] { header });

                    List<TblBranch> myData = data.OfType<TblBranch>().ToList();
                    foreach (var item in myData)
                    {
                        Row row = new Row();
                        // BranchAreaCount fills the BranchAreas column.
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.BranchID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.LocationName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.BranchName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Description), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.BranchAreaCount), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData.Append(new OpenXmlElement[] { row });
                    }

                }
                else if (typeof(T) == typeof(TblBranchArea))
                {
                    sheet.Name = file_name;
                    sheets.Append(sheet);

                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    // Branch area rows show the parent branch name before their own name.
                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("BranchAreaID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Branch"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("BranchArea"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Description"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData.Append(new OpenXmlElement[] { header });

                    List<TblBranchArea> myData = data.OfType<TblBranchArea>().ToList();
                    foreach (var item in myData)
                    {
                        Row row = new Row();
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.BranchAreaID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.BranchName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.BranchAreaName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Description), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData.Append(new OpenXmlElement[] { row });
                    }

                }
                else if (typeof(T) == typeof(TblSupplier))
                {
                    sheet.Name = file_name;
                    sheets.Append(sheet);

                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    // Eleven columns; the contact and address fields follow the company name.
                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("SupplierID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Company."), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("ContactPerson"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("MobileNo"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("PhoneNo."), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Email"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("UnitNo."), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("StreetAddress"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("City"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData.Append(new OpenXmlElement[] { header });

                    List<TblSupplier> myData = data.OfType<TblSupplier>().ToList();
                    foreach (var item in myData)
                    {
                        Row row = new Row();
                        // Supplier text fields, including EmailAddress, are written unchanged,
                        // without SanitizeForExcel.
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.SupplierID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.CompanyName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.ContactPerson), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.MobileNo), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.PhoneNo), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.EmailAddress), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.UnitNo), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.StreetAddress), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.City), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData.Append(new OpenXmlElement[] { row });
                    }

                }
                else if (typeof(T) == typeof(TblAssetType))
                {
                    sheet.Name = file_name;
                    sheets.Append(sheet);

                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    // Asset types and asset conditions share one five-column layout: ID, name,
                    // description, created and updated.
                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("AssetTypeID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("AssetType"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Description"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData.Append(new OpenXmlElement[] { header });

                    List<TblAssetType> myData = data.OfType<TblAssetType>().ToList();
                    foreach (var item in myData)
                    {
                        Row row = new Row();
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.AssetTypeID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.AssetTypeName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Description), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData.Append(new OpenXmlElement[] { row });
                    }

                }
                else if (typeof(T) == typeof(TblAssetCondition))
                {
                    sheet.Name = file_name;
                    sheets.Append(sheet);

                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("AssetConditionID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Condition"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Description"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData.Append(new OpenXmlElement[] { header });

                    // The first three columns (ID, condition, description) follow the order
                    // ImportCSVVM reads from a CSV row, though this export writes .xlsx rather
                    // than CSV.
                    List<TblAssetCondition> myData = data.OfType<TblAssetCondition>().ToList();
                    foreach (var item in myData)
                    {
                        Row row = new Row();
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.AssetConditionID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.AssetConditionName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.Description), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData.Append(new OpenXmlElement[] { row });
                    }

                }
                else if (typeof(T) == typeof(TblPersonnel))
                {
                    sheet.Name = file_name;
                    sheets.Append(sheet);

                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    // Eleven columns; IsInservice receives a yes or no text value set in the loop.
                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("PersonnelID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("EmployeeNo."), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("LastName"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("FirstName"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Phone"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Mobile."), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Email"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("IsInservice"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Location"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Created"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Updated"), DataType = CellValues.String }
                    });

                    sheetData.Append(new OpenXmlElement[] { header });

                    List<TblPersonnel> myData = data.OfType<TblPersonnel>().ToList();
                    foreach (var item in myData)
                    {
                        // The in-service value starts as yes and becomes no only when IsInService
                        // is false.
                        string isIns = "yes";
                        if (!item.IsInService) isIns = "no";

                        Row row = new Row();
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.PersonnelID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.EmployeeNo), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.LastName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.FirstName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.PhoneNo), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.MobileNo), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.EmailAddress), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(isIns), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.LocationName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DU.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String }
                        });
                        sheetData.Append(new OpenXmlElement[] { row });
                    }

                }
                else if (typeof(T) == typeof(TblLogs))
                {
                    sheet.Name = file_name;
                    sheets.Append(sheet);

                    SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                    // Logs have no Updated column; DC is written under its own name, and CreatedBy
                    // holds CreatedByUsername.
                    header.Append(new OpenXmlElement[]
                    {
                        new Cell() { CellValue = new CellValue("LogID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("ModuleID"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("ModuleName"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Error_Level"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("Message."), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("DC"), DataType = CellValues.String },
                        new Cell() { CellValue = new CellValue("CreatedBy"), DataType = CellValues.String }
                    });

                    sheetData.Append(new OpenXmlElement[] { header });

                    List<TblLogs> myData = data.OfType<TblLogs>().ToList();
                    foreach (var item in myData)
                    {
                        // Error_Level 2 prints Error; 1 and every other value print Normal.
                        string err = "Normal";
                        if (item.Error_Level == 2) err = "Error";
                        Row row = new Row();
                        // Message is the only log column passed through SanitizeForExcel. Messages
                        // can embed usernames, as the entries written by TblUserAccountDA do.
                        row.Append(new OpenXmlElement[]
                        {
                            new Cell() { CellValue = new CellValue(item.ID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.ModuleID), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.ModuleName), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(err), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(SanitizeForExcel(item.Message)), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.DC.ToString("yyyy-MM-dd hh:mm:ss tt")), DataType = CellValues.String },
                            new Cell() { CellValue = new CellValue(item.CreatedByUsername), DataType = CellValues.String }
                        });
                        sheetData.Append(new OpenXmlElement[] { row });
                    }

                }
            }

            // Shortens the toast to the part after the marker, so
            // /storage/emulated/0/Exports/Assets.xlsx shows as /Exports/Assets.xlsx. The marker is
            // 19 characters long, so if the path lacks it, IndexOf gives -1 and the display starts
            // at index 18 of the full path.
            string markerToFind = "/storage/emulated/0";
            int displayStart = path.IndexOf(markerToFind) + markerToFind.Length;
            string pathdisplay = path.Substring(displayStart);
            Toaster.ShowToast("File created at: " + pathdisplay);

        }
    }
}
