#pragma warning disable 1591

namespace KidsBookTeacher.Droid {
    
    public partial class Resource {
        
        public partial class Styleable {
            
            static Styleable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Styleable() {
            }
        }
        
        public class Xml {
            
            public const int file_paths = 2131755008;
            
            public const int xamarin_essentials_fileprovider_file_paths = 2131755009;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
