using System;
using System.IO;
using Android.App;
using Android.OS;

namespace MelvaRix.ViewModels
{
    public partial class Excel_ExportVM
    {
        public string GetSaveLocation()
        {
            var directory = Android.App.Application.Context
                .GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments).AbsolutePath;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            return directory;
        }

        /// <summary>
        /// A text cell that starts like a formula (=, +, -, @, tab or return) gets a leading quote,
        /// so the spreadsheet shows it instead of running it; null becomes empty.
        /// </summary>
        public static string SanitizeForExcel(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            return "=+-@\t\r".IndexOf(value[0]) >= 0 ? "'" + value : value;
        }
    }
}
