namespace Aid.Messages.AgriBus;

/// <summary>
/// Status from the auto-steer motor.
/// </summary>
public class AutoSteerMotorStatusMessage : AnyPayloadMessage
{
    public AutoSteerMotorStatusMessage() : base(MessageTypeEnum.AutoSteerMotorStatus, MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.AutoDrive) { }
}
