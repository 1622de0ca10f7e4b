using RemoteConfig.StandIn;

namespace Aid.AgriBusConnect
{
    /// <summary>
    /// The app's remote settings: the latest firmware versions, as "a.b.c.d" strings, from the remote
    /// config service. The first fetch starts with the settings, since the firmware rows and dialogs
    /// read them whether or not the user is signed in; ReFetchAndActivate fetches again (the service
    /// does on each sign-in). IsReady once a fetch has brought values; a fetch that brings none keeps
    /// the values held.
    /// </summary>
    public class RemoteConfigSettings
    {
        public enum ConfigKeys
        {
            fw_version_g2_esp,
            fw_version_gminir,
            fw_version_g2_nxp,
            fw_version_g2_boot,
        }

        private Dictionary<string, string> _values = new();

        public RemoteConfigSettings()
        {
            ReFetchAndActivate();
        }

        public bool IsReady => _values.Count > 0;

        public void ReFetchAndActivate()
        {
            Task.Run(() =>
            {
                var values = RemoteConfigService.Fetch();
                if (values.Count > 0)
                {
                    _values = values;
                }
            });
        }

        public string GetString(ConfigKeys key) => _values.TryGetValue(key.ToString(), out var value) ? value : string.Empty;
    }
}
