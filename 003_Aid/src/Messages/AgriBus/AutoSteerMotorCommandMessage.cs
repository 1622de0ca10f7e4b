namespace Aid.Messages.AgriBus;

/// <summary>
/// Command to the auto-steer motor.
/// </summary>
public class AutoSteerMotorCommandMessage : AnyPayloadMessage
{
    public AutoSteerMotorCommandMessage() : base(MessageTypeEnum.AutoSteerMotorCommand, MessageFunctionEnum.Command, AddressEnum.AutoDrive, AddressEnum.App) { }
}
