/*
 * Four facings with explicit values 0 to 3, in the order front, left, back, right.
 */
using System.Text.Json.Serialization;

namespace Aid.AgriBusGPlus
{
    /// <summary>
    /// Displayの向きとPPSアンテナとの配置関係を表す列挙値。
    /// </summary>
    public enum DeviceFaceEnum : int
    {
        Front = 0,
        Left = 1,
        Back = 2,
        Right = 3,
    }
}
