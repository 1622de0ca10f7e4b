/*
 * Only bit 0 is defined, and setting it requests a drive error reset.
 */
using System;

namespace Aid.Messages.AgriBus
{
    /// <summary>
    /// オートドライブユニットに対するシステムコマンドを示すビットフィールド
    /// </summary>
    [Flags]
    public enum AutoDriveSystemCommandBitEnum : int
    {
        ResetDriveError = (1 << 0),
    }
}
