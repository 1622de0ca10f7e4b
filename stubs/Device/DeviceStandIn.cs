// Stand-in for a G2 / GMiniR GNSS receiver and its firmware (the maker's device), reached over loopback TCP in
// place of Bluetooth SPP. It speaks the AgriBus frames of 003_Aid/src/Messages/AgriBus: answers each Request
// with the value it holds for that (type, unit), ACKs each command and keeps its payload as that type's value,
// answers UBX polls sent as serial data to its GNSS units, reports NAV-SVIN while surveying in, takes ESP and NXP
// firmware images chunk by chunk and checks them, counts the raw RTCM3 frames relayed to it, and can stream NMEA/UBX
// lines from a file. Every value comes from its seed text (DeviceSeed) or from the commands it received.
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Aid.Messages;
using Aid.Messages.AgriBus;
using Aid.Messages.Rtcm;
using Aid.Messages.Ubx;
using MessageTypeEnum = Aid.Messages.AgriBus.MessageTypeEnum;

namespace Device.StandIn;

/// <summary>A firmware image the device took: what was announced and what arrived.</summary>
public sealed record FirmwareImage(string Kind, uint AnnouncedLength, byte[] Image, bool Accepted);

public sealed class DeviceStandIn : IDisposable
{
    private readonly DeviceSeed _seed;
    private readonly object _gate = new();
    private readonly object _writeGate = new();
    private readonly List<byte> _rx = new();
    private readonly RtcmDecoder _rtcmDecoder = new();
    private readonly List<byte[]> _rtcmFrames = new();
    private CancellationTokenSource? _run, _stream;
    private TcpListener? _listener;
    private NetworkStream? _link;
    private Task? _serving, _statusReports;
    private Transfer? _esp, _nxp;
    private NxpUpdateStatusMessage.StatusEnum? _nxpStatus;
    private DateTime _surveyInStart = DateTime.UtcNow;
    private uint _surveyInMinDuration, _surveyInAccLimit;

    public DeviceStandIn(string seedText)
    {
        _seed = DeviceSeed.Parse(seedText);
        TmodeMode = _seed.TmodeMode;
        TmodeFixedPosAcc = _seed.TmodeFixedPosAcc;
    }

    public static DeviceStandIn FromFile(string seedPath) => new(File.ReadAllText(seedPath));

    /// <summary>G2 or GMiniR, from the seed.</summary>
    public string Product => _seed.Product;
    public int Port { get; private set; }
    /// <summary>Each request, command and value change, one line each.</summary>
    public event Action<string>? Log;

    /// <summary>CFG-TMODE-MODE the GNSS reports (0 disabled, 1 survey-in, 2 fixed) and CFG-TMODE-FIXED_POS_ACC (0.1 mm).</summary>
    private byte TmodeMode { get; set; }
    private uint TmodeFixedPosAcc { get; set; }

    /// <summary>ACK only the first N chunks of each firmware transfer, then stay silent (null: ACK all).</summary>
    public int? StopAckingAfterChunks { get; set; }

    /// <summary>The last firmware image finished (Finish / Completed), with whether its length and MD5 matched.</summary>
    public FirmwareImage? LastUpdate { get; private set; }

    /// <summary>RTCM3 frames that arrived whole with a good CRC-24Q, and how many failed it.</summary>
    public IReadOnlyList<byte[]> RtcmFrames { get { lock (_gate) return _rtcmFrames.ToList(); } }
    public int RtcmFramesBroken { get; private set; }

    /// <summary>Listens on 127.0.0.1:port (0: a free port, see Port) and serves one link at a time.</summary>
    public void Start(int port = 0)
    {
        _run = new CancellationTokenSource();
        Listen(port);
        _serving = Task.Run(() => ServeAsync(_run.Token));
        _statusReports = Task.Run(() => ReportStatusAsync(_run.Token));
    }

    /// <summary>Closes the link and stops listening, as a device switched off.</summary>
    public void Stop()
    {
        _run?.Cancel();
        StopStream();
        lock (_gate)
        {
            _listener?.Stop();
            _listener = null;
        }
        _link?.Close();
        try { Task.WaitAll(new[] { _serving, _statusReports }.OfType<Task>().ToArray(), 2000); } catch (AggregateException) { }
    }

    public void Dispose() => Stop();

