using Aid.AgriBusGTools;
using Android.StandIn;

namespace Aid.Tests.Support;

/// <summary>
/// The app on the phone stand-in, for tests: started with one bonded device on a loopback port, waited on through
/// its screen and the events the phone prints (toasts, alerts, intents, jobs), and left at the end of a test.
/// </summary>
public sealed class PhoneApp
{
    private readonly List<string> _events = new();

    /// <summary>Starts the app with its files under <paramref name="dir"/> and Bluetooth on.</summary>
    public void Start(string dir, string deviceName, int port, string address = "00:11:22:33:44:01")
    {
        Directory.CreateDirectory(dir);
        var bluetooth = Path.Combine(dir, "bluetooth.txt");
        File.WriteAllLines(bluetooth, ["enabled on", $"{deviceName} {address} 127.0.0.1:{port}"]);
        Host.Output = e => { lock (_events) _events.Add(e); };
        Host.Start(typeof(AgriBusGToolsApplication).Assembly, dir, bluetooth);
    }

    public bool Posted(Func<string, bool> match)
    {
        lock (_events) return _events.Any(match);
    }

    public bool Posted(string text) => Posted(e => e == text);

    public void ClearEvents()
    {
        lock (_events) _events.Clear();
    }

    public void WaitForEvent(string text, int seconds = 10) => WaitForEvent(e => e == text, text, seconds);

    public void WaitForEvent(Func<string, bool> match, string what, int seconds = 10)
    {
        try
        {
            WaitUntil(() => Posted(match), "event: " + what, seconds);
        }
        catch (Xunit.Sdk.XunitException)
        {
            lock (_events) throw new Xunit.Sdk.XunitException($"no event: {what}\n{string.Join("\n", _events)}");
        }
    }

    /// <summary>Runs the UI thread until <paramref name="done"/> holds, or fails with what was awaited and the screen.</summary>
    public static void WaitUntil(Func<bool> done, string what, int seconds = 10)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); !done(); Thread.Sleep(50))
        {
            if (DateTime.Now > end) throw new Xunit.Sdk.XunitException($"not so: {what}\n{Host.Screen()}");
            Host.Idle();
        }
    }

    /// <summary>The first screen that shows <paramref name="text"/>.</summary>
    public static string WaitFor(string text, int seconds = 10)
    {
        string screen = string.Empty;
        WaitUntil(() => (screen = Host.Screen()).Contains(text), "shown: " + text, seconds);
        return screen;
    }

    /// <summary>Leaves the app, so that its link is closed before the next test.</summary>
    public static void Leave()
    {
        for (int i = 0; i < 4 && !Host.Screen().StartsWith("[home"); i++) Host.Back();
        Thread.Sleep(300);
        Host.Idle();
    }
}
