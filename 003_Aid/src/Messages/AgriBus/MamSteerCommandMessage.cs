/*
 * Serializes steering angle, estimated angle, vehicle speed and indicator outputs into an 8-byte
 * CAN frame with a fixed ID, then updates the CRC once all bytes are written.
 */
namespace Aid.Messages.AgriBus;

public class MamSteerCommandMessage : CanDataMessage {
    private const int MamCanId = 0x00F8F6F5;
    private const int MamCanDataLength = 8;

    public         short SteeringAngle           { get; set; }
    public         short SteeringAngleEstimated  { get; set; }
    public         short VehicleSpeed            { get; set; }
    public         bool  RedLed                  { get; set; }
    public         bool  GreenLed                { get; set; }
    public         bool  Buzzer                  { get; set; }

    public MamSteerCommandMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress)
        : base(MamCanId, true, MamCanDataLength, messageFunction, dstAddress, srcAddress) { }

    public override void UpdateBinaryData() {
        base.UpdateBinaryData();
        // Byte 0 holds the indicator bits: red is bit 0, green is bit 1 and buzzer is bit 2, so
        // all three on gives 0x07.
        Data[0] = (byte)((RedLed ? 1 : 0) | (GreenLed ? 2 : 0) | (Buzzer ? 4 : 0));
        // Signed 16-bit values go high byte first. For example, SteeringAngle -300 (0xFED4) yields
        // Data[1] = 0xFE and Data[2] = 0xD4.
        Data[1] = (byte)(SteeringAngle >> 8 & 0xff);
        Data[2] = (byte)(SteeringAngle  & 0xff);
        Data[3] = (byte)(VehicleSpeed >> 8 & 0xff);
        Data[4] = (byte)(VehicleSpeed & 0xff);
        Data[5] = (byte)(SteeringAngleEstimated >> 8 & 0xff);
        Data[6] = (byte)(SteeringAngleEstimated  & 0xff);
        Data[7] = (byte)(0xff);
        UpdateCrc24();
    }
}
