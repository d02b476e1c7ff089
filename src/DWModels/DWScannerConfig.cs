/*
 * The decoder settings the pages hand to the DataWedge scanner when they appear.
 */
namespace MelvaRix.DWModels
{
    public class DWScannerConfig
    {
        public bool IsUPCE0 { get; set; } = true;
        public bool IsUPCE1 { get; set; } = true;
    }
}
