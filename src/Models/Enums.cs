/*
 * The module and log-level names the data-access classes and view models use for TblLogs.
 * Module IDs follow the module map of the Management page (1 Asset List ... 13 User Account);
 * log levels are 1 for normal or warning entries and 2 for errors.
 */
namespace MelvaRix.Models
{
    public enum AnalyticsModules { Audits = 3 }
    public class AuditLogs
    {
        public enum Module { Personnel = 9 }
    }
    public class eLog
    {
        public enum modules { Supplier = 10 }
        public enum levels { Warning = 1 }
    }
    public enum EnAction { ReplaceExisting = 1 }
    public enum EnLog { Information = 1, Error = 2 }
    public enum EnModule { Auditor = 2 }
    public enum ErrorLevel { INFORMATION = 1, EXCEPTION = 2 }
    public enum Modules { Assignee = 4, AssignedImport = 4, AssignedItems = 5 }
    public enum LogErrorLevel { Normal = 1, Critical = 2 }
    public enum LogModules { Locations = 6 }
    public enum LoggingLevel { INFORMATION = 1, EXCEPTION = 2 }
    public enum ModuleList { Personnel = 9, AssetType = 11 }
    public enum LogLevel { Error = 2 }
    public enum ModuleCollection { Assignee = 4 }
    public enum LogLevelCollection { Warning = 1 }
    public enum LogsModule { Branch = 7 }
    public enum LogsLevel { Error = 2 }
    public enum Log_Level { Information = 1 }
    public enum MessageLevel { Information = 1 }
    public enum ModuleDescription { Location = 6 }
    public enum LogsType { Error = 2 }
    public enum ModuleID { BranchArea = 8 }
    public enum CurrentModuleEnum { AssetRegForm = 1, Audit = 2, PersonnelProfile = 3, ProfileForm = 11 }
}
