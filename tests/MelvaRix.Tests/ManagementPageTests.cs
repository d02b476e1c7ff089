// Management (import, export, logs, reset) and the Logs page, run from the Management tile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using MelvaRix.Models.Tables;
using SQLite;
using Xunit;

namespace MelvaRix.Tests
{
    /// <summary>
    /// Each test logs in through the Host, can seed the database directly, then drives the
    /// Management screen with text commands and checks the printed screen, toasts, exported
    /// workbooks or imported rows.
    /// </summary>
    public class ManagementPageTests
    {
        /// <summary>
        /// The seed callback runs on a connection that is disposed before the tile is tapped, so
        /// its rows are written before the page first reads them; a null callback seeds nothing and
        /// the caller owns and disposes the returned host.
        /// </summary>
        private static HostDriver Management(Action<SQLiteConnection> data = null)
        {
            var host = HostDriver.LoggedIn();
            using (var db = new SQLiteConnection(host.Database))
            {
                data?.Invoke(db);
            }
            host.Do("tap Management", "=== Management");
            return host;
        }

        /// <summary>The sheets of the newest export whose name starts with <paramref name="prefix"/>: name, then rows of cell texts.</summary>
        private static Dictionary<string, List<string[]>> Exported(HostDriver host, string prefix)
        {
            // Only names of the form prefix_*.xlsx match, so "Location" does not pick up another
            // module's file, and the newest by write time wins when a test exports the same module
            // twice; Last throws if no file matches.
            var file = new DirectoryInfo(Path.Combine(host.Home, "Documents", "files", "Documents")).GetFiles(prefix + "_*.xlsx").OrderBy(f => f.LastWriteTimeUtc).Last();
            using var doc = SpreadsheetDocument.Open(file.FullName, false);
            var book = doc.WorkbookPart;
            // Cells are taken in element order with their CellValue text, with no lookup of cell
            // references or a shared-string table, so a row missing a cell element shifts every
            // later column left and an empty cell reads as null.
            return book.Workbook.Sheets.Elements<Sheet>().ToDictionary(s => s.Name.Value, s => ((WorksheetPart)book.GetPartById(s.Id)).Worksheet
                .Descendants<Row>().Select(r => r.Elements<Cell>().Select(c => c.CellValue?.Text).ToArray()).ToList());
        }

        /// <summary>Writes an .xlsx as a spreadsheet program does (cells with their references), one sheet per table.</summary>
        private static string Xlsx(HostDriver host, params string[][][] sheets)
        {
            // Every call writes the same path, so a later file replaces the one an earlier call in
            // the test made.
            var path = Path.Combine(host.Home, "import.xlsx");
            // The package is saved when this using ends as the method returns, so the path given
            // back names a finished file.
            using var doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
            var book = doc.AddWorkbookPart();
            book.Workbook = new Workbook();
            var list = book.Workbook.AppendChild(new Sheets());
            for (int i = 0; i < sheets.Length; i++)
            {
                var data = new SheetData();
                var part = book.AddNewPart<WorksheetPart>();
                part.Worksheet = new Worksheet(data);
                // Sheets are named Sheet1, Sheet2 and so on in argument order, which is the order
                // the importer meets them: assignees first, then their items.
                list.Append(new Sheet { Id = book.GetIdOfPart(part), SheetId = (uint)i + 1, Name = "Sheet" + (i + 1) });
                for (int r = 0; r < sheets[i].Length; r++)
                {
                    // The reference is the column letter from 'A' plus the cell index and a
                    // one-based row, e.g. cell 2 of the first row is "C1"; this reaches only
                    // column Z, and every value, dates and flags included, is stored as a string.
                    data.Append(new Row(sheets[i][r].Select((v, c) => new Cell { CellReference = $"{(char)('A' + c)}{r + 1}", CellValue = new CellValue(v), DataType = CellValues.String })));
                }
            }
            return path;
        }

