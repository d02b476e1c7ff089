// Assignments, run through the Host from the start as a user runs them: assignees (new, edit, list, finish,
// delete, import) and their items (assign by hand, replace, return, assign with the reader and the camera).
using System.Linq;
using MelvaRix.Models.Tables;
using SQLite;
using Xunit;

namespace MelvaRix.Tests
{
    public class AssignmentPageTests
    {
        /// <summary>Two people (E-01, E-02), assets MR001..MR004, and an open assignment for each named person.</summary>
        private static HostDriver Seeded(params string[] assignees)
        {
            // The personnel and assets go straight into the database file the host uses, with no
            // UI steps, so each test can start on pages that already hold data.
            var host = HostDriver.LoggedIn();
            using var db = new SQLiteConnection(host.Database);
            db.Insert(new TblPersonnel { LocationID = 1, EmployeeNo = "E-01", LastName = "Cruz", FirstName = "Ana" });
            db.Insert(new TblPersonnel { LocationID = 1, EmployeeNo = "E-02", LastName = "Reyes", FirstName = "Ben" });
            foreach (var id in new[] { "MR001", "MR002", "MR003", "MR004" })
            {
                db.Insert(new TblAsset { TrackingID = id, AssetName = "Asset " + id, AssetTypeID = 1, LocationID = 1, BranchID = 1 });
            }
            // Each open assignment looks up its PersonnelID by employee number rather than
            // assuming an ID, and assignments get IDs in the order named, so Seeded("E-01",
            // "E-02") makes E-01's assignment ID 1.
            foreach (var no in assignees)
            {
                db.Insert(new TblAssetAssign { PersonnelID = db.ExecuteScalar<int>("SELECT PersonnelID FROM TblPersonnel WHERE EmployeeNo = ?", no), Remarks = "R " + no });
            }
            return host;
        }

        /// <summary>Opens the Assignment tile, picks the only assignee and shows its items.</summary>
        private static void Items(HostDriver host, string total = "Total: 0")
        {
            host.Do("tap Assignment", "row 0: off");
            host.Do("row AssigneeList 0", "(selected): on");
            // total is the Assigned Items text the caller expects; the default fits an assignee
            // with no items, and a caller can pass a row text instead to wait for a listed item.
            host.Do("tab Assigned Items", total);
        }

        /// <summary>
        /// assign is an AssetAssignID and asset an AssetID, both row IDs rather than employee or
        /// tracking numbers, so AddDetail(host, 1, 1) gives MR001 to the first seeded assignment.
        /// </summary>
        private static void AddDetail(HostDriver host, int assign, int asset)
        {
            using var db = new SQLiteConnection(host.Database);
            db.Insert(new TblAssetAssignDetails { AssetAssignID = assign, AssetID = asset });
        }

        [Fact]
        public void Assignee_NewForAPickedPersonWithADateThenEdit()
        {
            using var host = Seeded();
            host.Do("tap Assignment", "Total: 0");
            // Edit with nothing selected only raises a toast and opens no form.
            host.Do("tap Edit", "Toast: No item selected");
            host.Do("tap New", "=== Assignee (");
            // Saving before a person is picked is refused, so an assignee always has a
            // PersonnelID.
            host.Do("tap BtnSave", "Toast: Invalid Personnel!");
            host.Do("tap PersonnelEntry", "row 2:");
            host.Do("row PersonnelList 1", "entry PersonnelEntry: \"Cruz, Ana -- Location: Manila - Location\"");
            host.Do("tap AssignDateEntry", "date AssignDatePicker");
            // The entry echoes the picked date as "2026 - 01 - 05", while the saved row and the
            // edit form show "2026-01-05".
            host.Do("pick AssignDatePicker 2026-01-05", "entry AssignDateEntry: \"2026 - 01 - 05\"");
            host.Do("type RemarksEntry first");
            host.Do("tap BtnSave", "row 0: off | E-01 | Cruz | Ana | Manila - Location | 2026-01-05 | first");
            host.Do("tap New", "=== Assignee (");
            host.Do("tap PersonnelEntry", "row 1:");
            host.Do("row PersonnelList 0", "E-02");
            // The new E-02 assignee takes row 0 and pushes E-01 to row 1, so the list runs newest
            // first and row 1 is the first one saved.
            host.Do("tap BtnSave", "row 1: off | E-01");
            host.Do("row AssigneeList 1", "(selected): on");
            // On edit the assign date is shown but disabled, so only the remarks change.
            host.Do("tap Edit", "entry AssignDateEntry: \"2026-01-05\" (disabled)");
            host.Do("type RemarksEntry edited");
            host.Do("tap BtnSave", "row 1: off | E-01 | Cruz | Ana | Manila - Location | 2026-01-05 | edited");
        }

