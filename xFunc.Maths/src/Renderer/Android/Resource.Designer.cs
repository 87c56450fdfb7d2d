#pragma warning disable 1591

namespace xFunc.Maths.Renderer.Android
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public class Resource {
        private Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        
        public class Attribute {
            
            private Attribute() {
            }
        }
        
        public class String {
            
            // aapt resource value: 0x7f020000
            public static int library_name = 2130837504;
            
            private String() {
            }
        }
    }
}
#pragma warning restore 1591