        /// <summary>
        /// Header rows for an assignment import; in data rows an empty id cell means a new record
        /// and a filled one names an existing record.
        /// </summary>
        private static readonly string[] Assignees = { "AssetAssignID", "EmployeeNo.", "Remarks", "AssignDate", "IsTransactionOpen" };
        private static readonly string[] Items = { "AssetAssignDetailsID", "AssetAssignID", "AssetID", "Remarks", "IsReturn", "ReturnDate" };

        /// <summary>
        /// The two assets get ids 1 and 2, which later rows use as AssetID; the first TrackingID
        /// looks like a spreadsheet formula so the export's handling of it can be checked.
        /// </summary>
        private static void Assets(SQLiteConnection db)
        {
            db.Insert(new TblAsset { TrackingID = "=1+1", AssetName = "Laptop", LocationID = 1, BranchID = 1, AssetTypeID = 1 });
            db.Insert(new TblAsset { TrackingID = "T-2", AssetName = "Printer", LocationID = 1, BranchID = 1, AssetTypeID = 1 });
        }

        [Fact]
        public void Export_WritesEachModulesRecordsWithTheReportColumns()
        {
            using var host = Management(db =>
            {
                Assets(db);
                db.Insert(new TblLocation { LocationName = "Cebu", Description = "Visayas" });
            });
            // Export with no module picked is refused before any file is written.
            host.Do("tap Export", "Toast: No module selected!");
            // Each tuple is the picker item, the first header cell, and the expected data rows:
            // Location's 2 is the seeded "Manila - Location" record plus Cebu, Asset List's 2 are
            // the two inserted assets.
            var modules = new[]
            {
                ("Asset List", "AssetID", 2), ("Location", "LocationID", 2), ("Branch", "BranchID", 1), ("Branch Area", "BranchAreaID", 1),
                ("Personnel", "PersonnelID", 1), ("Supplier", "SupplierID", 1), ("Asset Type", "AssetTypeID", 1), ("Asset Condition", "AssetConditionID", 1)
            };
            foreach (var (item, firstColumn, rows) in modules)
            {
                host.Do($"pick Picker1 {item}");
                host.Do("tap Export", "Toast: File created at");
                // File prefix and sheet name are the item text without spaces, e.g. "Asset List"
                // gives "AssetList"; the count is one header row plus the data rows.
                var sheet = Exported(host, item.Replace(" ", ""))[item.Replace(" ", "")];
                Assert.Equal((firstColumn, rows + 1), (sheet[0][0], sheet.Count));
            }
            var assets = Exported(host, "AssetList")["AssetList"];
            // Row 1 is the first asset and columns 1 and 2 are TrackingID and AssetName; the
            // formula-like "=1+1" comes out with a leading apostrophe.
            Assert.Equal(new[] { "'=1+1", "Laptop" }, assets[1][1..3]);
            // Row 2 is Cebu because row 1 holds the seeded location.
            Assert.Equal(new[] { "Cebu", "Visayas" }, Exported(host, "Location")["Location"][2][1..3]);
        }

