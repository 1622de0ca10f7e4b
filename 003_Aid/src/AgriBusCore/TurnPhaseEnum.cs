/*
 * Turn phases are numbered 1 to 5 after None, in list order, so inserting a member renumbers every
 * later phase.
 */
using System.Text.Json.Serialization;

namespace Aid.AgriBusCore
{
    /// <summary>
    /// 旋回フェーズ
    /// </summary>
    public enum TurnPhaseEnum : int
    {
        None = 0,
        BeforeC1,
        C1,
        C1toC2,
        C2,
        AfterC2,
    }
}