        [Fact]
        public void Assignee_NewIsRefusedAtTheLimit()
        {
            using var host = Seeded();
            // Ten closed assignments (IsOpen 0) go in; the open list still reads Total: 0, yet New
            // is refused, so the limit counts closed assignees too, and the count check confirms
            // no eleventh row was written.
            PersonnelSupplierPageTests.Sql(host, "INSERT INTO TblAssetAssign (PersonnelID, Remarks, AssignDate, IsOpen, DC) SELECT 1, printf('R-%02d', i), 0, 0, ? FROM n", 10);
            host.Do("tap Assignment", "Total: 0");
            host.Do("tap New", "=== Assignee (");
            host.Do("tap PersonnelEntry", "row 1:");
            host.Do("row PersonnelList 0", "E-02");
            host.Do("tap BtnSave", "Alert: Limit Notice");
            Assert.Equal(10, PersonnelSupplierPageTests.Scalar<int>(host, "SELECT COUNT(*) FROM TblAssetAssign"));
        }

        [Fact]
        public void Assignees_PageSearchAndShowClosed()
        {
            using var host = Seeded();
            // With i from 1 to 12, the flag i < 12 leaves eleven open rows (Total: 11) and closes
            // only R-12; 2 + i % 2 sends odd and even i to two personnel IDs, so searching cruz
            // keeps one parity: R-02, R-04, R-06, R-08 and R-10, five rows, with the closed R-12
            // on the same person.
            PersonnelSupplierPageTests.Sql(host, "INSERT INTO TblAssetAssign (PersonnelID, Remarks, AssignDate, IsOpen, DC) SELECT 2 + i % 2, printf('R-%02d', i), 0, i < 12, ? FROM n", 12);
            host.Do("tap Assignment", "Total: 11");
            // Eleven open rows at ten to a page leave R-01 alone on page two, which shows the list
            // runs newest first; another tap only reports the last page.
            host.Do("tap >", "row 0: off | E-02 | Reyes | Ben | Manila - Location | 0001-01-01 | R-01");
            host.Do("tap >", "Toast: Last page reached!");
            host.Send("type SearchBx cruz");
            // The filtered screen that reaches Total: 5 must hold no Reyes row.
            Assert.DoesNotContain("Reyes", PersonnelSupplierPageTests.Screen(host, "Total: 5\n"));
            // OpenSwitch off lists closed assignees instead of open ones, here only R-12.
            host.Do("check OpenSwitch off", "row 0: off | E-01 | Cruz | Ana | Manila - Location | 0001-01-01 | R-12");
            host.WaitFor("Total: 1\n");
        }

        [Fact]
        public void Assignee_FinishClosesItAndReturnsItsItems()
        {
            // The item line for asset 1 hangs on assignment 1, E-01's, which sits in row 1 because
            // the list runs newest first.
            using var host = Seeded("E-01", "E-02");
            AddDetail(host, 1, 1);
            host.Do("tap Assignment", "row 1: off");
            host.Do("row AssigneeList 1", "(selected): on | E-01");
            host.Do("tap Edit", "=== Assignee (");
            host.Do("tap Finish", "Alert: Finish Transaction");
            // After the confirmation the assignment leaves the open list (Total drops to 1), shows
            // among the closed ones, and its item line is marked IsReturn = 1.
            host.Do("answer Yes", "Total: 1\n");
            host.Do("check OpenSwitch off", "row 0: off | E-01");
            Assert.Equal(1, PersonnelSupplierPageTests.Scalar<int>(host, "SELECT IsReturn FROM TblAssetAssignDetails"));
        }

        [Fact]
        public void Assignees_DeleteTheSelectedButNotOnesWithItems()
        {
            using var host = Seeded("E-01", "E-02");
            AddDetail(host, 1, 1);
            host.Do("tap Assignment", "row 1: off");
            host.Do("tap Delete", "Toast: No item(s) selected!");
            host.Do("row AssigneeList 0", "(selected): on");
            host.Do("row AssigneeList 1", "(selected): on");
            // The confirmation counts the selected rows; each deletion is tried on its own, so
            // assignee 1, which still has an item, is refused with its own toast while E-02 is
            // removed, giving Success: 1, failed: 1.
            host.Do("tap Delete", "Alert: Confirm Delete | Are you sure you want to delete selected 2 item(s)?");
            host.Send("answer Yes");
            host.WaitFor("Toast: Assignee ID 1 cannot be deleted. Asset(s) are still assigned.");
            host.WaitFor("Toast: Finished! Success: 1, failed: 1");
            Assert.DoesNotContain("E-02", PersonnelSupplierPageTests.Screen(host, "Total: 1\n"));
        }

