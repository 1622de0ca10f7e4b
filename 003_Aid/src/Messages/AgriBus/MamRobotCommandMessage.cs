/*
 * Builds the 8-byte CAN frame that carries robot control requests. The caller sets the five state
 * properties, then UpdateBinaryData packs them into Data and refreshes the CRC. The CAN identifier
 * and data length are fixed in the constructor, so only the properties vary between frames.
 */
namespace Aid.Messages.AgriBus;

public class MamRobotCommandMessage : CanDataMessage {
    private const int MamCanId = 0x00F8F8F7;
    private const int MamCanDataLength = 8;

    public SwitchControlStateEnum SteeringControl    { get; set; }
    public DirectionControlStateEnum DirectionControl { get; set; }
    public SwitchControlStateEnum ParkingBrakeControl { get; set; }
    public SwitchControlStateEnum ImplementControl    { get; set; }
    public RobotControlStatusEnum RobotControlStatus  { get; set; }

    public MamRobotCommandMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
        : base(MamCanId, true, MamCanDataLength, messageFunction, dstAddress, srcAddress) { }

    public override void UpdateBinaryData() {
        base.UpdateBinaryData();

        // Each enum value goes out as its raw numeric byte; for example, DirectionControl.Backward
        // becomes 0x02 and DirectionControl.NoControl becomes 0x07.
        this.Data[0] = (byte)this.SteeringControl;
        this.Data[1] = (byte)this.DirectionControl;
        this.Data[2] = (byte)this.ParkingBrakeControl;
        this.Data[3] = (byte)this.ImplementControl;
        // Bytes 4–6 are filled with 0xFF on every build, whatever the properties hold.
        this.Data[4] = 0xFF;
        this.Data[5] = 0xFF;
        this.Data[6] = 0xFF;
        this.Data[7] = (byte)this.RobotControlStatus;

        // Runs after every data byte is set, so the CRC is computed from the final frame contents.
        this.UpdateCrc24();
    }

    public enum SwitchControlStateEnum {
        On  = 0x01,
        Off = 0x00,
        NoControl = 0x03,
    }
    public enum DirectionControlStateEnum {
        Neutral     = 0x00,
        Forward     = 0x01,
        Backward    = 0x02,
        NoControl   = 0x07,
    }
    public enum RobotControlStatusEnum {
        UserMode              = 0x00,
        AutoModeUserControl   = 0x01,
        AutoModeAutoControl   = 0x02,
        AutoModeAlarm         = 0x03,
        AutoModeStop          = 0x04,
        AutoModeErrorOutOfArea = 0x80,
        AutoModeErrorGnss      = 0x81,
        AutoModeErrorComm      = 0x82,
        AutoModeErrorOthers    = 0x83,
    }
}
