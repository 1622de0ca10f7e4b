/*
 * Turns a 32-byte cellular modem status payload into registration, access technology, RSSI and APN
 * values. From these it derives an overall network state and a signal-strength grade. Reset
 * returns every property to its invalid or inactive starting value. OverWriteWith validates a
 * received message before copying and re-parsing it, and the default constructor addresses the
 * message from Cellular to App.
 */
namespace Aid.Messages.AgriBus;

public class ModemStatusMessage : AgriBusMessage {
    private const ushort ModemStatusMessagePayloadLength = 32;

    public enum RegistrationStatus {
        NotRegistered = 0,
        Home = 1,
        Searching = 2,
        Denied = 3,
        Unknown = 4,
        Roaming = 5,
        EmergencyOnly = 8,
        Invalid = 255
    }

    public enum AccessTechnology  {
        Gsm = 0,
        GsmCompact = 1,
        GsmGprsEdge = 2,
        Utran = 3,
        UtranHsdpa = 4,
        UtranHsupa = 5,
        UtranHsdpaHsdpa = 6,
        EUtran = 7,
        EcGsmIot = 8,
        EUtranNbS1 = 9,
        Invalid = 255
    }

    public enum ApnStatus  {
        NotActivated = 0,
        Activated = 1,
    }

    public enum NetworkStatus {
        Invalid  =  0,
        NoNetwork = 1,
        Offline   = 2,
        Online    = 3
    }

    public enum SignalStrength {
        Invalid = 0,
        Marginal = 1,
        Ok = 2,
        Good = 3,
        Excellent = 4
    }

    /// <summary>
    /// These start as Invalid, so an instance that has never parsed a payload does not report a
    /// real status.
    /// </summary>
    public RegistrationStatus Reg { get; private set; } = RegistrationStatus.Invalid;
    public AccessTechnology AcT { get; private set; } = AccessTechnology.Invalid;

    public const sbyte RssiInvalid = -128;

    /// <summary>
    /// Lower bounds for each Signal grade; an RSSI at or above a bound gets that grade.
    /// </summary>
    const sbyte RssiExcellent = -73;
    const sbyte RssiGood      = -83;
    const sbyte RssiOk        = -93;
    const sbyte RssiMarginal  = -109;

    public sbyte Rssi { get; private set; } = RssiInvalid;
    public ApnStatus Apn { get; private set; }
    public NetworkStatus Network { get; private set; }
    public SignalStrength Signal { get; private set; }

    public ModemStatusMessage() : this(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Cellular) { }
    public ModemStatusMessage(MessageFunctionEnum messageFunction, AddressEnum dstAddress, AddressEnum srcAddress) : base(ModemStatusMessagePayloadLength, MessageTypeEnum.ModemStatus, messageFunction, dstAddress, srcAddress) {
        TimeoutTimeMs = 5000;
    }

    public void Reset() {
        Reg = RegistrationStatus.Invalid;
        AcT = AccessTechnology.Invalid;
        Rssi = RssiInvalid;
        Apn = ApnStatus.NotActivated;
        Network = NetworkStatus.Invalid;
        Signal = SignalStrength.Invalid;
    }

    public override void UpdateFromBinaryData() {
        base.UpdateFromBinaryData();

        Reg = (RegistrationStatus)Payload[0];
        AcT = (AccessTechnology)Payload[1];
        // Reinterprets the byte as signed, so 0xB0 becomes -80.
        Rssi = (sbyte)Payload[2];
        Apn = (ApnStatus)Payload[3];

        // Online needs both registration (Home or Roaming) and an activated APN, while registered
        // without an APN is Offline. Any other registration value, such as Searching or Denied,
        // gives NoNetwork.
        if (Reg == RegistrationStatus.Home || Reg == RegistrationStatus.Roaming) {
            if (Apn == ApnStatus.Activated) {
                Network = NetworkStatus.Online;
            } else {
                Network = NetworkStatus.Offline;
            }
        } else {
            Network = NetworkStatus.NoNetwork;
        }

        // Checked from the highest bound down. For example, -80 fails -73 but meets -83, so it is
        // Good; anything below -109, including RssiInvalid, is Invalid.
        if (Rssi >= RssiExcellent) {
            Signal = SignalStrength.Excellent;
        } else if (Rssi >= RssiGood) {
            Signal = SignalStrength.Good;
        } else if (Rssi >= RssiOk) {
            Signal = SignalStrength.Ok;
        } else if (Rssi >= RssiMarginal) {
            Signal = SignalStrength.Marginal;
        } else {
            Signal = SignalStrength.Invalid;
        }
    }

    /// <summary>
    /// Rejects a message of another type or payload length with ArgumentException before any copy,
    /// leaving the current values in place.
    /// </summary>
    public override void OverWriteWith(AgriBusMessage msg) {
        if (msg.MessageType != MessageTypeEnum.ModemStatus) throw new ArgumentException();

        if (msg.PayloadLength != ModemStatusMessagePayloadLength) throw new ArgumentException();

        base.OverWriteWith(msg);

        UpdateFromBinaryData();
    }
}
