/*
 * Empty subclass that exposes the generated Android resource designer class under the BluetoothLib
 * namespace.
 */
namespace BluetoothLib
{
    public class Resource : global::_Microsoft.Android.Resource.Designer.Resource
    {
    }
}