    /// <summary>The payload the device would answer a Request for (type, unit) with; null when it holds none.</summary>
    public byte[]? Value(MessageTypeEnum type, AddressEnum unit)
    {
        lock (_gate)
        {
            if (!_seed.Values.TryGetValue((type, unit), out var stored)) return null;
            var value = stored.ToArray();
            // A unit switched off reports itself idle.
            if (type == MessageTypeEnum.WiFiState && IsOff(AddressEnum.WiFi)) value[0] = (byte)WiFiStatusMessage.WiFiStatusEnum.Idle;
            if (type == MessageTypeEnum.GnssCorrectionServiceStatus && IsOff(AddressEnum.NtripSettings)) value[0] = (byte)GnssCorrectionServiceStatusMessage.NtripStatusEnum.Disconnected;
            return value;
        }
    }

    /// <summary>That value read through the project's message class, e.g. Read&lt;WiFiConfigsMessage&gt;(WiFiConfigs, WiFi).SSID.</summary>
    public T? Read<T>(MessageTypeEnum type, AddressEnum unit) where T : AgriBusMessage, new()
    {
        var value = Value(type, unit);
        if (value == null) return null;
        var message = new T();
        message.OverWriteWith(new Frame(type, MessageFunctionEnum.Value, AddressEnum.App, unit, value));
        return message;
    }

