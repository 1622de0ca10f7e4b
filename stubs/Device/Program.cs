// Stand-in for a G2 / GMiniR GNSS receiver, as a console program: serves DeviceStandIn on a loopback port and
// prints what the app asks and commands and how the device's values change. Ctrl+C (SIGINT) or SIGTERM stops it.
using System.Runtime.InteropServices;
using Device.StandIn;

string? Option(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;

var seed = Option("--seed");
if (seed == null || !int.TryParse(Option("--port") ?? "7001", out var port))
{
    Console.Error.WriteLine("usage: Device --seed FILE [--port 7001] [--stream FILE] [--stop-acking-after CHUNKS]");
    return 2;
}
var device = DeviceStandIn.FromFile(seed);
device.Log += line => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {line}");
if (int.TryParse(Option("--stop-acking-after"), out var chunks)) device.StopAckingAfterChunks = chunks;
device.Start(port);
Console.WriteLine($"{device.Product} stand-in listening on 127.0.0.1:{device.Port} (seed {seed})");
if (Option("--stream") is { } stream) device.StartStream(stream);

var stop = new TaskCompletionSource();
void OnSignal(PosixSignalContext context)
{
    context.Cancel = true;
    stop.TrySetResult();
}
using (PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal))
using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal))
{
    await stop.Task;
}
device.Stop();
Console.WriteLine($"stopped; {device.RtcmFrames.Count} RTCM3 frames arrived intact, {device.RtcmFramesBroken} broken");
return 0;