        [Fact]
        public void ExportAssignmentsAndAudits_WritesOnlyTheRecordIdTyped()
        {
            // Assignment 2 belongs to personnel 2 (E-2), is closed, and has one returned and one
            // open item; only audit 2 is closed and its only detail has MatchSorter 3.
            using var host = Management(db =>
            {
                Assets(db);
                db.Insert(new TblPersonnel { EmployeeNo = "E-2", LocationID = 1, FirstName = "Ana", LastName = "Cruz" });
                db.Insert(new TblAssetAssign { PersonnelID = 1, Remarks = "first", AssignDate = new DateTime(2024, 5, 1) });
                db.Insert(new TblAssetAssign { PersonnelID = 2, Remarks = "second", AssignDate = new DateTime(2024, 6, 2), IsOpen = false });
                db.Insert(new TblAssetAssignDetails { AssetAssignID = 1, AssetID = 1 });
                db.Insert(new TblAssetAssignDetails { AssetAssignID = 2, AssetID = 1, IsReturn = true });
                db.Insert(new TblAssetAssignDetails { AssetAssignID = 2, AssetID = 2 });
                db.Insert(new TblAssetAudit { LocationID = 1, BranchID = 1, Remarks = "audit one", IsOpen = true });
                db.Insert(new TblAssetAudit { LocationID = 1, BranchID = 1, Remarks = "audit two" });
                db.Insert(new TblAssetAuditDetails { AssetAuditID = 2, AssetID = 2, MatchSorter = 3 });
                db.Insert(new TblAssetAuditDetails { AssetAuditID = 1, AssetID = 1, MatchSorter = 1 });
            });
            host.Do("pick Picker1 Assignments");
            // The typed record id limits the export to assignment 2 and its details.
            host.Do("type RecordIDEntry 2");
            host.Do("tap Export", "Toast: File created at");
            var assign = Exported(host, "Assignments");
            // The single data row shows the employee number for the PersonnelID, the date as
            // yyyy-MM-dd and the closed flag as "no".
            Assert.Equal(new[] { "2", "E-2", "second", "2024-06-02", "no" }, assign["Assignees"].Single(r => r[0] != "AssetAssignID")[..5]);
            // Columns 2 and 4 follow the Items header: AssetID and IsReturn, so asset 1 is
            // returned and asset 2 is not.
            Assert.Equal(new[] { "1:yes", "2:no" }, assign["AssignDetails"].Skip(1).Select(r => $"{r[2]}:{r[4]}").ToArray());
            // Column 1 is the AssetAssignID, so the detail row of assignment 1 was left out.
            Assert.All(assign["AssignDetails"].Skip(1), r => Assert.Equal("2", r[1]));

            host.Do("pick Picker1 Audits");
            // RecordIDEntry still holds 2 from the assignment export, so this exports audit 2.
            host.Do("tap Export", "Toast: File created at");
            var audit = Exported(host, "Audits");
            // Location and branch are written as their names rather than their ids.
            Assert.Equal(new[] { "2", "Manila - Location", "Tagify Default - Branch" }, audit["Auditors"].Skip(1).Single()[..3]);
            // Columns 1 to 3 are the audit id, the asset id and the text for MatchSorter 3, which
            // shows as "Wrong Branch".
            Assert.Equal(new[] { "2", "2", "Wrong Branch" }, audit["AuditDetails"].Skip(1).Single()[1..4]);

            host.Do("type RecordIDEntry 9");
            // With no audit 9 the export stops with a toast.
            host.Do("tap Export", "Toast: No record found!");
        }

        [Fact]
        public void Import_OpensEachModulesImportPage()
        {
            using var host = Management();
            host.Do("tap Import", "Toast: No module selected!");
            // Every listed module opens the ImportCSV page and back returns to Management; Audits
            // alone is refused below.
            foreach (var item in new[] { "Asset List", "Assignee", "Assignments", "Auditor", "Location", "Branch", "Branch Area", "Personnel", "Supplier", "Asset Type", "Asset Condition" })
            {
                host.Do($"pick Picker1 {item}");
                host.Do("tap Import", "(ImportCSV)");
                host.Do("back", "=== Management");
            }
            host.Do("pick Picker1 Audits");
            host.Do("tap Import", "Toast: Import unavailable!");
        }

