#pragma warning disable 1591

namespace Talrarex.Droid {
    
    
    /// <summary>
    ///  Automatically generated class containing resource IDs for various
    ///  compiled-in resources in this .apk's resource table.
    /// </summary>
    public partial class Resource {
        public partial class Style {
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
#pragma warning restore 1591
