using System.Text.Json.Serialization;

namespace Aid.AgriBusCore
{
    /// <summary>
    /// Members carry implicit values 0, 1, 2 in declaration order, so inserting a member above
    /// another renumbers every later one.
    /// </summary>
    public enum AutoDriveModuleVersionEnum : int
    {
        /// <summary>
        /// オートドライブSEED　20221110　版
        /// </summary>
        s20221110,
        /// <summary>
        /// オートドライブSEED　b20221111　版
        /// </summary>
        b20221111,
        Ver20240926,
    }
}
