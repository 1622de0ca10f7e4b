/*
 * Items with an Id and a DocumentPath that convert to a Java HashMap.
 */
using Java.Util;

namespace Aid.AgriBusConnect
{
    public interface IIdentifiable
    {
        string Id { get; set; }
        string DocumentPath { get; set; }
        HashMap ConvertToHashMap();
    }
}
