/*
 * View-model for a management screen that runs import, export, reset and log viewing for one data
 * module, picked by its display name. Picker1 commands send "0" for import, which opens a
 * module-specific CSV import modal, or any other string for export. Export loads rows through
 * DependencyService data-access services and hands them to a shared Excel_ExportVM. Picker2
 * commands open a Logs modal keyed by a module number, and ResetCommand drops, and for some
 * modules re-creates, tables through RestoreDefaultDA. Module names are matched as exact strings
 * in every switch, so a picker entry with different spelling or case falls through.
 */
using MelvaRix.Abstract;
using MelvaRix.DatabaseHelper;
using MelvaRix.Interface.DA;
using MelvaRix.Models.Tables;
using MelvaRix.Utilities;
using MelvaRix.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace MelvaRix.ViewModels.Management
{
    /// <summary>
    /// Inherits Toaster, LoaderPop and PopModal from Ab_Toaster and uses them for all user
    /// feedback, so most failures end as a toast rather than an exception.
    /// </summary>
    public class IndexVM : Ab_Toaster

    {
        // miscellaneous variables/methods
        #region Miscellaneous

        RestoreDefaultDA _restoreDA;

        /// <summary>
        /// One exporter per view-model instance, created with the object and reused by every export
        /// case.
        /// </summary>
        Excel_ExportVM _exportVM = new Excel_ExportVM();

        #endregion

        /// <summary>
        /// Record filter for the Assignments and Audits exports, passed to both the header and the
        /// detail query; other modules ignore it.
        /// </summary>
        public int RecordID
        {
            get
            {
                return _recordID;
            }
            set
            {
                _recordID = value;
                // The string passed to OnPropertyChanged must match the property name exactly or
                // bound views will not refresh; the same holds for the picker properties below.
                OnPropertyChanged("RecordID");
            }
        }

        public string Picker1SelectedItem
        {
            get
            {
                return _Picker1_SelectedItem;
            }
            set
            {
                _Picker1_SelectedItem = value;
                OnPropertyChanged("Picker1SelectedItem");
            }
        }

        public string Picker2SelectedItem
        {
            get
            {
                return _Picker2_SelectedItem;
            }
            set
            {
                _Picker2_SelectedItem = value;
                OnPropertyChanged("Picker2SelectedItem");
            }
        }

        public string Picker3SelectedItem
        {
            get
            {
                return _Picker3_SelectedItem;
            }
            set
            {
                _Picker3_SelectedItem = value;
                OnPropertyChanged("Picker3SelectedItem");
            }
        }

        /// <summary>
        /// Each read builds a new Command, so a binding or caller that reads the property twice
        /// gets two distinct instances; all three command properties behave this way.
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                return new Command(ResetDatabase);
            }
        }

        public ICommand Picker1ActionCommand
        {
            get
            {
                return new Command(Picker1Action);
            }
        }

        public ICommand Picker2ActionCommand
        {
            get
            {
                return new Command(Picker2Action);
            }
        }

        /// <summary>
        /// Backing fields for the bindable properties above; setting them directly skips the change
        /// notification.
        /// </summary>
        private int _recordID;
        private string _Picker1_SelectedItem;
        private string _Picker2_SelectedItem;
        private string _Picker3_SelectedItem;

        /// <summary>
        /// Async void, so callers cannot await it; the page push finishes after the caller has
        /// returned, and any exception, including a failed cast of a non-string obj, is caught here
        /// and shown as a toast.
        /// </summary>
        async void ImportFunction(object obj)
        {
            try
            {
                // The case labels are the Picker1 names accepted for import; "Audits" and the
                // other export-only names are not among them and reach the default toast.
                switch ((string)obj)
                {
                    case "Asset List":
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.AssetList.Modal.ImportCSV(), false);
                        break;

                    case "Assignee":
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Assignment.Modal.AssigneeTab.ImportCSV(), false);
                        break;

                    case "Assignments":
                        // The Assignments import reuses the Management import page with the value
                        // 4 and, unlike the other cases, uses the overload without the animation
                        // flag.
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Management.Modal.ImportCSV(4));
                        break;

                    case "Auditor":
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.AssetAudit.Modal.AuditTakerTab.ImportCSV(), false);
                        break;

                    case "Location":
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Location.Modal.ImportCSV(), false);
                        break;

                    case "Branch":
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Branch.Modal.ImportCSV(), false);
                        break;

                    case "Branch Area":
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.BranchArea.Modal.ImportCSV(), false);
                        break;

                    case "Personnel":
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Personnel.Modal.ImportCSV(), false);
                        break;

                    case "Supplier":
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Supplier.Modal.ImportCSV(), false);
                        break;

                    case "Asset Type":
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.AssetType.Modal.ImportCSV(), false);
                        break;

                    case "Asset Condition":
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.AssetCondition.Modal.ImportCSV(), false);
                        break;

                    // Reached for any unlisted module name, so the user sees a message instead of
                    // nothing happening.
                    default:
                        Toaster.ShowToast("Import unavailable!");
                        break;
                }
            }
            catch(Exception ex)
            {
                Toaster.ShowToast("Import error: " + ex.Message);
            }
        }

        /// <summary>
        /// Fetches the rows for one module and passes a header list plus a detail list to
        /// GenerateReport; single-table modules pass the empty noDetails list as details. A module
        /// name with no case, such as "Assignee" or "Auditor", matches nothing, so only the loader
        /// calls run.
        /// </summary>
        async void ExportFunction(object obj)
        {
            // Paired with PopModal at the end of the method; both sit outside the try so the pair
            // always runs together.
            Toaster.LoaderPop();

            try
            {
                // The cast is inside the try, so a non-string argument becomes an "Export error"
                // toast rather than escaping this async void method.
                string Module = (string)obj;


                // local
                List<object> noDetails = new List<object>();
                ITblAssetAssignDA ASDataMgr;

                // local
                List<TblAssetAssign> assignedList = new List<TblAssetAssign>();
                List<TblAssetAssignDetails> assignedDetails = new List<TblAssetAssignDetails>();


                // local
                ITblAssetAssignDetailsDA ASDetailsDataMgr;
                ITblAssetAuditDA AudDataMgr;


                // local
                List<TblAssetAudit> auditsList = new List<TblAssetAudit>();
                List<TblAssetAuditDetails> auditDetails = new List<TblAssetAuditDetails>();

                // local
                ITblAssetAuditDetailsDA AudDetailsDataMgr;

                // local
                List<TblAsset> assetsList = new List<TblAsset>();
                ITblAssetListDA ALDataMgr;


                // local
                List<TblLocation> locationList = new List<TblLocation>();
                ITblLocationDA LocDataMgr;

                // local
                List<TblBranch> branchList = new List<TblBranch>();
                ITblBranchDA BranchDataMgr;

                // local
                List<TblBranchArea> areaList = new List<TblBranchArea>();
                ITblBranchAreaDA AreaDataMgr;

                // local
                List<TblPersonnel> personnelList = new List<TblPersonnel>();
                ITblPersonnelDA PersonnelDataMgr;

                // local
                List<TblSupplier> supplierList = new List<TblSupplier>();
                ITblSupplierDA SupplierDataMgr;

                // local
                List<TblAssetType> assetTypeList = new List<TblAssetType>();
                ITblAssetTypeDA AssetTypeDataMgr;

                // local
                List<TblAssetCondition> assetConditionList = new List<TblAssetCondition>();
                ITblAssetConditionDA AssetCondDataMgr;



                // Every case repeats one pattern: resolve the data-access service, await
                // GetDataForExport, then export only when the header list has rows, else show "No
                // record found!".
                switch (Module)
                {
                    case "Asset List":

                        // initializing data stores
                        ALDataMgr = DependencyService.Get<ITblAssetListDA>();
                        // DependencyService.Get returns null when no implementation is registered;
                        // the call then throws, and the catch turns it into an export error toast.
                        assetsList = await ALDataMgr.GetDataForExport(); 

                        if (assetsList.Count > 0)
                        {
                            // Fixed report names here have no spaces, for example "AssetList"; the
                            // Assignments and Audits cases use the module string itself, spaces
                            // included.
                            _exportVM.GenerateReport<TblAsset, object>("AssetList", assetsList, noDetails);
                        }
                        else
                        {
                            Toaster.ShowToast("No record found!");
                        }

                        break;

                    case "Assignments":

                        // initializing data stores
                        ASDataMgr = DependencyService.Get<ITblAssetAssignDA>();
                        ASDetailsDataMgr = DependencyService.Get<ITblAssetAssignDetailsDA>();
                        // Header and detail queries both take RecordID, so the report contains one
                        // consistent filtered set; the detail list is loaded even when the header
                        // list turns out empty.
                        assignedList = await ASDataMgr.GetDataForExport(RecordID);

                        assignedDetails = await ASDetailsDataMgr.GetDataForExport(RecordID);


                        // Only the header count decides whether to export, so headers with zero
                        // detail rows still produce a report.
                        if (assignedList.Count > 0)
                        {
                            _exportVM.GenerateReport<TblAssetAssign, TblAssetAssignDetails>(Module, assignedList, assignedDetails);
                        }
                        else
                        {
                            Toaster.ShowToast("No record found!");
                        }
                        break;

                    case "Audits":

                        // initializing data stores
                        AudDataMgr = DependencyService.Get<ITblAssetAuditDA>();
                        AudDetailsDataMgr = DependencyService.Get<ITblAssetAuditDetailsDA>();
                        auditsList = await AudDataMgr.GetDataForExport(RecordID);
                        auditDetails = await AudDetailsDataMgr.GetDataForExport(RecordID);

                        if (auditsList.Count > 0)
                        {
                            _exportVM.GenerateReport<TblAssetAudit, TblAssetAuditDetails>(Module, auditsList, auditDetails);
                        }
                        else
                        {
                            Toaster.ShowToast("No record found!");
                        }

                        break;

                    case "Location":

                        // initializing data stores
                        LocDataMgr = DependencyService.Get<ITblLocationDA>();
                        locationList = await LocDataMgr.GetDataForExport();


                        if (locationList.Count > 0)
                        {
                            _exportVM.GenerateReport<TblLocation, object>("Location", locationList, noDetails);
                        }
                        else
                        {
                            Toaster.ShowToast("No record found!");
                        }

                        break;

                    case "Branch":

                        // initializing data stores
                        BranchDataMgr = DependencyService.Get<ITblBranchDA>();
                        // Branch and Branch Area export queries are called with a fixed 0 argument
                        // rather than RecordID.
                        branchList = await BranchDataMgr.GetDataForExport(0);


                        if (branchList.Count > 0)
                        {
                            _exportVM.GenerateReport<TblBranch, object>("Branch", branchList, noDetails);
                        }
                        else
                        {
                            Toaster.ShowToast("No record found!");
                        }

                        break;

                    case "Branch Area":
                        // initializing data stores
                        AreaDataMgr = DependencyService.Get<ITblBranchAreaDA>();
                        areaList = await AreaDataMgr.GetDataForExport(0);


                        if (areaList.Count > 0)
                        {
                            _exportVM.GenerateReport<TblBranchArea, object>("BranchArea", areaList, noDetails);
                        }
                        else
                        {
                            Toaster.ShowToast("No record found!");
                        }
                        break;

                    case "Personnel":
                        // initializing data stores
                        PersonnelDataMgr = DependencyService.Get<ITblPersonnelDA>();
                        personnelList = await PersonnelDataMgr.GetDataForExport();


                        if (personnelList.Count > 0)
                        {
                            _exportVM.GenerateReport<TblPersonnel, object>("Personnel", personnelList, noDetails);
                        }
                        else
                        {
                            Toaster.ShowToast("No record found!");
                        }


                        break;

                    case "Supplier":
                        // initializing data stores
                        SupplierDataMgr = DependencyService.Get<ITblSupplierDA>();
                        supplierList = await SupplierDataMgr.GetDataForExport();


                        if (supplierList.Count > 0)
                        {
                            _exportVM.GenerateReport<TblSupplier, object>("Supplier", supplierList, noDetails);
                        }
                        else
                        {
                            Toaster.ShowToast("No record found!");
                        }


                        break;

                    case "Asset Type":
                        // initializing data stores
                        AssetTypeDataMgr = DependencyService.Get<ITblAssetTypeDA>();
                        assetTypeList = await AssetTypeDataMgr.GetDataForExport();


                        if (assetTypeList.Count > 0)
                        {
                            _exportVM.GenerateReport<TblAssetType, object>("AssetType", assetTypeList, noDetails);
                        }
                        else
                        {
                            Toaster.ShowToast("No record found!");
                        }

                        break;

                    case "Asset Condition":
                        // initializing data stores
                        AssetCondDataMgr = DependencyService.Get<ITblAssetConditionDA>();
                        assetConditionList = await AssetCondDataMgr.GetDataForExport();


                        if (assetConditionList.Count > 0)
                        {
                            _exportVM.GenerateReport<TblAssetCondition, object>("AssetCondition", assetConditionList, noDetails);
                        }
                        else
                        {
                            Toaster.ShowToast("No record found!");
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                Toaster.ShowToast("Export error: " + ex.Message);
            }
            // Reached after success, after an empty result, after an unmatched module and after a
            // caught exception alike, so the loader is dismissed on every path.
            Toaster.PopModal();

        }

        /// <summary>
        /// Runs for the module string in obj, replacing the _restoreDA field each time. After the
        /// switch, even for unmatched names, it executes Picker1ActionCommand with "1", which is
        /// not "0" and so runs the export path on Picker1SelectedItem; for a just-emptied table
        /// that selection shows "No record found!", and a null selection shows "No module
        /// selected!".
        /// </summary>
        void ResetDatabase(object obj)
        {
            try
            {
                // Created before the null check, so a null argument still replaces the field and
                // then returns without any drop or the follow-up export.
                _restoreDA = new RestoreDefaultDA();

                if (obj == null) return;

                string Module = (string)obj;

                switch (Module)
                {
                    case "Asset List":
                        // Asset, assignment and audit modules are only dropped; the later lookup
                        // modules are dropped and then re-created through the matching Create
                        // call, so their tables return in a reset state.
                        _restoreDA.DropAsset();
                        break;

                    case "Assignment - Assignees":
                        _restoreDA.DropAssign();
                        break;
                    case "Assignment - Assigned Items":
                        _restoreDA.DropAssignedItems();
                        break;

                    case "Audit - Auditors":
                        _restoreDA.DropAudit();
                        break;
                    case "Audit - Audits":
                        _restoreDA.DropAudits();
                        break;

                    // Drop must come before Create; reversing the order would leave the module
                    // without its re-created table.
                    case "Location":
                        _restoreDA.DropLocation();
                        _restoreDA.CreateLocation();
                        break;

                    case "Branch":
                        _restoreDA.DropBranch();
                        _restoreDA.CreateBranch();
                        break;

                    case "Branch Area":
                        _restoreDA.DropBranchArea();
                        _restoreDA.CreateBranchArea();
                        break;

                    case "Personnel":
                        _restoreDA.DropPersonnel();
                        _restoreDA.CreatePersonnel();
                        break;

                    case "Supplier":
                        _restoreDA.DropSupplier();
                        _restoreDA.CreateSupplier();
                        break;

                    case "Asset Type":
                        _restoreDA.DropAssetType();
                        _restoreDA.CreateAssetType();
                        break;

                    case "Asset Condition":
                        _restoreDA.DropCondition();
                        _restoreDA.CreateCondition();
                        break;
                }

                // sets the trigger for empty list
                Picker1ActionCommand.Execute("1");
            }
            catch(Exception ex)
            {
                Toaster.ShowToast("Database reset error: " + ex.Message);
            }
        }

        /// <summary>
        /// Entry point of Picker1ActionCommand: obj is the action code and Picker1SelectedItem is
        /// the module, so both must be set before anything runs.
        /// </summary>
        private void Picker1Action(object obj)
        {
            // Guards both the action code and the selection, so a command fired before the user
            // picks a module only shows a toast.
            if(obj == null || Picker1SelectedItem == null)
            {
                Toaster.ShowToast("No module selected!");
                return;
            }

            // This cast is outside any try, so a non-string argument throws here instead of
            // becoming a toast.
            string PickerResp = (string)obj;

            // import function
            if(PickerResp == "0")
            {
                // Exactly "0" selects import; any other string, such as the "1" sent from
                // ResetDatabase, selects export.
                ImportFunction(Picker1SelectedItem);
            }
            // export function
            else
            {
                // Neither call is awaited, so this method returns while the import page push or
                // the export is still running.
                ExportFunction(Picker1SelectedItem);
            }

        }

        /// <summary>
        /// Opens the log viewer for the Picker2 module, translating its display name into the
        /// numeric code that Views.Logs receives.
        /// </summary>
        private async void Picker2Action(object obj)
        {
            if(obj == null || Picker2SelectedItem == null)
            {
                Toaster.ShowToast("No module selected!");
                return;
            }

            try
            {
                // Unlike Picker1Action, the cast is inside the try, so a bad argument is reported
                // as a "ShowInfo error" toast.
                string PickerResp = (string)obj;

                // reset
                int Module = 0;

                // The "0" action returns early with a toast, so only the other action codes reach
                // the module mapping and the log page.
                if(PickerResp == "0")
                {
                    Toaster.ShowToast("Coming soon!");
                    return;
                }
                else
                {
                    // Maps names to codes 1 through 13; for example "Branch Area" sets Module to 8
                    // and later opens Logs(8, "Branch Area"). A name with no case leaves Module at
                    // 0 and still opens the log page with that 0.
                    switch (Picker2SelectedItem)
                    {
                        case "Asset List":
                            Module = 1;
                            break;
                        case "Auditor":
                            Module = 2;
                            break;

                        case "Audit Details":
                            Module = 3;
                            break;

                        case "Assignments":
                            Module = 4;
                            break;

                        case "Assign Details":
                            Module = 5;
                            break;

                        case "Location":
                            Module = 6;
                            break;

                        case "Branch":
                            Module = 7;
                            break;

                        case "Branch Area":
                            Module = 8;
                            break;

                        case "Personnel":
                            Module = 9;
                            break;

                        case "Supplier":
                            Module = 10;
                            break;

                        case "Asset Type":
                            Module = 11;
                            break;

                        case "Asset Condition":
                            Module = 12;
                            break;

                        case "User Account":
                            Module = 13;
                            break;
                    }
                }

                // show logs
                if (PickerResp != "0")
                {
                    // The log page opens only when no modal is on the stack, so a second tap while
                    // any modal is showing does nothing.
                    if (Application.Current.MainPage.Navigation.ModalStack.Count == 0)
                    {

                        // open logs
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.Logs(Module, Picker2SelectedItem));
                    }
                }

            }
            catch(Exception ex)
            {
                Toaster.ShowToast("ShowInfo error: " + ex.Message);
            }
        }




    }
}
