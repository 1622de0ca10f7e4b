namespace Aid.Messages.AgriBus;

/// <summary>
/// Steering command to the auto-drive unit.
/// </summary>
public class AutoDriveSteerCommandMessage : AnyPayloadMessage
{
    public AutoDriveSteerCommandMessage() : base(MessageTypeEnum.AutoDriveSteerCommand, MessageFunctionEnum.Command, AddressEnum.AutoDrive, AddressEnum.App) { }
}
