namespace Aid.Messages.AgriBus;

/// <summary>
/// Authentication data from the device.
/// </summary>
public class DeviceAuthenticationMessage : AnyPayloadMessage
{
    public DeviceAuthenticationMessage() : base(MessageTypeEnum.DeviceAuthentication, MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Device) { }
}
