// Stand-in for the Android build's resource designer: the base classes that generated Resource classes derive from.
// The app's ids are written into a derived ResourceConstant by the build step in Resources.targets.
namespace _Microsoft.Android.Resource.Designer
{
    public class Resource
    {
    }

    public partial class ResourceConstant
    {
    }
}
