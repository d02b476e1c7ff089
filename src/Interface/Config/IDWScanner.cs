/*
 * Scanner contract with Read, Enable, Disable and SetConfig calls, and scan data surfaced through
 * OnScanDataCollected.
 */
using MelvaRix.DWModels;
using System;

namespace MelvaRix.Interface.Config
{
    public interface IDWScanner
    {
        event EventHandler<StatusEventArgs> OnScanDataCollected;

        void Read();
        void Enable();
        void Disable();
        void SetConfig(DWScannerConfig a_config);

    }
}