        [Fact]
        public void ImportAssignments_ReadsTheAssigneesThenTheirItems()
        {
            using var host = Management(db =>
            {
                Assets(db);
                // E-2 becomes personnel 2 next to the seeded personnel 1, whose employee number
                // the file gives as Default-001.
                db.Insert(new TblPersonnel { EmployeeNo = "E-2", LocationID = 1 });
            });
            host.Do("pick Picker1 Assignments");
            host.Do("tap Import", "=== Import Assignments (ImportCSV)");
            // Until Single or Multiple is chosen the Import button is shown disabled.
            host.Do("tap Import", "Disabled Import");
            host.Do("tap Multiple", "radio RbtMultiple: on");
            // Each item row names its assignee's AssetAssignID (1 and 2: the ids the two new assignees get).
            var file = Xlsx(host, new[] { Assignees, new[] { "", "Default-001", "desk set", "2024-05-01", "yes" }, new[] { "", "E-2", "second", "2024-05-02", "yes" } },
                new[] { Items, new[] { "", "1", "1", "laptop", "no", "" }, new[] { "", "1", "2", "printer", "no", "" }, new[] { "", "2", "1", "spare", "no", "" }, new[] { "", "", "2", "no parent", "no", "" } });
            host.Do("tap Import", "File picker");
            // Three item rows carry an assignee id and count as valid; the last has an empty
            // AssetAssignID and is the one invalid detail.
            Assert.Contains("Valid details: 3", host.Do("answer " + file, "Invalid details: 1"));
            using var db = new SQLiteConnection(host.Database);
            var assign = db.Table<TblAssetAssign>().First(a => a.PersonnelID == 1);
            // The "yes" in IsTransactionOpen is read as an open assignment and the date text as 1
            // May 2024.
            Assert.Equal((1, "desk set", new DateTime(2024, 5, 1), true), (assign.PersonnelID, assign.Remarks, assign.AssignDate, assign.IsOpen));
            Assert.Equal(new[] { "1:laptop", "2:printer" }, db.Table<TblAssetAssignDetails>().Where(d => d.AssetAssignID == assign.AssetAssignID).ToList().Select(d => $"{d.AssetID}:{d.Remarks}").ToArray());
            // The "spare" row named assignee 2, so it is attached to the second new assignment.
            Assert.Equal("spare", db.Table<TblAssetAssignDetails>().Single(d => d.AssetAssignID != assign.AssetAssignID).Remarks);
        }

        [Fact]
        public void ImportAssignments_SingleTakesTheFirstAssigneeAndAOneSheetFileIsRefused()
        {
            using var host = Management(db =>
            {
                Assets(db);
                db.Insert(new TblPersonnel { EmployeeNo = "E-2", LocationID = 1 });
            });
            host.Do("pick Picker1 Assignments");
            host.Do("tap Import", "=== Import Assignments (ImportCSV)");
            host.Do("tap Single", "radio RbtSingle: on");
            var file = Xlsx(host, new[] { Assignees, new[] { "", "Default-001", "one", "2024-05-01", "yes" } });
            host.Do("tap Import", "File picker");
            // A workbook with only the assignees sheet is refused before anything is saved.
            host.Do("answer " + file, "The file must have at least two sheets!");
            // In Single mode only the first assignee row is saved, and the item row, though its
            // AssetAssignID is empty, is attached to it.
            file = Xlsx(host, new[] { Assignees, new[] { "", "Default-001", "one", "2024-05-01", "yes" }, new[] { "", "E-2", "two", "2024-05-02", "yes" } },
                new[] { Items, new[] { "", "", "1", "laptop", "no", "" } });
            host.Do("tap Import", "File picker");
            host.Do("answer " + file, "Toast: Import finished");
            using var db = new SQLiteConnection(host.Database);
            // Single throws if the second assignee row was saved too.
            var assign = db.Table<TblAssetAssign>().Single();
            Assert.Equal("one", assign.Remarks);
            Assert.Equal(assign.AssetAssignID, db.Table<TblAssetAssignDetails>().Single().AssetAssignID);
            // An item row with its own id and the assignee's id updates that item.
            file = Xlsx(host, new[] { Assignees, new[] { "1", "Default-001", "one", "2024-05-01", "yes" } }, new[] { Items, new[] { "1", "1", "2", "printer", "no", "" } });
            host.Do("tap Import", "File picker");
            host.Do("answer " + file, "Toast: Import finished");
            // Single shows the existing detail was changed from asset 1 to asset 2 and no new row
            // was added.
            Assert.Equal("2:printer", db.Table<TblAssetAssignDetails>().ToList().Select(d => $"{d.AssetID}:{d.Remarks}").Single());
        }