        [Fact]
        public void Assignees_ImportCsv()
        {
            using var host = Seeded("E-02");
            // Five data rows: the new E-01 row and the update of ID 1 (AssetAssignID filled in)
            // are the two successes; the row missing its date and flag columns, the unknown
            // employee E-99 and the unparsable date "someday" are the three failures.
            var csv = PersonnelSupplierPageTests.Csv("AssetAssignID;EmployeeNo;Remarks;AssignDate;IsOpen",
                ";E-01;imported, new;2026-02-03;yes", ";E-02;short", ";E-99;nobody;2026-02-03;yes", ";E-01;bad;someday;yes", "1;E-02;updated;2026-02-03;yes");
            host.Do("tap Assignment", "row 0: off");
            host.Do("tap Import", "=== Import Assignees (");
            host.Do("tap Import", "File picker");
            host.Do("answer " + csv, "Toast: Import finished. Success:2, Failed: 3");
            // The imported E-01 row is newest and takes row 0, pushing the updated E-02 row to row
            // 1.
            host.Do("back", "row 1: off | E-02 | Reyes | Ben | Manila - Location | 0001-01-01 | updated");
            Assert.Contains("row 0: off | E-01 | Cruz | Ana | Manila - Location | 2026-02-03 | imported, new", host.Output);
        }

        [Fact]
        public void Items_AssignByHandThenReplace()
        {
            using var host = Seeded("E-01");
            host.Do("tap Assignment", "row 0: off");
            // Both the tab and the Assign button refuse to work until an assignee is picked.
            host.Do("tab Assigned Items", "Toast: No assignee selected!");
            host.Do("tap Assign", "Toast: No assignee selected!");
            host.Do("tab Assignees", "row 0: off");
            host.Do("row AssigneeList 0", "(selected): on");
            host.Do("tab Assigned Items", "label: E-01");
            // The pick list shows all four seeded assets, MR004 in row 3; saving with nothing
            // picked is refused.
            host.Do("tap Assign", "row 3: off | MR004");
            host.Do("tap Save", "Toast: No item(s) selected.");
            host.Do("row AssetList 0", "(selected): on");
            host.Do("row AssetList 2", "(selected): on");
            // Rows 0 and 2 assign MR001 and MR003; the item list runs newest first, so MR001 lands
            // in row 1, with quantity 1 and not returned.
            host.Do("tap Save", "row 1: off | MR001 | Asset MR001 | Manila - Location | Qty: 1 | Returned: False");
            host.WaitFor("Total: 2");
            host.Do("row AssigneeDetailsList 1", "(selected): on");
            // Replace works on item row 1, MR001; picking MR004 in row 1 of the replace list swaps
            // it out, so the check below finds asset IDs 3 and 4 and no 1.
            host.Do("tap Replace", "row 1: off | MR004");
            host.Do("tap Save", "Toast: No item(s) selected.");
            host.Do("row AssetList 1", "(selected): on");
            host.Do("tap Save", "Toast: Success!");
            host.WaitFor("row 1: off | MR004 | Asset MR004");
            using var db = new SQLiteConnection(host.Database);
            Assert.Equal(new[] { 3, 4 }, db.QueryScalars<int>("SELECT AssetID FROM TblAssetAssignDetails ORDER BY AssetID"));
        }

        [Fact]
        public void Items_AssignByHandSearchFromALaterPageShowsItsFirstPage()
        {
            using var host = Seeded("E-01");
            // printf('MR%03d', i + 4) yields MR005 to MR011, eleven assets in all; ten fit a page,
            // so MR010 ends page one and MR011 opens page two.
            PersonnelSupplierPageTests.Sql(host, "INSERT INTO TblAsset (TrackingID, AssetName, AssetTypeID, LocationID, BranchID, DC) SELECT printf('MR%03d', i + 4), 'Asset', 1, 1, 1, ? FROM n", 7);
            Items(host);
            host.Do("tap Assign", "row 9: off | MR010");
            host.Do("tap >", "row 0: off | MR011");
            // A search typed on page two shows page one of its results, starting again at MR001.
            host.Do("type SearchBx mr", "row 0: off | MR001");
        }

