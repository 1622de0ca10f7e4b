// Stand-in for the stored settings and identity of a G2 / GMiniR receiver (its flash): read from a seed text of
// "key value" lines (see g2.seed.txt and gminir.seed.txt) into the payloads the device reports for each
// (message type, unit), laid out by the project's message classes.
using System.Text;
using Aid.Messages.AgriBus;

namespace Device.StandIn;

internal sealed class DeviceSeed
{
    public string Product { get; private set; } = "";
    public Dictionary<(MessageTypeEnum Type, AddressEnum Unit), byte[]> Values { get; } = new();
    /// <summary>Version (4 bytes) a unit reports after a verified update of its firmware or bootloader.</summary>
    public Dictionary<(bool Boot, AddressEnum Unit), byte[]> UpdatedVersions { get; } = new();
    public byte TmodeMode { get; private set; }
    public uint TmodeFixedPosAcc { get; private set; }
    /// <summary>12-byte UBX NAV-SAT blocks per GNSS unit.</summary>
    public Dictionary<AddressEnum, List<byte[]>> Satellites { get; } = new();

    public static DeviceSeed Parse(string text)
    {
        var seed = new DeviceSeed();
        GnssCorrectionSettingsMessage? caster = null;
        string? ssid = null, password = null;
        var accessPoints = new List<(sbyte Rssi, byte Auth, string Ssid)>();
        int n = 0;
        foreach (var raw in text.Split('\n'))
        {
            n++;
            var line = raw.Trim();
            if (line.Length == 0 || line[0] == '#') continue;
            int space = line.IndexOfAny([' ', '\t']);
            string key = space < 0 ? line : line[..space], value = space < 0 ? "" : line[(space + 1)..].Trim();
            var part = key.Split('.', 2);
            AddressEnum Unit() => Enum.Parse<AddressEnum>(part[1], true);
            try
            {
                switch (part[0])
                {
                    case "product" when value is "G2" or "GMiniR": seed.Product = value; break;
                    case "serial_number": seed.Values[(MessageTypeEnum.DeviceSerialNumber, AddressEnum.Device)] = Text(value, DeviceSerialNumberMessage.SerialNumberLength); break;
                    case "imei": seed.Values[(MessageTypeEnum.DeviceImei, AddressEnum.Cellular)] = Text(value, DeviceImeiMessage.ImeiLength); break;
                    case "imsi": seed.Values[(MessageTypeEnum.DeviceImsi, AddressEnum.Cellular)] = Text(value, DeviceImsiMessage.ImsiLength); break;
                    case "fw" or "boot":
                        Version(value).CopyTo(seed.Get(MessageTypeEnum.DeviceFwVersion, Unit(), FwVersionMessage.FwVersionMessagePayloadLength), part[0] == "fw" ? 0 : 4);
                        break;
                    case "updated_fw" or "updated_boot": seed.UpdatedVersions[(part[0] == "updated_boot", Unit())] = Version(value); break;
                    case "app_mode": seed.Get(MessageTypeEnum.DeviceAppMode, Unit(), DeviceAppModeMessage.DeviceAppModeMessagePayloadLength)[0] = (byte)Enum.Parse<DeviceAppModeMessage.AppModeEnum>(value, true); break;
                    case "rtk_mode": seed.Get(MessageTypeEnum.DeviceRtkMode, AddressEnum.Device, RtkModeMessage.RtkModeMessagePayloadLength)[0] = (byte)Enum.Parse<DeviceModeEnum>(value, true); break;
                    case "onoff": seed.Values[(MessageTypeEnum.ComSetting, Unit())] = [(byte)(value == "on" ? OnOffEnum.ON : value == "off" ? OnOffEnum.OFF : throw new FormatException())]; break;
                    case "ntrip_status": seed.Values[(MessageTypeEnum.GnssCorrectionServiceStatus, AddressEnum.NtripSettings)] = [(byte)Enum.Parse<GnssCorrectionServiceStatusMessage.NtripStatusEnum>(value, true)]; break;
                    case "caster":
                        caster ??= new GnssCorrectionSettingsMessage(MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.NtripSettings);
                        switch (part[1])
                        {
                            case "host": caster.Host = value; break;
                            case "port": caster.Port = ushort.Parse(value); break;
                            case "path": caster.Path = value; break;
                            case "user": caster.UserName = value; break;
                            case "password": caster.Password = value; break;
                            case "upload_raw": caster.IsUploadUbxRawToCaster = value == "1"; break;
                            default: throw new FormatException();
                        }
                        break;
                    case "wifi":
                        var state = seed.Get(MessageTypeEnum.WiFiState, AddressEnum.WiFi, WiFiStatusMessage.WIFI_STATE_MESSAGE_PAYLOAD_LENGTH);
                        switch (part[1])
                        {
                            case "state": state[0] = (byte)Enum.Parse<WiFiStatusMessage.WiFiStatusEnum>(value, true); break;
                            case "ip": Ip(value).CopyTo(state, 1); break;
                            case "mask": Ip(value).CopyTo(state, 5); break;
                            case "gateway": Ip(value).CopyTo(state, 9); break;
                            case "ssid": ssid = value; break;
                            case "password": password = value; break;
                            case "ap":
                                var f = value.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                                accessPoints.Add((sbyte.Parse(f[0]), byte.Parse(f[1]), f[2]));
                                break;
                            default: throw new FormatException();
                        }
                        break;
                    case "tmode" when part.Length == 1: seed.TmodeMode = (byte)Enum.Parse<UbxCfgValgetMessage.TmodeModeEnum>(value, true); break;
                    case "tmode" when part[1] == "fixed_pos_acc": seed.TmodeFixedPosAcc = uint.Parse(value); break;
                    case "sat":
                        // gnssId svId cno elev azim used(0/1)
                        var s = value.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                        var block = new byte[12];
                        block[0] = (byte)s[0];
                        block[1] = (byte)s[1];
                        block[2] = (byte)s[2];
                        block[3] = (byte)(sbyte)s[3];
                        BitConverter.TryWriteBytes(block.AsSpan(4), (short)s[4]);
                        // flags: quality indicator in bits 0-2 (7 = code and carrier locked), bit 3 = used for navigation
                        block[8] = (byte)(s[5] != 0 ? 0x0F : 0x04);
                        var unit = Unit();
                        if (!seed.Satellites.TryGetValue(unit, out var list)) seed.Satellites[unit] = list = new();
                        list.Add(block);
                        break;
                    default: throw new FormatException();
                }
            }
            catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException or OverflowException)
            {
                throw new FormatException($"seed line {n}: cannot use \"{line}\"");
            }
        }
        if (seed.Product == "") throw new FormatException("seed: no \"product G2\" or \"product GMiniR\" line");
        if (caster != null)
        {
            caster.UpdateBinaryData();
            seed.Values[(MessageTypeEnum.GnssCorrectionServiceSettings, AddressEnum.NtripSettings)] = caster.Payload.ToArray();
        }
        if (ssid != null || password != null)
        {
            seed.Values[(MessageTypeEnum.WiFiConfigs, AddressEnum.WiFi)] = new WiFiConfigsMessage(ssid ?? "", password ?? "", false).Payload.ToArray();
        }
        if (accessPoints.Count > 0)
        {
            // [0] count, then 16 records of 35 bytes: SSID (33), auth mode, RSSI
            var search = new byte[WiFiSearchMessage.WIFI_SEARCH_MESSAGE_PAYLOAD_LENGTH];
            search[0] = (byte)accessPoints.Count;
            for (int i = 0; i < accessPoints.Count; i++)
            {
                Text(accessPoints[i].Ssid, 32).CopyTo(search, 1 + i * 35);
                search[1 + i * 35 + 33] = accessPoints[i].Auth;
                search[1 + i * 35 + 34] = (byte)accessPoints[i].Rssi;
            }
            seed.Values[(MessageTypeEnum.WiFiSearch, AddressEnum.WiFi)] = search;
        }
        return seed;
    }

    private byte[] Get(MessageTypeEnum type, AddressEnum unit, int length)
    {
        if (!Values.TryGetValue((type, unit), out var payload)) Values[(type, unit)] = payload = new byte[length];
        return payload;
    }

    /// <summary>"1.4.0.0" as four bytes.</summary>
    private static byte[] Version(string text)
    {
        var parts = text.Split('.').Select(byte.Parse).ToArray();
        return parts.Length == 4 ? parts : throw new FormatException();
    }

    /// <summary>ASCII text in a field of fixed width, cut to it and padded with NUL bytes.</summary>
    private static byte[] Text(string text, int width)
    {
        var field = new byte[width];
        var bytes = Encoding.ASCII.GetBytes(text);
        bytes.AsSpan(0, Math.Min(bytes.Length, width)).CopyTo(field);
        return field;
    }

    private static byte[] Ip(string text) => System.Net.IPAddress.Parse(text).GetAddressBytes();
}