        [Fact]
        public void Logs_ListsTheModulesLinesByPageExportsAndClearsThem()
        {
            using var host = Management(db =>
            {
                for (int i = 1; i <= 12; i++)
                {
                    db.Execute("INSERT INTO TblLogs (ModuleID, ModuleName, Message, Error_Level, DC, CreatedByID) VALUES (6, 'Location', ?, ?, ?, 1)", i == 12 ? "=m12" : "m" + i, i % 2 + 1, DateTime.Now.Ticks);
                }
                // One Branch line is added so that listing, export and clearing can be shown to
                // keep to the picked module.
                db.Execute("INSERT INTO TblLogs (ModuleID, ModuleName, Message, Error_Level, DC, CreatedByID) VALUES (7, 'Branch', 'b1', 1, ?, 1)", DateTime.Now.Ticks);
            });
            // Viewing logs needs a module from Picker2.
            host.Do("tap View logs", "Toast: No module selected!");
            host.Do("pick Picker2 Location");
            // The first page holds ten rows, rows 0 to 9, with "=m12" on it and m1 on the second
            // page.
            var page = host.Do("tap View logs", "row 9:");
            Assert.Contains("label: Total: 12", page);
            // The creator is shown by name rather than CreatedByID, and the level as its raw
            // number.
            Assert.Contains("| Location | =m12 | tester | Level: 1", page);
            Assert.DoesNotContain("b1", page);
            host.Do("tap >", "| m1 |");
            host.Do("tap >", "Toast: Last page reached!");
            host.Do("pick PickerPageNumber 0", "| m3 |");
            host.Do("tap <", "Toast: First page reached!");
            // Size index 1 fits all twelve lines on one page, so row 11 appears.
            host.Do("pick PickerPageSize 1", "row 11:");

            host.Do("tap Export", "Toast: File created at");
            var rows = Exported(host, "Location")["Location"];
            Assert.Equal(new[] { "LogID", "ModuleID", "ModuleName", "Error_Level", "Message." }, rows[0][..5]);
            Assert.Equal(12, rows.Count - 1);
            // Lines are found by LogID, since the Location lines were inserted first and got ids 1
            // to 12; level 1 is written as "Normal", and the formula-like message gets an
            // apostrophe.
            Assert.Equal(new[] { "6", "Location", "Normal", "'=m12", }, rows.Single(r => r[0] == "12")[1..5]);
            // Level 2 is written as "Error".
            Assert.Equal("Error", rows.Single(r => r[0] == "1")[3]);

            host.Do("tap Clear", "Alert: Notice");
            // Answering No leaves the logs and returns to the ready page.
            host.Do("answer No", "--- ready");
            host.Do("tap Clear", "Alert: Notice");
            host.Do("answer Yes", "Toast: Finished! deleted:12.");
            host.WaitFor("=== Management");
            using var db = new SQLiteConnection(host.Database);
            // Only the Branch line is left, so Clear deleted just the picked module's lines.
            Assert.Equal("b1", db.ExecuteScalar<string>("SELECT group_concat(Message) FROM TblLogs WHERE ModuleID IN (6, 7)"));
        }

        [Fact]
        public void Reset_EmptiesTheTableSeedsItAgainAndEndsInTheChosenModulesExport()
        {
            // Location gets Cebu beside its seeded record, and one assignment is stored.
            using var host = Management(db =>
            {
                db.Insert(new TblLocation { LocationName = "Cebu" });
                db.Insert(new TblAssetAssign { PersonnelID = 1, AssignDate = DateTime.Today });
            });
            host.Do("pick Picker3 Location");
            // This tap has a Picker3 table but no Picker1 module and ends with the no-module
            // toast.
            host.Do("tap BtnReset", "Toast: No module selected!");
            host.Do("pick Picker1 Assignments");
            host.Do("pick Picker3 Assignment - Assignees");
            // With Assignments in Picker1 the reset runs without the reset error and ends in that
            // module's export, which finds no record in the emptied table.
            Assert.DoesNotContain("Database reset error", host.Do("tap BtnReset", "Toast: No record found!"));
            using var db = new SQLiteConnection(host.Database);
            Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM TblAssetAssign"));
            // After the two taps Location holds only its seeded record; Cebu is gone.
            Assert.Equal("Manila - Location", db.ExecuteScalar<string>("SELECT group_concat(LocationName) FROM TblLocation"));
        }
    }
}
