#pragma warning disable 1591

namespace Aid.AgriBusGTools {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("android-md", "1.0.0.0")]
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    [global::Android.Runtime.PreserveAttribute(AllMembers=true)]
    public class Resource
        : global::_Microsoft.Android.Resource.Designer.ResourceConstant
    {
    }
}
#pragma warning restore 1591
