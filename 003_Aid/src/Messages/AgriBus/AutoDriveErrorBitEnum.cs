/*
 * Bit flags where bit 0 marks an error and bit 7 marks a detected override; they combine with the
 * | operator.
 */
using System;
using System.Text.Json.Serialization;

namespace Aid.Messages.AgriBus
{
    [Flags]
    public enum AutoDriveErrorBitEnum : int
    {
        Error = (1 << 0),
        OverrideDetected = (1 << 7),
    }
}
