// Stand-in for the Android build's resource designer: the base class that the libraries' generated Resource classes
// derive from. An app's own ids are written into `_Microsoft.Android.Resource.Designer.ResourceConstant` inside the
// app's build by the build step of this folder.
namespace _Microsoft.Android.Resource.Designer
{
    public class Resource
    {
    }
}
