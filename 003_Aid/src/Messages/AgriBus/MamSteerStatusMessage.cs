/*
 * Parses an 8-byte CAN status frame into switch, mode, angle and button fields. It also derives
 * per-bit button edges by comparing each frame with the one parsed before it. Because that
 * previous state is kept in the instance, one instance should be fed frames in arrival order.
 */
using Aid.Messages;
using Aid.Utility;

namespace Aid.Messages.AgriBus;

public class MamSteerStatusMessage : CanDataMessage {
    private const int MamCanId = 0x00F8F5F6;
    private const int MamCanDataLength = 8;
    
    public bool ResetSW { get; private set; }
    public bool Activated { get; private set; }

    public const byte MinControlType = 0;
    public const byte MaxControlType = 6;
    public const byte MinSensitivity = 1;
    public const byte MaxSensitivity = 5;
    
    private byte _ControlType;
    private byte _Sensitivity;

    public byte ControlType {
        get => (_ControlType);
        // The raw byte passes through TrimValue, with MinControlType and MaxControlType as bounds,
        // before it is stored.
        private set => _ControlType = value.TrimValue(MinControlType, MaxControlType);
    }
    public byte Sensitivity {
        get => _Sensitivity;
        private set => _Sensitivity = value.TrimValue(MinSensitivity, MaxSensitivity);
    }
    
    public short SteerAngle { get; private set; }
    public byte ButtonState { get; private set; }

    public byte LastButtonState { get; private set; }
    public byte ButtonStatePushEdge { get; private set; }
    public byte ButtonStateReleaseEdge { get; private set; }

    public MamSteerStatusMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
        : base(MamCanId, true, MamCanDataLength, messageFunction, dstAddress, srcAddress) {
        TimeoutTimeMs = 2000;
    }

    public override void UpdateFromBinaryData() {
        base.UpdateFromBinaryData();
        ResetSW = Data[0] == 1;
        // True when byte 1 is zero; any nonzero value means not activated.
        Activated = Data[1] == 0;
        ControlType = Data[2];
        Sensitivity = Data[3];
        // Big-endian signed 16-bit angle taken from bytes 4 and 5.
        SteerAngle = (short)(Data[4] << 8 | Data[5]);
        // Must run before ButtonState is updated; on the first parse the comparison is against the
        // default value 0.
        LastButtonState = ButtonState;
        ButtonState = Data[6];
        // A push edge is a bit that changed and is now 1; a release edge is a bit that changed and
        // is now 0. For example, last 0b0101 and now 0b0011 give push 0b0010 and release 0b0100.
        ButtonStatePushEdge = (byte)((LastButtonState ^ ButtonState) & (ButtonState));
        ButtonStateReleaseEdge = (byte)((LastButtonState ^ ButtonState) & (~ButtonState));
    }

}
