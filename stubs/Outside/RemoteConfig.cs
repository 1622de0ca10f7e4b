// Stand-in for the remote config service behind the app's RemoteConfigSettings (Firebase Remote Config, not served
// here): its values are read from the file PHONE_REMOTE_CONFIG names, one "KEY VALUE" line each ('#' starts a comment).
namespace RemoteConfig.StandIn
{
    public static class RemoteConfigService
    {
        /// <summary>The values the service holds now; none without the file.</summary>
        public static Dictionary<string, string> Fetch()
        {
            var values = new Dictionary<string, string>();
            string? file = Environment.GetEnvironmentVariable("PHONE_REMOTE_CONFIG");
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return values;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 2) values[f[0]] = f[1];
            }
            return values;
        }
    }
}