        [Fact]
        public void Items_AssignByHandStopsAtTheLimit()
        {
            using var host = Seeded("E-01");
            // Ten item lines already count against the limit even though all are marked returned
            // (IsReturn 1), and the Assigned Items total shows all ten.
            PersonnelSupplierPageTests.Sql(host, "INSERT INTO TblAssetAssignDetails (AssetAssignID, AssetID, Remarks, IsReturn, Quantity, DC) SELECT 1, 100 + i, '', 1, 1, ? FROM n", 10);
            Items(host, "Total: 10");
            host.Do("tap Assign", "row 3: off | MR004");
            host.Do("row AssetList 0", "(selected): on");
            // The eleventh item is refused with a limit alert and nothing is written.
            host.Do("tap Save", "Alert: Limit Notice");
            Assert.Equal(10, PersonnelSupplierPageTests.Scalar<int>(host, "SELECT COUNT(*) FROM TblAssetAssignDetails"));
        }

        [Fact]
        public void Items_ReturnOneWithADateAndRemarks()
        {
            using var host = Seeded("E-01");
            AddDetail(host, 1, 1);
            AddDetail(host, 1, 2);
            // Two items listed newest first put MR001 in row 1, so row 0 picked below is MR002.
            Items(host, "row 1: off | MR001");
            host.Do("tap Return", "Toast: No item selected!");
            host.Do("row AssigneeDetailsList 0", "(selected): on");
            host.Do("tap Return", "=== Assign Details (");
            // Return needs a date; without one it only raises a toast.
            host.Do("tap Return", "Toast: Please select a valid return date.");
            host.Do("tap ReturnDateEnt", "date ReturnDate");
            host.Do("pick ReturnDate 2026-01-05", "entry ReturnDateEnt: \"2026-01-05\"");
            host.Do("type ReturnRemarksEntry came back");
            host.Do("tap Return", "Alert: Return this asset?");
            // After confirming, the line shows Returned: True with its date, and only asset 2's
            // line changed: asset 1 stays at IsReturn 0.
            host.Do("answer Yes", "row 0: off | MR002 | Asset MR002 | Manila - Location | Qty: 1 | Returned: True | 2026-01-05");
            Assert.Equal("came back", PersonnelSupplierPageTests.Scalar<string>(host, "SELECT ReturnRemarks FROM TblAssetAssignDetails WHERE AssetID = 2"));
            Assert.Equal(0, PersonnelSupplierPageTests.Scalar<int>(host, "SELECT IsReturn FROM TblAssetAssignDetails WHERE AssetID = 1"));
        }

        [Fact]
        public void Items_AssignWithTheReaderAndTheCamera()
        {
            using var host = Seeded("E-01");
            // The reader is connected in Settings before the Assignment tile opens, and Battery:
            // 80% shows that the connection took.
            host.Do("tab Settings", "=== Settings (");
            host.Do("pick ReaderPicker CipherLab");
            host.Do("tap Open reader", "Battery: 80%");
            host.Do("back", "=== Settings (");
            host.Do("tab Home", "=== Home");
            Items(host);
            host.Do("tap Reader", "=== Assign with Reader (");
            // Option1 selects the reader mode; a repeat read of a tag raises Seen on its row
            // instead of adding one.
            host.Do("tap Option1", "radio Option1: on");
            host.Do("rfid 4D52303031", "row 0: MR001 | Asset MR001 | Seen: 1");
            host.Do("rfid 4D52303031 5858393939", "row 0: MR001 | Asset MR001 | Seen: 2");
            // Option3 opens the camera: a known code adds MR003, while an unknown code only raises
            // a Not found toast and gets no row.
            host.Do("tap Option3", "=== Camera (");
            host.Do("camera MR003");
            host.Do("camera XX999", "Toast: Not found! Barcode: XX999");
            host.Do("back", "row 1: MR003 | Asset MR003 | Seen: 1");
            // Submit assigns the listed assets and shows them as items, where XX999 never appears;
            // MR001 lands in row 1 behind MR003.
            Assert.DoesNotContain("XX999", host.Do("tap Submit", "row 1: off | MR001 | Asset MR001 | Manila - Location | Qty: 1 | Returned: False"));
            host.WaitFor("Total: 2");
            host.Send("tap Reader");
            // Reopening the reader page after Submit shows no rows, so the scanned list does not
            // outlast a submit.
            Assert.DoesNotContain("row 0:", PersonnelSupplierPageTests.Screen(host, "radio Option3"));
        }
    }
}
