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
            var environment = Android.App.Application.Context
                .GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments).AbsolutePath;
            var directory = Path.Combine(environment);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            return directory;
        }
    }
}
