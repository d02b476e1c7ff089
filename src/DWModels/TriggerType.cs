/*
 * Two trigger kinds, HARD (value 0) and SOFT (value 1).
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace MelvaRix.DWModels
{
    public enum TriggerType
    {
        HARD,
        SOFT
    }
}
