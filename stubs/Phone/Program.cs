// Stand-in for the phone: loads an app assembly (built with stubs/Android/Android.StandIn.targets), starts it
// on the Android host stand-in, prints the screen after each typed line, and prints toasts, alerts,
// notifications, outside intents and jobs as they happen. Android.Util.Log goes to stderr.
using System.Reflection;
using Android.StandIn;

// Each line read from standard input is split into at most three words, handed to the matching
// Host call and followed by a fresh screen print; echoing the line when input is redirected keeps
// scripted runs readable, and an unknown command skips the reprint.
if (args.Length == 0 || args[0].StartsWith("--"))
{
    Console.Error.WriteLine("usage: Phone APP.dll [--bluetooth SETTINGS] [--data DIR]");
    return 2;
}
var app = Path.GetFullPath(args[0]);
Host.Start(Assembly.LoadFrom(app), Option("--data") ?? Path.Combine(Path.GetDirectoryName(app)!, "phone-data"), Option("--bluetooth"));
Console.Write(Host.Screen());
Console.WriteLine("commands: tap ID|BUTTON-TEXT | type ID TEXT | back | allow | deny | wait MS | intent ACTION [data=URI] [from=PACKAGE] [KEY=VALUE ...] | jobs | notification ID | quit");

while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    if (Console.IsInputRedirected) Console.WriteLine($"> {line}");
    bool ok = true;
    switch (words[0])
    {
        case "tap" when words.Length >= 2: ok = Host.Tap(line.Trim()[4..].Trim()); break;
        case "type" when words.Length >= 2: ok = Host.Type(words[1], words.Length == 3 ? words[2] : ""); break;
        case "back": Host.Back(); break;
        case "allow": ok = Host.Answer(true); break;
        case "deny": ok = Host.Answer(false); break;
        case "wait" when words.Length == 2 && int.TryParse(words[1], out var ms):
            Thread.Sleep(ms);
            Host.Idle();
            break;
        case "intent" when words.Length >= 2:
            var pairs = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(2)
                .Select(w => w.Split('=', 2)).Where(kv => kv.Length == 2).ToList();
            string? Take(string key) => pairs.Find(kv => kv[0] == key) is { } kv && pairs.Remove(kv) ? kv[1] : null;
            var data = Take("data");
            var from = Take("from");
            ok = Host.OpenIntent(words[1], data, from, pairs.Select(kv => KeyValuePair.Create(kv[0], kv[1])));
            break;
        case "jobs": Console.WriteLine($"{Host.RunJobs()} job(s) started"); break;
        case "notification" when words.Length == 2 && int.TryParse(words[1], out var id): ok = Host.TapNotification(id); break;
        case "quit": return 0;
        default: Console.WriteLine("? unknown command"); continue;
    }
    if (!ok) Console.WriteLine("? nothing to do that on");
    Console.Write(Host.Screen());
}
return 0;

string? Option(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;
