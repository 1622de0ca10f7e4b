namespace Aid.Messages.AgriBus;

/// <summary>
/// Steering switch state from the auto-drive unit.
/// </summary>
public class AutoDriveSteerSwitchMessage : AnyPayloadMessage
{
    public AutoDriveSteerSwitchMessage() : base(MessageTypeEnum.AutoDriveSteerSwitch, MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.AutoDrive) { }
}
