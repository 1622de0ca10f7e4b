namespace Aid.AgriBusConnect
{
    /// <summary>
    /// The app's remote settings: the latest firmware versions, as "a.b.c.d" strings. They come from
    /// the remote config service, which is not in the tree yet; until it is, nothing is fetched and
    /// IsReady stays false, so the screens show the latest versions as unknown.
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

        private readonly Dictionary<ConfigKeys, string> _values = new();

        public bool IsReady => _values.Count > 0;

        public void ReFetchAndActivate()
        {
        }

        public string GetString(ConfigKeys key) => _values.TryGetValue(key, out var value) ? value : string.Empty;
    }
}
