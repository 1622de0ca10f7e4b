namespace Aid.Messages.AgriBus;

/// <summary>
/// Steering status from the auto-drive unit.
/// </summary>
public class AutoDriveSteerStatusMessage : AnyPayloadMessage
{
    public AutoDriveSteerStatusMessage() : base(MessageTypeEnum.AutoDriveSteerStatus, MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.AutoDrive) { }
}