    /// <summary>
    /// Sends the file's lines to the app until StopStream, one group of lines (groups end at a blank line) a second,
    /// starting over at the end: NMEA sentences raw, as the receiver's NMEA output reaches the link; other lines are
    /// hex UBX frames, sent as SerialData from GNSS_1.
    /// </summary>
    public void StartStream(string path)
    {
        var groups = new List<List<byte[]>> { new() };
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            if (line.Length == 0) { if (groups[^1].Count > 0) groups.Add(new()); continue; }
            if (line[0] == '#') continue;
            groups[^1].Add(line[0] == '$'
                ? Encoding.ASCII.GetBytes(line + "\r\n")
                : new Frame(MessageTypeEnum.SerialData, MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Gnss1, Convert.FromHexString(line.Replace(" ", ""))).BinaryData);
        }
        groups.RemoveAll(g => g.Count == 0);
        StopStream();
        var stream = _stream = new CancellationTokenSource();
        Say($"streaming {path}: {groups.Count} groups of lines, one a second");
        Task.Run(async () =>
        {
            for (int i = 0; !stream.IsCancellationRequested && groups.Count > 0; i = (i + 1) % groups.Count)
            {
                foreach (var bytes in groups[i]) Send(bytes);
                try { await Task.Delay(1000, stream.Token); } catch (OperationCanceledException) { }
            }
        });
    }

    public void StopStream() => _stream?.Cancel();

    private void Listen(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _listener = listener;
    }

    private async Task ServeAsync(CancellationToken ct)
    {
        var buffer = new byte[4096];
        while (!ct.IsCancellationRequested)
        {
            try
            {
                TcpListener? listener;
                lock (_gate) listener = _listener;
                if (listener == null)
                {
                    await Task.Delay(100, ct);
                    continue;
                }
                using var client = await listener.AcceptTcpClientAsync(ct);
                _link = client.GetStream();
                Say($"link open from {client.Client.RemoteEndPoint}");
                int read;
                while ((read = await _link.ReadAsync(buffer, ct)) > 0)
                {
                    Receive(buffer.AsSpan(0, read));
                }
            }
            catch (OperationCanceledException) { break; }
            catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
            if (_link != null) Say("link closed");
            _link = null;
            _rx.Clear();
        }
    }

    /// <summary>
    /// Splits the link's bytes into AgriBus frames (0xAD, 12-byte header, payload, CRC-24Q) and the raw RTCM3 frames
    /// the app relays (0xD3), on this one thread. Frames are copied into objects of their own: the decoder's shared
    /// AgriBusMessage.Singleton is left to the app, which decodes with it on its own thread in the same process.
    /// </summary>
    private void Receive(ReadOnlySpan<byte> bytes)
    {
        _rx.AddRange(bytes);
        while (_rx.Count >= 3)
        {
            int length = _rx[0] switch
            {
                AgriBusMessage.Preamble => AgriBusMessage.MinBinaryDataSize + (_rx[1] | _rx[2] << 8),
                RtcmMessage.Preamble => RtcmMessage.MessageHeaderSize + ((_rx[1] << 8 | _rx[2]) & 0x3FF) + RtcmMessage.CrcSize,
                _ => 0,
            };
            if (length == 0 || length > 4096) { _rx.RemoveAt(0); continue; }
            if (_rx.Count < length) break;
            var frame = _rx.GetRange(0, length).ToArray();
            bool whole = frame[0] == AgriBusMessage.Preamble ? HandleAgriBus(frame) : HandleRtcm(frame);
            _rx.RemoveRange(0, whole ? length : 1);
        }
    }

    private bool HandleAgriBus(byte[] bytes)
    {
        uint crc = (uint)(bytes[^3] << 16 | bytes[^2] << 8 | bytes[^1]);
        if (crc != Crc24.CalcFrom(bytes.AsSpan(0, bytes.Length - AgriBusMessage.CrcSize))) return false;
        var frame = new Frame(bytes);
        switch (frame.MessageFunction)
        {
            case MessageFunctionEnum.Request: Answer(frame); break;
            case MessageFunctionEnum.Command: Obey(frame); break;
            default: Say($"ignored {frame.MessageFunction} {Name(frame.MessageType)} to {Name(frame.DestinationAddress)}"); break;
        }
        return true;
    }

    private bool HandleRtcm(byte[] bytes)
    {
        _rtcmDecoder.AppendBinaryData(bytes);
        var message = _rtcmDecoder.GetNextMessage();
        int count;
        lock (_gate)
        {
            if (message == null) RtcmFramesBroken++;
            else _rtcmFrames.Add(bytes);
            count = _rtcmFrames.Count;
        }
        Say(message == null ? "RTCM3 frame failed its CRC" : $"RTCM3 {message.MessageType}, {bytes.Length} B intact ({count} so far)");
        return message != null;
    }

    private void Answer(Frame request)
    {
        var value = Value(request.MessageType, request.DestinationAddress);
        if (value == null)
        {
            Say($"request {Name(request.MessageType)} from {Name(request.DestinationAddress)}: holds no value");
            return;
        }
        Send(new Frame(request.MessageType, MessageFunctionEnum.Value, request.SourceAddress, request.DestinationAddress, value).BinaryData);
        Say($"request {Name(request.MessageType)} from {Name(request.DestinationAddress)}: {Describe(request.MessageType, value)}");
    }

    private void Obey(Frame command)
    {
        var type = command.MessageType;
        var unit = command.DestinationAddress;
        switch (type)
        {
            case MessageTypeEnum.SerialData:
                // Passed to the GNSS receiver, whose UBX reply is the answer.
                AnswerUbx(command);
                return;
            case MessageTypeEnum.EspUpdateStartFinish or MessageTypeEnum.EspUpdateBinaryTransfer:
                Ack(command, TakeEsp(command));
                return;
            case MessageTypeEnum.FWUpdate or MessageTypeEnum.FWUpdateData:
                Ack(command, TakeNxp(command));
                return;
        }
        var payload = command.Payload.ToArray();
        lock (_gate)
        {
            _seed.Values[(type, unit)] = payload;
            if (type == MessageTypeEnum.DeviceSurveyIn)
            {
                switch ((DeviceSurveyInModeEnum)payload[0])
                {
                    case DeviceSurveyInModeEnum.SurveyIn:
                        TmodeMode = (byte)UbxCfgValgetMessage.TmodeModeEnum.SurveyIn;
                        (_surveyInStart, _surveyInMinDuration, _surveyInAccLimit) = (DateTime.UtcNow, BitConverter.ToUInt32(payload, 1), BitConverter.ToUInt32(payload, 5));
                        break;
                    case DeviceSurveyInModeEnum.Fix:
                        TmodeMode = (byte)UbxCfgValgetMessage.TmodeModeEnum.FixedMode;
                        TmodeFixedPosAcc = BitConverter.ToUInt32(payload, 25);
                        break;
                }
            }
            if (type == MessageTypeEnum.WiFiConfigs)
            {
                if (!_seed.Values.TryGetValue((MessageTypeEnum.WiFiState, AddressEnum.WiFi), out var state))
                {
                    _seed.Values[(MessageTypeEnum.WiFiState, AddressEnum.WiFi)] = state = new byte[WiFiStatusMessage.WIFI_STATE_MESSAGE_PAYLOAD_LENGTH];
                }
                state[0] = (byte)WiFiStatusMessage.WiFiStatusEnum.Connected;
            }
        }
        Ack(command, AckMessage.ResultEnum.NoError);
        Say($"command {Name(type)} to {Name(unit)}: now {Describe(type, payload)}"
            + (type == MessageTypeEnum.DeviceSurveyIn ? $"; TMODE mode {TmodeMode}, fixed pos acc {TmodeFixedPosAcc}" : ""));
    }

    private void Ack(Frame command, AckMessage.ResultEnum? result)
    {
        if (result == null)
        {
            Say($"command {Name(command.MessageType)} to {Name(command.DestinationAddress)}: not acknowledged");
            return;
        }
        Send(new Frame(command.MessageType, MessageFunctionEnum.Ack, command.SourceAddress, command.DestinationAddress, [(byte)result, 0]).BinaryData);
    }

    /// <summary>NAV-SAT polls and CFG-VALGET of the TMODE keys, answered as the GNSS unit asked.</summary>
    private void AnswerUbx(Frame command)
    {
        var p = command.Payload;
        if (p.Length < 8 || p[0] != 0xB5 || p[1] != 0x62)
        {
            Say($"serial data to {Name(command.DestinationAddress)}: {p.Length} B, not UBX");
            return;
        }
        var body = new List<byte>();
        if (p[2] == (byte)UbloxMessage.UbxClass.NAV && p[3] == (byte)UbloxMessage.UbxNAV.SAT)
        {
            List<byte[]>? sats;
            lock (_gate) _seed.Satellites.TryGetValue(command.DestinationAddress, out sats);
            sats ??= new();
            uint iTow = (uint)((DateTime.UtcNow - new DateTime(1980, 1, 6, 0, 0, 0, DateTimeKind.Utc)).Ticks / TimeSpan.TicksPerMillisecond % (7 * 86400000L));
            body.AddRange(BitConverter.GetBytes(iTow));
            body.AddRange([1, (byte)sats.Count, 0, 0]);
            foreach (var sat in sats) body.AddRange(sat);
            Say($"UBX NAV-SAT poll to {Name(command.DestinationAddress)}: {sats.Count} satellites");
        }
        else if (p[2] == (byte)UbloxMessage.UbxClass.CFG && p[3] == (byte)UbloxMessage.CFG.VALGET)
        {
            int length = p[4] | p[5] << 8;
            body.AddRange([1, p[7], 0, 0]);
            for (int i = 10; i + 4 <= 6 + length && i + 4 <= p.Length - 2; i += 4)
            {
                switch ((UbxCfgKeyEnum)BitConverter.ToUInt32(p[i..]))
                {
                    case UbxCfgKeyEnum.CFG_TMODE_MODE_KEY:
                        body.AddRange(p.Slice(i, 4).ToArray());
                        body.Add(TmodeMode);
                        break;
                    case UbxCfgKeyEnum.CFG_TMODE_FIXED_POS_ACC_KEY:
                        body.AddRange(p.Slice(i, 4).ToArray());
                        body.AddRange(BitConverter.GetBytes(TmodeFixedPosAcc));
                        break;
                }
            }
            Say($"UBX CFG-VALGET to {Name(command.DestinationAddress)}: TMODE mode {TmodeMode}, fixed pos acc {TmodeFixedPosAcc}");
        }
        else
        {
            Say($"UBX {p[2]:X2}-{p[3]:X2} to {Name(command.DestinationAddress)}: not answered");
            return;
        }
        Send(new Frame(MessageTypeEnum.SerialData, MessageFunctionEnum.Value, command.SourceAddress, command.DestinationAddress, Ubx(p[2], p[3], body.ToArray())).BinaryData);
    }

    /// <summary>UBX frame: sync, class, id, little-endian length, body, 8-bit Fletcher checksum over class to body.</summary>
    private static byte[] Ubx(byte cls, byte id, byte[] body)
    {
        var frame = new byte[8 + body.Length];
        frame[0] = 0xB5;
        frame[1] = 0x62;
        frame[2] = cls;
        frame[3] = id;
        frame[4] = (byte)body.Length;
        frame[5] = (byte)(body.Length >> 8);
        body.CopyTo(frame, 6);
        byte a = 0, b = 0;
        for (int i = 2; i < 6 + body.Length; i++)
        {
            a += frame[i];
            b += a;
        }
        frame[^2] = a;
        frame[^1] = b;
        return frame;
    }

    /// <summary>ESP (GMiniR main) update: Start with length and MD5, indexed chunks, Finish checks both.</summary>
    private AckMessage.ResultEnum? TakeEsp(Frame command)
    {
        var p = command.Payload;
        lock (_gate)
        {
            if (command.MessageType == MessageTypeEnum.EspUpdateStartFinish)
            {
                switch ((EspUpdateStartFinishCommandMessage.EspUpdateCommandEnum)p[0])
                {
                    case EspUpdateStartFinishCommandMessage.EspUpdateCommandEnum.Start:
                        _esp = new Transfer("ESP firmware", BitConverter.ToUInt32(p[1..]), p.Slice(5, 16).ToArray(), Product == "G2" ? AddressEnum.MCU1 : AddressEnum.Device, false);
                        Say($"ESP update start: {_esp.Length} B, MD5 {Convert.ToHexString(_esp.Md5!)}");
                        return AckMessage.ResultEnum.NoError;
                    case EspUpdateStartFinishCommandMessage.EspUpdateCommandEnum.Finish:
                        if (_esp == null) return AckMessage.ResultEnum.StatusError;
                        bool ok = _esp.Image.Length == _esp.Length && MD5.HashData(_esp.Image.ToArray()).AsSpan().SequenceEqual(_esp.Md5);
                        Finish(_esp, ok);
                        _esp = null;
                        return ok ? AckMessage.ResultEnum.NoError : AckMessage.ResultEnum.DataError;
                    default:
                        _esp = null;
                        Say("ESP update stopped");
                        return AckMessage.ResultEnum.NoError;
                }
            }
            if (_esp == null) return AckMessage.ResultEnum.StatusError;
            if (BitConverter.ToUInt32(p) != _esp.Chunks) return AckMessage.ResultEnum.DataError;
            return _esp.Take(p[4..], StopAckingAfterChunks);
        }
    }

    /// <summary>
    /// NXP (G2) update: Start_Update with size and kind; a firmware update asked in firmware mode reboots into the
    /// bootloader first (status Reboot, then the command again), otherwise the status is UpdateReady; 512-byte
    /// blocks in sequence; Completed checks the total length.
    /// </summary>
    private AckMessage.ResultEnum? TakeNxp(Frame command)
    {
        var p = command.Payload;
        lock (_gate)
        {
            if (command.MessageType == MessageTypeEnum.FWUpdate)
            {
                var appMode = _seed.Values.GetValueOrDefault((MessageTypeEnum.DeviceAppMode, AddressEnum.MCU2));
                switch ((NxpUpdateCommandMessage.CommandTypeEnum)p[0])
                {
                    case NxpUpdateCommandMessage.CommandTypeEnum.Request:
                        bool boot = p[1] == (byte)NxpUpdateCommandMessage.UpdateTypeEnum.BootLoader;
                        _nxp = new Transfer(boot ? "NXP bootloader" : "NXP firmware", BitConverter.ToUInt32(p[2..]), null, AddressEnum.MCU2, boot);
                        if (!boot && appMode is { } mode && mode[0] == (byte)DeviceAppModeMessage.AppModeEnum.Firmware)
                        {
                            mode[0] = (byte)DeviceAppModeMessage.AppModeEnum.Bootloader;
                            _nxpStatus = NxpUpdateStatusMessage.StatusEnum.Reboot;
                        }
                        else
                        {
                            _nxpStatus = NxpUpdateStatusMessage.StatusEnum.UpdateReady;
                        }
                        Say($"{_nxp.Kind} update start: {_nxp.Length} B at 0x{BitConverter.ToUInt32(p[6..]):X8}, "
                            + (_nxpStatus == NxpUpdateStatusMessage.StatusEnum.Reboot ? "reboots into its bootloader (status Reboot)" : "status UpdateReady"));
                        return AckMessage.ResultEnum.NoError;
                    case NxpUpdateCommandMessage.CommandTypeEnum.Completed:
                        if (_nxp == null) return AckMessage.ResultEnum.StatusError;
                        bool ok = _nxp.Image.Length == _nxp.Length;
                        Finish(_nxp, ok);
                        if (ok && appMode != null) appMode[0] = (byte)DeviceAppModeMessage.AppModeEnum.Firmware;
                        _nxp = null;
                        _nxpStatus = null;
                        return ok ? AckMessage.ResultEnum.NoError : AckMessage.ResultEnum.DataError;
                    default:
                        _nxp = null;
                        _nxpStatus = null;
                        Say("NXP update canceled");
                        return AckMessage.ResultEnum.NoError;
                }
            }
            if (_nxp == null) return AckMessage.ResultEnum.StatusError;
            int valid = p[1] | p[2] << 8;
            if (p[0] != (byte)_nxp.Chunks || valid > NxpUpdateDataMessage.NXP_DATA_PACKET_SIZE) return AckMessage.ResultEnum.DataError;
            var block = new NxpUpdateDataMessage();
            block.OverWriteWith(command);
            var data = new byte[valid];
            for (int i = 0; i < valid; i++) data[i] = block[i];
            return _nxp.Take(data, StopAckingAfterChunks);
        }
    }

    private void Finish(Transfer transfer, bool ok)
    {
        LastUpdate = new FirmwareImage(transfer.Kind, transfer.Length, transfer.Image.ToArray(), ok);
        string result = ok ? "length and MD5 match" : "refused";
        if (transfer.Md5 == null) result = ok ? "length matches" : "refused";
        if (ok && _seed.UpdatedVersions.TryGetValue((transfer.Boot, transfer.Unit), out var version)
            && _seed.Values.TryGetValue((MessageTypeEnum.DeviceFwVersion, transfer.Unit), out var versions))
        {
            version.CopyTo(versions, transfer.Boot ? 4 : 0);
            result += $"; {Name(transfer.Unit)} now reports {Describe(MessageTypeEnum.DeviceFwVersion, versions)}";
        }
        Say($"{transfer.Kind} update finished: {transfer.Image.Length} of {transfer.Length} B in {transfer.Chunks} chunks, {result}");
    }

    /// <summary>
    /// While an NXP update waits, its status goes to the app twice a second; while TMODE is survey-in, the GNSS
    /// sends NAV-SVIN once a second.
    /// </summary>
    private async Task ReportStatusAsync(CancellationToken ct)
    {
        for (int tick = 0; !ct.IsCancellationRequested; tick++)
        {
            try { await Task.Delay(500, ct); } catch (OperationCanceledException) { break; }
            NxpUpdateStatusMessage.StatusEnum? status;
            lock (_gate) status = _nxpStatus;
            if (status != null)
            {
                Send(new Frame(MessageTypeEnum.FWUpdateStatus, MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.MCU2, [(byte)status]).BinaryData);
            }
            if (tick % 2 == 1 && TmodeMode == (byte)UbxCfgValgetMessage.TmodeModeEnum.SurveyIn)
            {
                Send(new Frame(MessageTypeEnum.SerialData, MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.Gnss1, SurveyInStatus()).BinaryData);
            }
        }
    }

    /// <summary>
    /// NAV-SVIN of the survey-in the device took: seconds observed since the command, a mean accuracy (0.1 mm) of
    /// 3 m shrinking as 1 / (1 + seconds), valid once the minimum duration has passed with the accuracy within the
    /// limit, active until then.
    /// </summary>
    private byte[] SurveyInStatus()
    {
        var body = new byte[40];
        uint seconds, meanAcc;
        bool valid;
        lock (_gate)
        {
            seconds = (uint)(DateTime.UtcNow - _surveyInStart).TotalSeconds;
            meanAcc = 30000 / (1 + seconds);
            valid = seconds >= _surveyInMinDuration && meanAcc <= _surveyInAccLimit;
        }
        BitConverter.TryWriteBytes(body.AsSpan(8), seconds);
        BitConverter.TryWriteBytes(body.AsSpan(28), meanAcc);
        BitConverter.TryWriteBytes(body.AsSpan(32), seconds);
        body[36] = (byte)(valid ? UbxNavSvinMessage.ValidEnum.Valid : UbxNavSvinMessage.ValidEnum.Invalid);
        body[37] = (byte)(valid ? UbxNavSvinMessage.ActiveEnum.NotInProgress : UbxNavSvinMessage.ActiveEnum.InProgress);
        return Ubx((byte)UbloxMessage.UbxClass.NAV, (byte)UbloxMessage.UbxNAV.SVIN, body);
    }

    private void Send(byte[] bytes)
    {
        lock (_writeGate)
        {
            try { _link?.Write(bytes); }
            catch (Exception e) when (e is IOException or ObjectDisposedException) { }
        }
    }

    private bool IsOff(AddressEnum unit) => _seed.Values.TryGetValue((MessageTypeEnum.ComSetting, unit), out var v) && v[0] == (byte)OnOffEnum.OFF;

    private void Say(string line) => Log?.Invoke(line);

    /// <summary>The first declared name of an enum value (the enums hold the app's names as aliases).</summary>
    private static string Name<T>(T value) where T : struct, Enum
        => typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => value.Equals(f.GetValue(null)))?.Name ?? value.ToString();

    private static string Describe(MessageTypeEnum type, byte[] p)
    {
        string Text(int start, int length) => Encoding.ASCII.GetString(p, start, length).TrimEnd('\0');
        switch (type)
        {
            case MessageTypeEnum.ComSetting: return p[0] == (byte)OnOffEnum.OFF ? "off" : "on";
            case MessageTypeEnum.DeviceRtkMode: return ((DeviceModeEnum)p[0]).ToString();
            case MessageTypeEnum.DeviceAppMode: return ((DeviceAppModeMessage.AppModeEnum)p[0]).ToString();
            case MessageTypeEnum.DeviceFwVersion: return $"firmware {p[0]}.{p[1]}.{p[2]}.{p[3]}, bootloader {p[4]}.{p[5]}.{p[6]}.{p[7]}";
            case MessageTypeEnum.DeviceSerialNumber or MessageTypeEnum.DeviceImei or MessageTypeEnum.DeviceImsi: return Text(0, p.Length);
            case MessageTypeEnum.GnssCorrectionServiceStatus: return Name((GnssCorrectionServiceStatusMessage.NtripStatusEnum)p[0]);
            case MessageTypeEnum.WiFiState: return $"{Name((WiFiStatusMessage.WiFiStatusEnum)p[0])}, IP {p[1]}.{p[2]}.{p[3]}.{p[4]}";
            case MessageTypeEnum.WiFiConfigs: return $"SSID \"{Text(0, 32)}\"";
            case MessageTypeEnum.WiFiSearch: return $"{p[0]} networks";
            case MessageTypeEnum.DeviceSurveyIn:
                return $"{(DeviceSurveyInModeEnum)p[0]}, min {BitConverter.ToUInt32(p, 1)} s, acc limit {BitConverter.ToUInt32(p, 5)}, "
                    + $"lat {BitConverter.ToInt32(p, 10) / 1e7} lon {BitConverter.ToInt32(p, 14) / 1e7} h {BitConverter.ToInt32(p, 18)} m, acc {BitConverter.ToInt32(p, 25)}";
            case MessageTypeEnum.GnssCorrectionServiceSettings:
                var settings = new GnssCorrectionSettingsMessage();
                settings.OverWriteWith(new Frame(type, MessageFunctionEnum.Value, AddressEnum.App, AddressEnum.NtripSettings, p));
                return $"{settings.Host}:{settings.Port}/{settings.Path} user \"{settings.UserName}\"{(settings.IsUploadUbxRawToCaster ? ", UBX raw upload" : "")}";
            default: return $"{p.Length} B";
        }
    }

    /// <summary>An AgriBus frame in an object of its own: one received, or one built from its fields and payload.</summary>
    private sealed class Frame : AgriBusMessage
    {
        public Frame(byte[] bytes)
        {
            BinaryData = bytes;
            RawDataLength = bytes.Length;
            UpdateFromBinaryData();
        }

        public Frame(MessageTypeEnum type, MessageFunctionEnum function, AddressEnum dst, AddressEnum src, ReadOnlySpan<byte> payload)
            : base(payload.Length, type, function, dst, src)
        {
            UpdateBinaryData();
            payload.CopyTo(Payload);
            UpdateCrc24();
        }
    }

    /// <summary>A firmware image arriving in chunks.</summary>
    private sealed class Transfer(string kind, uint length, byte[]? md5, AddressEnum unit, bool boot)
    {
        public string Kind { get; } = kind;
        public uint Length { get; } = length;
        public byte[]? Md5 { get; } = md5;
        public AddressEnum Unit { get; } = unit;
        public bool Boot { get; } = boot;
        public MemoryStream Image { get; } = new();
        public int Chunks { get; private set; }

        /// <summary>Appends the chunk and ACKs it, or takes nothing and stays silent once the ACK limit is reached.</summary>
        public AckMessage.ResultEnum? Take(ReadOnlySpan<byte> data, int? ackLimit)
        {
            if (Chunks >= ackLimit) return null;
            Image.Write(data);
            Chunks++;
            return AckMessage.ResultEnum.NoError;
        }
    }
}
